/*
 * Registers an SMath function that gives the Student's t cumulative distribution with ν degrees of
 * freedom, using the regularized incomplete beta function I_x(a, b). IsSupport matches the name
 * with one or two arguments. LowLevelEvaluation preprocesses them, supplies ν = 1 when only one is
 * given, and calls getCDF. getCDF rejects a numeric ν ≤ 0 and prepares x = ν/(t² + ν), a = ν/2 and
 * b = 1/2 as preprocessed terms. It then combines them with the sign of t into if(t > 0, 1 − I/2,
 * I/2), per element for a vector, and the postfix list is preprocessed into the result.
 */
using System.Collections.Generic;
using System.Linq;

using Meta.Numerics;
using Meta.Numerics.Functions;

using SMath.Manager;
using SMath.Math;


namespace StatisticalTools.CDF {
    public class Student_s_t {
        /// <summary>
        /// Name the function is registered under; both TermInfo descriptions and IsSupport compare
        /// against it.
        /// </summary>
        public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("CDF.t");
        public static TermInfo GetTermInfos_1() {
            return new TermInfo(SMathPrimitiveName, TermType.Function, "Returns the Student's t single degree of freedom CDF evaluated in \"1:variable\" points.", FunctionSections.Statistics, true, new[] {
                                                new ArgumentInfo(ArgumentSections.Variables)
                                            });
        }
        public static TermInfo GetTermInfos_2() {
            return new TermInfo(SMathPrimitiveName, TermType.Function, "Returns the Student's t CDF evaluated in \"1:variable\" points, using assigned \"2:number\" degrees of freedom.", FunctionSections.Statistics, true, new[] {
                                                new ArgumentInfo(ArgumentSections.Variables),
                                                new ArgumentInfo(ArgumentSections.Value)
                                            });
        }

        /// <summary>
        /// Recognises the registered name with one or two arguments only.
        /// </summary>
        public static bool IsSupport(Term root) {
            if (root.Text == SMathPrimitiveName)
                if (root.ArgsCount == 1 || root.ArgsCount == 2)
                    return true;

            return false;
        }


        /// <summary>
        /// Arguments are preprocessed in the caller's store, and a single-argument call uses 1
        /// degree of freedom. Invalid ν is reported by an exception from getCDF, not by the return
        /// value.
        /// </summary>
        public static bool LowLevelEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result) {
            var values = Computation.Preprocessing(args[0], ref context);
            var nDoF = root.ArgsCount == 2 ? Computation.Preprocessing(args[1], ref context) : new Term[] { new Term("1", TermType.Number, 0) };
            result = getCDF(values, nDoF, context);
            return true;
        }


