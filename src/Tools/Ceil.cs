using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;

namespace StatisticalTools.Tools
{
    /// <summary>
    /// Rounds a number to the first integer at or above it. The quantile functions emit it into
    /// their term lists, and the host hands those terms back to this plug-in.
    /// </summary>
    public class Ceil
    {
        // text of function name (its SMath identifier)
        public static string SMathPrimitiveName = "Tools.Ceil";

        public static bool IsSupport(Term root)
        {
            return root.Text == SMathPrimitiveName && root.ArgsCount == 1;
        }

        // Low level function for this domain
        public static bool LowLevelEvaluation(Term root, Term[][] args, ref Store store, ref Term[] result)
        {
            double value = Computation.NumericCalculation(args[0], ref store).obj.ToDouble();

            result = new TNumber(System.Math.Ceiling(value)).obj.ToTerms();

            return true;
        }
    }
}
