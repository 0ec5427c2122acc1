/*
 * Computes the regularized incomplete beta function I_x(a,b) for a single x or for each element of
 * a set of x values. LowLevelEvaluation preprocesses the three arguments, splits a matrix x into
 * elements, and calls getBetaRegularized once per element. It then places the results beside the
 * inputs in the same way as BesselY. getBetaRegularized writes every intermediate quantity as an
 * SMath postfix term array and evaluates it through Computation.Preprocessing in the store. It
 * checks the ranges, returns the endpoints x=0 and x=1 directly, and otherwise multiplies a
 * Gamma-based prefactor by a continued fraction run for at most 200 passes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using SMath.Manager;
using SMath.Math.Numeric;
using SMath.Math;
using SMath.Math.Symbolic;
using Meta.Numerics.Functions;

namespace StatisticalTools.Tools
{
    public class BetaRegularized
    {
        /// <summary>
        /// GetTermInfos and IsSupport both use this name, and IsSupport accepts it only with
        /// exactly three arguments.
        /// </summary>
        public static string SMathPrimitiveName = "BetaRegularized";

        public static TermInfo GetTermInfos()
        {
            return new TermInfo(SMathPrimitiveName,
                TermType.Function,
                "Returns the Regularized Beta function evaluated in \"1:variable\" ∈[0;1], using \"2:variable\" and \"3:variable\" positive parameters.",
                FunctionSections.Numeric,
                true,
                new ArgumentInfo(ArgumentSections.Symbolic),
                new ArgumentInfo(ArgumentSections.Symbolic),
                new ArgumentInfo(ArgumentSections.Symbolic));
        }

        public static bool IsSupport(Term root)
        {
            if (root.Text == SMathPrimitiveName && root.ArgsCount == 3)
                return true;
            return false;
        }

        /// <summary>
        /// Each argument is preprocessed once here, and the same a and b term arrays are then
        /// reused for every element of x.
        /// </summary>
        public static bool LowLevelEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
        {

            Term[] values = Computation.Preprocessing(args[0], ref context);
            Term[] var_a = Computation.Preprocessing(args[1], ref context);
            Term[] var_b = Computation.Preprocessing(args[2], ref context);

            Term[] var_x = SharedFunctions.sys2mat(values);
            int numOfElements = SharedFunctions.GetNumOfElements(var_x);
            if (numOfElements < 0)
                throw new MathException(Errors.Dimension);

            // An element count of zero means x is treated as a single value. A negative count is
            // rejected above as a dimension error.
            if (numOfElements == 0)
            {
                result = getBetaRegularized(var_x, var_a, var_b, context);
            }
            else
            {
                List<Term> concat = new List<Term>();
                List<Term> BetaArray = new List<Term>();

                BetaArray.AddRange(var_x);

                // Unlike BesselY, each element is only preprocessed, not forced to a double,
                // before it goes to getBetaRegularized. The range checks there therefore decide
                // whether a numeric test applies to it.
                for (int j = 1; j <= numOfElements; j++)
                {
                    concat.Clear();
                    concat.AddRange(var_x);

                    concat.AddRange(TermsConverter.ToTerms(j.ToString()));
                    concat.Add(new Term(Functions.El, TermType.Function, 2));
                    Term[] element = Computation.Preprocessing(concat.ToArray(), ref context);
                    BetaArray.AddRange(getBetaRegularized(element, var_a, var_b, context));
                }

                // The n results become an n-by-1 mat, which augment places to the right of the
                // input, and eval reduces the combined expression.
                BetaArray.Add(new Term(numOfElements.ToString(), TermType.Constant, 0));
                BetaArray.Add(new Term("1", TermType.Constant, 0));
                BetaArray.Add(new Term(Functions.Mat, TermType.Function, numOfElements + 2));
                BetaArray.Add(new Term(Functions.Augment, TermType.Function, 2));
                BetaArray.Add(new Term(Functions.Eval, TermType.Function, 1));

                result = Computation.Preprocessing(BetaArray.ToArray(), ref context);
            }

            return true;
        }

        /// <summary>
        /// Each block below pushes operands first and then operators with their argument counts,
        /// and Preprocessing evaluates the block in the store. As a traced example, take x=0.25 and
        /// a=b=1. No swap happens, the prefactor is 0.1875, and t starts as 1/0.75. The first pass
        /// gives d=1, so the loop stops with v=4/3 and the result is 0.1875*(4/3)/1 = 0.25.
        /// </summary>
        public static Term[] getBetaRegularized(Term[] values, Term[] var_a, Term[] var_b, Store store)
        {
            List<Term> concat = new List<Term>();
            List<Term> result = new List<Term>();

            Term zero = new Term("0", TermType.Constant, 0);
            Term one = new Term("1", TermType.Constant, 0);
            Term two = new Term("2", TermType.Constant, 0);

            // eps1 is the tolerance on |d-1| that ends the loop. eps2 is the floor that replaces
            // any running value t or w smaller in magnitude, so the later 1/t and aj/w never
            // divide by zero.
            Term[] eps1 = TermsConverter.ToTerms("10^-15");
            Term[] eps2 = TermsConverter.ToTerms("10^-30");

            //check values, a and b:
            if(SharedFunctions.getArrayOfVariables(values, store).Length == 0)
            {
                // An x outside [0,1] throws a dimension error. An x that still contains variables
                // skips this check entirely.
                double value = Computation.NumericCalculation(values, ref store).obj.ToDouble();
                if ((value < 0) || ((value > 1)))
                    throw new MathException(Errors.Dimension);
            }

            // The a and b check runs when both are free of variables, and then both are
            // evaluated numerically.
            if (SharedFunctions.getArrayOfVariables(var_a, store).Length == 0 && SharedFunctions.getArrayOfVariables(var_b, store).Length == 0 )
                if (Computation.NumericCalculation(var_a, ref store).obj.ToDouble() <= 0 || Computation.NumericCalculation(var_b, ref store).obj.ToDouble() <= 0)
                    throw new MathException(Errors.Dimension);

            //if x==0 or x==1, the result is x
            concat.Clear();
            // This builds (x≡0)|(x≡1). When it evaluates to 1 the input comes back unchanged,
            // which is exact because I_0=0 and I_1=1. The early return also keeps ln x and ln(1-x)
            // in the prefactor from being taken at zero.
            concat.AddRange(values);
            concat.Add(zero);
            concat.Add(new Term("≡", TermType.Operator, 2));

            concat.AddRange(values);
            concat.Add(one);
            concat.Add(new Term("≡", TermType.Operator, 2));

            concat.Add(new Term("|", TermType.Operator, 2));
            concat.Add(new Term(Functions.Eval, TermType.Function, 1));

            if (Computation.Preprocessing(concat.ToArray(), ref store)[0].ToString() == "1")
                return values;

            // Prefactor Gamma(a+b)/(Gamma(a)*Gamma(b)) * x^a * (1-x)^b.
            concat.Clear();
            // Postfix form of exp(ln Gamma(a+b) - ln Gamma(a) - ln Gamma(b) + a*ln x + b*ln(1-x)),
            // the Gamma ratio taken in logarithms so that large a and b do not overflow. The
            // prefactor is fixed before any swap, and it stays the same under the swap because the
            // symmetric form has the same value.
            double dbl_a = Computation.NumericCalculation(var_a, ref store).obj.ToDouble(), dbl_b = Computation.NumericCalculation(var_b, ref store).obj.ToDouble();
            // The LogGamma difference is computed in double from a and b and pushed as one
            // constant, while the a*ln x and b*ln(1-x) parts are pushed as terms. For a=b=1 the
            // constant is 0, and with x=0.25 the exponent ln 0.25 + ln 0.75 gives 0.1875.
            concat.AddRange(((TNumber)(AdvancedMath.LogGamma(dbl_a + dbl_b) - AdvancedMath.LogGamma(dbl_a) - AdvancedMath.LogGamma(dbl_b))).obj.ToTerms());

            concat.AddRange(var_a);
            concat.AddRange(values);
            concat.Add(new Term(Functions.Ln, TermType.Function, 1));
            concat.Add(new Term("*", TermType.Operator, 2));

            concat.AddRange(var_b);
            concat.Add(one);
            concat.AddRange(values);
            concat.Add(new Term("-", TermType.Operator, 2));
            concat.Add(new Term(Functions.Ln, TermType.Function, 1));
            concat.Add(new Term("*", TermType.Operator, 2));

            // The first + joins the a and b logarithm terms, the second adds the LogGamma
            // constant, and exp is applied to that sum.
            concat.Add(new Term("+", TermType.Operator, 2));
            concat.Add(new Term("+", TermType.Operator, 2));
            concat.Add(new Term(Functions.Exp, TermType.Function, 1));
            Term[] prefactor = Computation.Preprocessing(concat.ToArray(), ref store);

            // Use the symmetry relation when x >= (a+1)/(a+b+2).
            concat.Clear();
            concat.AddRange(values);
            concat.AddRange(var_a);
            concat.Add(one);
            concat.Add(new Term("+", TermType.Operator, 2));

            concat.AddRange(var_a);
            concat.AddRange(var_b);
            concat.Add(two);
            concat.Add(new Term("+", TermType.Operator, 2));
            concat.Add(new Term("+", TermType.Operator, 2));
            concat.Add(new Term("/", TermType.Operator, 2));

            concat.Add(new Term("<", TermType.Operator, 2));
            concat.Add(new Term(Functions.Eval, TermType.Function, 1));
            // symmetric is true when x < (a+1)/(a+b+2) fails. In that case the code uses I_x(a,b) =
            // 1 - I_(1-x)(b,a) so the continued fraction converges quickly. Example: a=b=1 gives a
            // threshold of 0.5.
            bool symmetric = Computation.Preprocessing(concat.ToArray(), ref store)[0].ToString() == "0";

            // The comparison has to evaluate exactly to 0 for symmetric to be set. Any other
            // outcome, including one that stays symbolic, keeps the direct form.
            if (symmetric)
            {
                // Exchanges a and b and replaces x with 1-x. Every later term, including apb, sap,
                // sam and the final division, then works with the exchanged values.
                Term[] hold_var_a = (Term[])var_a.Clone();
                var_a = (Term[])var_b.Clone();
                var_b = (Term[])hold_var_a.Clone();

                concat.Clear();
                concat.Add(one);
                concat.AddRange(values);
                concat.Add(new Term("-", TermType.Operator, 2));
                values = Computation.Preprocessing(concat.ToArray(), ref store);
            }

            // Set apb to a+b.
            concat.Clear();
            concat.AddRange(var_a);
            concat.AddRange(var_b);
            concat.Add(new Term("+", TermType.Operator, 2));
            Term[] var_apb = Computation.Preprocessing(concat.ToArray(), ref store);

            // Set sap to a+1.
            concat.Clear();
            concat.AddRange(var_a);
            concat.Add(one);
            concat.Add(new Term("+", TermType.Operator, 2));
            Term[] var_sap = Computation.Preprocessing(concat.ToArray(), ref store);

            // Set sam to a-1.
            concat.Clear();
            concat.AddRange(var_a);
            concat.Add(one);
            concat.Add(new Term("-", TermType.Operator, 2));
            Term[] var_sam = Computation.Preprocessing(concat.ToArray(), ref store);

            // Set w to 1.
            Term[] w = new Term[] { one };

            // Set t to 1-(a+b)*x/(a+1).
            concat.Clear();
            concat.Add(one);
            concat.AddRange(values);

            concat.AddRange(var_apb);
            concat.Add(new Term("*", TermType.Operator, 2));

            concat.AddRange(var_sap);
            concat.Add(new Term("/", TermType.Operator, 2));
            concat.Add(new Term("-", TermType.Operator, 2));
            // In the traced example this is 1 - 0.25*2/2 = 0.75.
            Term[] var_t = Computation.Preprocessing(concat.ToArray(), ref store);

            concat.Clear();
            concat.AddRange(var_t);
            concat.Add(new Term(Functions.Abs, TermType.Function, 1));
            concat.AddRange(eps2);
            concat.Add(new Term("<", TermType.Operator, 2));
            concat.Add(new Term(Functions.Eval, TermType.Function, 1));
            // A starting t smaller in magnitude than eps2 is set to eps2 before it is inverted.
            // Since eps2 is positive, this also makes the floored value positive.
            if (Computation.Preprocessing(concat.ToArray(), ref store)[0].ToString() == "1")
                var_t = eps2;

            concat.Clear();
            concat.Add(one);
            concat.AddRange(var_t);
            concat.Add(new Term("/", TermType.Operator, 2));
            // t now holds the inverse, 1/0.75 in the example, and becomes the starting v. w starts
            // at 1.
            var_t = Computation.Preprocessing(concat.ToArray(), ref store);
            
            // Set the first approximation v to t.
            Term[] var_v = var_t;

            // Each pass makes two continued-fraction steps. The first uses aj built from
            // i2*(b-i2), and the second uses the negated aj built from (a+i2)*(apb+i2). Only the
            // second step's factor d is tested for convergence.
            for (int i2 = 1; i2 <= 200; i2++)
            {
                Term j1 = new Term(i2.ToString(), TermType.Constant, 0);

                //aj = i2*(b-i2)*x/((am+2*i2)*(a+2*i2))
                concat.Clear();
                concat.Add(two);
                concat.Add(j1);
                concat.Add(new Term("*", TermType.Operator, 2));
                concat.Add(new Term(Functions.Eval, TermType.Function, 1));
                // BI2 is 2*i2, and both aj formulas in this pass share it.
                Term[] BI2 = Computation.Preprocessing(concat.ToArray(), ref store);

                concat.Clear();
                concat.Add(j1);
                concat.AddRange(var_b);
                concat.Add(j1);
                concat.Add(new Term("-", TermType.Operator, 2));
                concat.Add(new Term("*", TermType.Operator, 2));
                concat.AddRange(values);
                concat.Add(new Term("*", TermType.Operator, 2));
                concat.AddRange(var_sam);
                concat.AddRange(BI2);
                concat.Add(new Term("+", TermType.Operator, 2));
                concat.AddRange(var_a);
                concat.AddRange(BI2);
                concat.Add(new Term("+", TermType.Operator, 2));
                concat.Add(new Term("*", TermType.Operator, 2));
                concat.Add(new Term("/", TermType.Operator, 2));
                concat.Add(new Term(Functions.Eval, TermType.Function, 1));
                // With b=1 and i2=1 the factor b-i2 is 0, so aj is 0 and this step leaves t, w and
                // v as they were: t becomes 1 and w stays 1.
                Term[] var_aj = Computation.Preprocessing(concat.ToArray(), ref store);

                //t = 1 + aj*t
                concat.Clear();
                concat.Add(one);
                concat.AddRange(var_aj);
                concat.AddRange(var_t);
                concat.Add(new Term("*", TermType.Operator, 2));
                concat.Add(new Term("+", TermType.Operator, 2));
                concat.Add(new Term(Functions.Eval, TermType.Function, 1));
                var_t = Computation.Preprocessing(concat.ToArray(), ref store);

                concat.Clear();
                concat.AddRange(var_t);
                concat.Add(new Term(Functions.Abs, TermType.Function, 1));
                concat.AddRange(eps2);
                concat.Add(new Term("<", TermType.Operator, 2));
                concat.Add(new Term(Functions.Eval, TermType.Function, 1));
                // This is the same eps2 floor as before the loop. It is applied to t here and to w
                // below, so the following 1/t and the next aj/w stay finite.
                if (Computation.Preprocessing(concat.ToArray(), ref store)[0].ToString() == "1")
                    var_t = eps2;

                //w = 1 + aj/w
                concat.Clear();
                concat.Add(one);
                concat.AddRange(var_aj);
                concat.AddRange(w);
                concat.Add(new Term("/", TermType.Operator, 2));
                concat.Add(new Term("+", TermType.Operator, 2));
                concat.Add(new Term(Functions.Eval, TermType.Function, 1));
                w = Computation.Preprocessing(concat.ToArray(), ref store);

                concat.Clear();
                concat.AddRange(w);
                concat.Add(new Term(Functions.Abs, TermType.Function, 1));
                concat.AddRange(eps2);
                concat.Add(new Term("<", TermType.Operator, 2));
                concat.Add(new Term(Functions.Eval, TermType.Function, 1));
                if (Computation.Preprocessing(concat.ToArray(), ref store)[0].ToString() == "1")
                    w = eps2;

                //t = 1/t
                concat.Clear();
                concat.Add(one);
                concat.AddRange(var_t);
                concat.Add(new Term("/", TermType.Operator, 2));
                concat.Add(new Term(Functions.Eval, TermType.Function, 1));
                var_t = Computation.Preprocessing(concat.ToArray(), ref store);

                //v = v*t*w
                concat.Clear();
                // In this first step v absorbs t*w directly without forming d, and no convergence
                // test follows it.
                concat.AddRange(var_v);
                concat.AddRange(var_t);
                concat.AddRange(w);
                concat.Add(new Term("*", TermType.Operator, 2));
                concat.Add(new Term("*", TermType.Operator, 2));
                concat.Add(new Term(Functions.Eval, TermType.Function, 1));
                var_v = Computation.Preprocessing(concat.ToArray(), ref store);

                //aj = -(a+i2)*(apb+i2)*x/((a+2*i2)*(ap+2*i2))
                concat.Clear();
                concat.AddRange(var_a);
                concat.Add(j1);
                concat.Add(new Term("+", TermType.Operator, 2));
                concat.AddRange(var_apb);
                concat.Add(j1);
                concat.Add(new Term("+", TermType.Operator, 2));
                concat.Add(new Term("*", TermType.Operator, 2));
                concat.AddRange(values);
                concat.Add(new Term("*", TermType.Operator, 2));
                concat.AddRange(var_a);
                concat.AddRange(BI2);
                concat.Add(new Term("+", TermType.Operator, 2));
                concat.AddRange(var_sap);
                concat.AddRange(BI2);
                concat.Add(new Term("+", TermType.Operator, 2));
                concat.Add(new Term("*", TermType.Operator, 2));
                concat.Add(new Term("/", TermType.Operator, 2));
                // The one-argument minus negates the whole fraction. In the example with i2=1 this
                // gives -(2*3*0.25)/(3*4) = -0.125.
                concat.Add(new Term("-", TermType.Operator, 1));
                concat.Add(new Term(Functions.Eval, TermType.Function, 1));
                var_aj = Computation.Preprocessing(concat.ToArray(), ref store);

                //t = 1 + aj*t
                concat.Clear();
                concat.Add(one);
                concat.AddRange(var_aj);
                concat.AddRange(var_t);
                concat.Add(new Term("*", TermType.Operator, 2));
                concat.Add(new Term("+", TermType.Operator, 2));
                concat.Add(new Term(Functions.Eval, TermType.Function, 1));
                // In the example t goes from 1 to 1 + (-0.125)*1 = 0.875.
                var_t = Computation.Preprocessing(concat.ToArray(), ref store);

                concat.Clear();
                concat.AddRange(var_t);
                concat.Add(new Term(Functions.Abs, TermType.Function, 1));
                concat.AddRange(eps2);
                concat.Add(new Term("<", TermType.Operator, 2));
                concat.Add(new Term(Functions.Eval, TermType.Function, 1));
                if (Computation.Preprocessing(concat.ToArray(), ref store)[0].ToString() == "1")
                    var_t = eps2;

                //w = 1 + aj/w
                concat.Clear();
                concat.Add(one);
                concat.AddRange(var_aj);
                concat.AddRange(w);
                concat.Add(new Term("/", TermType.Operator, 2));
                concat.Add(new Term("+", TermType.Operator, 2));
                concat.Add(new Term(Functions.Eval, TermType.Function, 1));
                // In the example w goes from 1 to 1 + (-0.125)/1 = 0.875.
                w = Computation.Preprocessing(concat.ToArray(), ref store);

                concat.Clear();
                concat.AddRange(w);
                concat.Add(new Term(Functions.Abs, TermType.Function, 1));
                concat.AddRange(eps2);
                concat.Add(new Term("<", TermType.Operator, 2));
                concat.Add(new Term(Functions.Eval, TermType.Function, 1));
                if (Computation.Preprocessing(concat.ToArray(), ref store)[0].ToString() == "1")
                    w = eps2;

                //t = 1/t
                concat.Clear();
                concat.Add(one);
                concat.AddRange(var_t);
                concat.Add(new Term("/", TermType.Operator, 2));
                concat.Add(new Term(Functions.Eval, TermType.Function, 1));
                var_t = Computation.Preprocessing(concat.ToArray(), ref store);

                //d = t*w
                concat.Clear();
                concat.AddRange(var_t);
                concat.AddRange(w);
                concat.Add(new Term("*", TermType.Operator, 2));
                concat.Add(new Term(Functions.Eval, TermType.Function, 1));
                // In the example t is now 1/0.875 and w is 0.875, so d comes out as exactly 1.
                Term[] var_d = Computation.Preprocessing(concat.ToArray(), ref store);

                //v = v*d
                concat.Clear();
                concat.AddRange(var_v);
                concat.AddRange(var_d);
                concat.Add(new Term("*", TermType.Operator, 2));
                concat.Add(new Term(Functions.Eval, TermType.Function, 1));
                // v absorbs d before the test, so the factor that meets the tolerance is still
                // included in the result.
                var_v = Computation.Preprocessing(concat.ToArray(), ref store);

                //|d-1| < eps1
                concat.Clear();
                concat.AddRange(var_d);
                concat.Add(one);
                concat.Add(new Term("-", TermType.Operator, 2));
                concat.Add(new Term(Functions.Abs, TermType.Function, 1));
                concat.AddRange(eps1);
                concat.Add(new Term("<", TermType.Operator, 2));
                concat.Add(new Term(Functions.Eval, TermType.Function, 1));

                // The loop stops once d is within 1e-15 of 1, meaning this step multiplied v by a
                // factor that close to 1. In the example d=1 stops it on the first pass.
                if (Computation.Preprocessing(concat.ToArray(), ref store)[0].ToString() == "1")
                    break;

                // This line is reached only if the 200th pass also fails the tolerance, because
                // the break is tested first. The call then fails with an evaluation error instead
                // of returning the partial v.
                if (i2 == 200)
                    throw new MathException(Errors.EvaluationError);

            }; //for loop

            // Result = prefactor * v / a. Here a is the swapped value when symmetric is set, which
            // matches that form.
            result.AddRange(prefactor);
            result.AddRange(var_v);
            result.Add(new Term("*", TermType.Operator, 2));
            result.AddRange(var_a);
            result.Add(new Term("/", TermType.Operator, 2));
            // The tail pushes a one-argument minus, then 1 and +. The value becomes 1 minus the
            // fraction, which undoes the earlier swap of x into 1-x.
            if (symmetric)
            {
                result.Add(new Term("-", TermType.Operator, 1));
                result.Add(one);
                result.Add(new Term("+", TermType.Operator, 2));
            }

            // The whole result expression is evaluated in the store and returned as a term array,
            // which LowLevelEvaluation either returns as it is or appends for one element of a
            // matrix.
            return Computation.Preprocessing(result.ToArray(), ref store);
        }
    }
}
