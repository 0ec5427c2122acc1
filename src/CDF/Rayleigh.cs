/*
 * Registers an SMath function that gives the Rayleigh cumulative distribution, F(x) = 1 −
 * exp(−x²/(2σ²)) for x ≥ 0 and 0 otherwise. IsSupport recognises a call, and LowLevelEvaluation
 * preprocesses its arguments, supplies σ = 1 when only one is given, and hands them to getCDF.
 * getCDF rejects a numeric σ ≤ 0. It then writes the formula as a postfix term list, either as one
 * expression or element by element for a vector, and preprocesses that list to get the result.
 */
using System.Collections.Generic;
using System.Linq;

using Meta.Numerics;
using Meta.Numerics.Functions;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Symbolic;
using StatisticalTools.Tools;


namespace StatisticalTools.CDF {
    public class Rayleigh {
        /// <summary>
        /// Name the function is registered under; both TermInfo descriptions and IsSupport match
        /// against it.
        /// </summary>
        public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("CDF.Rayleigh");
        public static TermInfo GetTermInfos_1() {
            return new TermInfo(SMathPrimitiveName, TermType.Function, "Returns the Standard Rayleigh CDF (σ = 1) evaluated in \"1:variable\" points.", FunctionSections.Statistics, true, new[] {
                                                new ArgumentInfo(ArgumentSections.Variables)
                                            });
        }
        public static TermInfo GetTermInfos_2() {
            return new TermInfo(SMathPrimitiveName, TermType.Function, "Returns the Rayleigh CDF evaluated in \"1:variable\" points, using assigned \"2:number\" as standard deviation.", FunctionSections.Statistics, true, new[] {
                                                new ArgumentInfo(ArgumentSections.Variables),
                                                new ArgumentInfo(ArgumentSections.Value)
                                            });
        }

        /// <summary>
        /// Accepts the registered name with one or two arguments; any other argument count is not
        /// handled by this class.
        /// </summary>
        public static bool IsSupport(Term root) {
            if (root.Text == SMathPrimitiveName)
                if (root.ArgsCount == 1 || root.ArgsCount == 2)
                    return true;

            return false;
        }


        /// <summary>
        /// Both arguments are preprocessed in the caller's store before use, and the one-argument
        /// form passes the constant 1 as σ. It returns true whenever getCDF returns, so invalid
        /// input shows up as an exception instead.
        /// </summary>
        public static bool LowLevelEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result) {
            var values = Computation.Preprocessing(args[0], ref context);
            var stdDev = root.ArgsCount == 2 ? Computation.Preprocessing(args[1], ref context) : new Term[] { new Term("1", TermType.Number, 0) };
            result = getCDF(values, stdDev, context);
            return true;
        }


        /// <summary>
        /// Builds the CDF as a postfix term list: operands come before their operator, and each
        /// operator or function term carries its operand count.
        /// </summary>
        public static Term[] getCDF(Term[] values, Term[] stdDev, Store store) {
            var terms = new List<Term>();

            var n0 = new Term("0", TermType.Number, 0);
            var n1 = new Term("1", TermType.Number, 0);
            var n2 = new Term("2", TermType.Number, 0);

            // The σ ≤ 0 check runs only when σ contains no variables, so a symbolic σ is passed on
            // unchecked.
            var variables = SharedFunctions.getArrayOfVariables(stdDev, store);
            if (variables.Length == 0 && Computation.NumericCalculation(stdDev, ref store).obj.ToDouble() <= 0)
                throw new MathException(Errors.InvalidArgValue);

            values = SharedFunctions.sys2mat(values);// convert to vectores
            var nb = SharedFunctions.GetNumOfElements(values);
            // Non-vector input gets the single expression (x ≥ 0)·(1 − exp(−x²/(2σ²))), where the
            // comparison gives 1 or 0 and so zeroes negative x. With σ = 1 and x = 1 it gives 1 −
            // e^(−0.5) ≈ 0.3935.
            if (nb <= 0) {
                terms.AddRange(values);
                terms.Add(n0);
                terms.Add(new Term("≥", TermType.Operator, 2));
                terms.Add(n1);
                terms.AddRange(values);
                terms.Add(n2);
                terms.Add(new Term("^", TermType.Operator, 2));
                terms.Add(n2);
                terms.AddRange(stdDev);
                terms.Add(n2);
                terms.Add(new Term("^", TermType.Operator, 2));
                terms.Add(new Term("*", TermType.Operator, 2));
                terms.Add(new Term("/", TermType.Operator, 2));
                // Unary minus negates x²/(2σ²) before exp, and the binary minus after exp then
                // forms 1 − exp(…).
                terms.Add(new Term("-", TermType.Operator, 1));
                terms.Add(new Term(Functions.Exp, TermType.Function, 1));
                terms.Add(new Term("-", TermType.Operator, 2));
                terms.Add(new Term("*", TermType.Operator, 2));
            }
            else {
                // The input vector is pushed first so that augment later places it beside the
                // results as the left-hand block.
                terms.AddRange(values);
                // Indices run from 1 to nb for el, and each element x_i becomes if(x_i ≥ 0, 1 −
                // exp(−x_i²/(2σ²)), 0).
                for (var i = 1; i <= nb; i++) {
                    var indexes = TermsConverter.ToTerms(i.ToString());
                    terms.AddRange(values);
                    terms.AddRange(indexes);
                    terms.Add(new Term(Functions.El, TermType.Function, 2));
                    terms.Add(n0);
                    terms.Add(new Term("≥", TermType.Operator, 2));
                    terms.Add(n1);
                    terms.AddRange(values);
                    terms.AddRange(indexes);
                    terms.Add(new Term(Functions.El, TermType.Function, 2));
                    terms.Add(n2);
                    terms.Add(new Term("^", TermType.Operator, 2));
                    terms.Add(n2);
                    terms.AddRange(stdDev);
                    terms.Add(n2);
                    terms.Add(new Term("^", TermType.Operator, 2));
                    terms.Add(new Term("*", TermType.Operator, 2));
                    terms.Add(new Term("/", TermType.Operator, 2));
                    terms.Add(new Term("-", TermType.Operator, 1));
                    terms.Add(new Term(Functions.Exp, TermType.Function, 1));
                    terms.Add(new Term("-", TermType.Operator, 2));
                    terms.Add(n0);
                    terms.Add(new Term(Functions.If, TermType.Function, 3));
                }
                // mat receives the nb entries followed by the row count nb and column count 1,
                // hence nb + 2 arguments, giving a column of CDF values. augment joins that column
                // to the input, and eval computes the table.
                terms.Add(new Term(nb.ToString(), TermType.Number, 0));
                terms.Add(n1);
                terms.Add(new Term(Functions.Mat, TermType.Function, nb + 2));
                terms.Add(new Term(Functions.Augment, TermType.Function, 2));
                terms.Add(new Term(Functions.Eval, TermType.Function, 1));
            }
            return Computation.Preprocessing(terms.ToArray(), ref store);
        }
    }
}