        /// <summary>
        /// Sub-expressions are preprocessed into terms in the same store and then spliced into one
        /// postfix list, which is preprocessed at the end.
        /// </summary>
        public static Term[] getCDF(Term[] values, Term[] nDoF, Store store) {

            // tmpTerms0 is scratch space cleared before each sub-expression, while terms
            // accumulates the expression that is returned.
            var tmpTerms0 = new List<Term>();
            var terms = new List<Term>();
            var n0 = new Term("0", TermType.Number, 0);
            var n1 = new Term("1", TermType.Number, 0);
            var n2 = new Term("2", TermType.Number, 0);

            // The ν ≤ 0 check applies only to a ν without variables, so a symbolic ν is not
            // validated here.
            var variables = SharedFunctions.getArrayOfVariables(nDoF, store);
            if (variables.Length == 0 && Computation.NumericCalculation(nDoF, ref store).obj.ToDouble() <= 0)
                throw new MathException(Errors.InvalidArgValue);

            values = SharedFunctions.sys2mat(values);// convert to vectores
            var nb = SharedFunctions.GetNumOfElements(values);
            if (nb <= 0) {
                // betaX = nu / (t^2 + nu), which lies in (0, 1] for positive nu.
                tmpTerms0.Clear();
                tmpTerms0.AddRange(nDoF);
                tmpTerms0.AddRange(values);
                tmpTerms0.Add(n2);
                tmpTerms0.Add(new Term("^", TermType.Operator, 2));
                tmpTerms0.AddRange(nDoF);
                tmpTerms0.Add(new Term("+", TermType.Operator, 2));
                tmpTerms0.Add(new Term("/", TermType.Operator, 2));
                var betaX = Computation.Preprocessing(tmpTerms0.ToArray(), ref store);

                // a = ν/2 is the first shape parameter passed to the beta function.
                tmpTerms0.Clear();
                tmpTerms0.AddRange(nDoF);
                tmpTerms0.Add(n2);
                tmpTerms0.Add(new Term("/", TermType.Operator, 2));
                var betaA = Computation.Preprocessing(tmpTerms0.ToArray(), ref store);

                // b is the constant 1/2 whatever ν is.
                tmpTerms0.Clear();
                tmpTerms0.Add(n1);
                tmpTerms0.Add(n2);
                tmpTerms0.Add(new Term("/", TermType.Operator, 2));
                var betaB = Computation.Preprocessing(tmpTerms0.ToArray(), ref store);

                terms.AddRange(values);
                terms.Add(n0);
                terms.Add(new Term(">", TermType.Operator, 2));
                terms.Add(n1);
                terms.AddRange(Tools.BetaRegularized.getBetaRegularized(betaX, betaA, betaB, store));
                terms.Add(n2);
                terms.Add(new Term("/", TermType.Operator, 2));
                terms.Add(new Term("-", TermType.Operator, 2));
                terms.AddRange(Tools.BetaRegularized.getBetaRegularized(betaX, betaA, betaB, store));
                terms.Add(n2);
                terms.Add(new Term("/", TermType.Operator, 2));
                terms.Add(new Term(Functions.If, TermType.Function, 3));
            }
            else {
                // In the vector branch a and b do not depend on the element, so they are built
                // once before the loop and only x is rebuilt per element.
                tmpTerms0.Clear();
                tmpTerms0.AddRange(nDoF);
                tmpTerms0.Add(n2);
                tmpTerms0.Add(new Term("/", TermType.Operator, 2));
                var betaA = Computation.Preprocessing(tmpTerms0.ToArray(), ref store);
                tmpTerms0.Clear();
                tmpTerms0.Add(n1);
                tmpTerms0.Add(n2);
                tmpTerms0.Add(new Term("/", TermType.Operator, 2));
                var betaB = Computation.Preprocessing(tmpTerms0.ToArray(), ref store);

                terms.AddRange(values);
                // Indices run from 1 to nb and are turned into terms so that el(values, i) can
                // address each element.
                for (var i = 1; i <= nb; i++) {
                    var indexes = TermsConverter.ToTerms(i.ToString());

                    // x_i = ν/(el(values, i)² + ν), preprocessed for this element before it is
                    // passed to the beta function.
                    tmpTerms0.Clear();
                    tmpTerms0.AddRange(nDoF);
                    tmpTerms0.AddRange(values);
                    tmpTerms0.AddRange(indexes);
                    tmpTerms0.Add(new Term(Functions.El, TermType.Function, 2));
                    tmpTerms0.Add(n2);
                    tmpTerms0.Add(new Term("^", TermType.Operator, 2));
                    tmpTerms0.AddRange(nDoF);
                    tmpTerms0.Add(new Term("+", TermType.Operator, 2));
                    tmpTerms0.Add(new Term("/", TermType.Operator, 2));
                    var betaX = Computation.Preprocessing(tmpTerms0.ToArray(), ref store);

                    // Same if(t > 0, 1 − I/2, I/2) form as the scalar case, applied to the i-th
                    // element.
                    terms.AddRange(values);
                    terms.AddRange(indexes);
                    terms.Add(new Term(Functions.El, TermType.Function, 2));
                    terms.Add(n0);
                    terms.Add(new Term(">", TermType.Operator, 2));
                    terms.Add(n1);
                    terms.AddRange(Tools.BetaRegularized.getBetaRegularized(betaX, betaA, betaB, store));
                    terms.Add(n2);
                    terms.Add(new Term("/", TermType.Operator, 2));
                    terms.Add(new Term("-", TermType.Operator, 2));
                    terms.AddRange(Tools.BetaRegularized.getBetaRegularized(betaX, betaA, betaB, store));
                    terms.Add(n2);
                    terms.Add(new Term("/", TermType.Operator, 2));
                    terms.Add(new Term(Functions.If, TermType.Function, 3));
                }
                // The nb entries plus row count nb and column count 1 give mat its nb + 2
                // arguments. augment sets the input vector, pushed before the loop, beside this
                // CDF column, and eval computes it.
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
