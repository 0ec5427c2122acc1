/*
 * Evaluates the Bessel function of the second kind for an SMath call with two arguments: an order,
 * and either one point or a set of points. IsSupport matches the call by name and argument count.
 * LowLevelEvaluation preprocesses both arguments in the caller's store and passes them to
 * getBessel. getBessel computes each value numerically through AdvancedMath.BesselY. A scalar
 * point gives a single number, and a set of points gives a matrix that pairs the inputs with their
 * results.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using SMath;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Formatting;
using SMath.Math.Numeric;
using SMath.Math.Symbolic;
using Meta.Numerics;
using Meta.Numerics.Functions;

namespace StatisticalTools.Tools
{
    public class BesselY
    {
        /// <summary>
        /// Both GetTermInfos and IsSupport use this name, so changing it changes the function name
        /// users type and the name calls are matched against.
        /// </summary>
        public static string SMathPrimitiveName = "BesselY";

        public static TermInfo GetTermInfos()
        {
            return new TermInfo(SMathPrimitiveName,
                TermType.Function,
                "Bessel function of the Second Kind, of \"1:number\" order, evaluated in the \"2:number\" point.",
                FunctionSections.Numeric,
                true,
                new ArgumentInfo(ArgumentSections.Numeric),
                new ArgumentInfo(ArgumentSections.Numeric));
        }

        public static bool IsSupport(Term root)
        {
            if (root.Text == SMathPrimitiveName && root.ArgsCount == 2)
                return true;
            return false;
        }

        /// <summary>
        /// Always reports true, so an unusable argument shows up only as a MathException or a
        /// numeric failure thrown from getBessel.
        /// </summary>
        public static bool LowLevelEvaluation(Term root, Term[][] args, ref Store store, ref Term[] result)
        {

            Term[] order = Computation.Preprocessing(args[0], ref store);
            Term[] points = Computation.Preprocessing(args[1], ref store);

            result = getBessel(order, points, ref store);

            return true;
        }

        public static Term[] getBessel(Term[] order, Term[] points, ref Store store)
        {
            Term[] var_x = SharedFunctions.sys2mat(points);
            int numOfElements = SharedFunctions.GetNumOfElements(var_x);

            // The order is reduced to one double before the dimension checks run, and that same
            // value is reused for every point.
            double dbl_order = Computation.NumericCalculation(order, ref store).obj.ToDouble();

            // A negative element count is reported as a dimension error, and a count of zero is
            // handled as a single scalar point.
            if (numOfElements < 0)
                throw new MathException(Errors.Dimension);
            if (numOfElements == 0)
            {
                double dbl_x = Computation.NumericCalculation(points, ref store).obj.ToDouble();
                return ((TNumber)AdvancedMath.BesselY(dbl_order, dbl_x)).obj.ToTerms();
            }

            List<Term> concat = new List<Term>();
            List<Term> BesselYArray = new List<Term>();

            BesselYArray.AddRange(var_x);

            // Element j of the input is taken with el for j from 1 to the element count, forced to
            // a double, and passed to BesselY together with the shared order.
            for (int j = 1; j <= numOfElements; j++)
            {
                concat.Clear();
                concat.AddRange(var_x);

                concat.Add(new Term(j.ToString(), TermType.Constant, 0));
                concat.Add(new Term(Functions.El, TermType.Function, 2));
                double dblj = Computation.NumericCalculation(concat.ToArray(), ref store).obj.ToDouble();
                BesselYArray.AddRange(((TNumber)AdvancedMath.BesselY(dbl_order, dblj)).obj.ToTerms());
            }

            // The n results are wrapped in an n-by-1 mat. Augment then places that column to the
            // right of the original input, so a column of 3 points comes back as a 3-by-2 matrix
            // of points and values.
            BesselYArray.Add(new Term(numOfElements.ToString(), TermType.Constant, 0));
            BesselYArray.Add(new Term("1", TermType.Constant, 0));
            BesselYArray.Add(new Term(Functions.Mat, TermType.Function, numOfElements + 2));
            BesselYArray.Add(new Term(Functions.Augment, TermType.Function, 2));
            BesselYArray.Add(new Term(Functions.Eval, TermType.Function, 1));

            return Computation.Preprocessing(BesselYArray.ToArray(), ref store);
        }
    }
}
