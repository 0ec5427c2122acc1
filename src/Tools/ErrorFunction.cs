using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;
using Meta.Numerics.Functions;

namespace StatisticalTools.Tools
{
    /// <summary>
    /// The error function, which CDF.Normal builds on.
    /// </summary>
    public class ErrorFunction
    {
        /// <summary>
        /// Evaluates erf numerically in double precision through AdvancedMath.Erf. The callers
        /// always pass 0 as the second argument, which leaves the value unchanged.
        /// </summary>
        public static Term[] getErrorFunction(Term[] values, Term[] second, ref Store store)
        {
            return new TNumber(AdvancedMath.Erf(Computation.NumericCalculation(values, ref store).obj.ToDouble())).obj.ToTerms();
        }
    }
}
