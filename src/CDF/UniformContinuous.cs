/*
 * Registers an SMath function that gives the continuous uniform cumulative distribution on an
 * interval given by two bounds. IsSupport accepts only three-argument calls, and
 * LowLevelEvaluation preprocesses the values and both bounds before handing them to getCDF. getCDF
 * first puts the bounds in ascending order when both are numeric. For non-vector input it builds
 * one arithmetic expression without branches. For a vector it settles each element's case while
 * building and emits 0, (x − a)/(b − a) or 1. The postfix list is then preprocessed into the
 * result.
 */
using System.Collections.Generic;
using System.Linq;

using Meta.Numerics;
using Meta.Numerics.Functions;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Symbolic;

namespace StatisticalTools.CDF {
    public class UniformContinuous {
        /// <summary>
        /// Name the function is registered under, checked by IsSupport.
        /// </summary>
        public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("CDF.Uniform");
        public static TermInfo GetTermInfos() {
            return new TermInfo(SMathPrimitiveName, TermType.Function, "Returns the Uniform Continuous CDF evaluated in \"1:variable\" points, inside the [\"2:number\",\"3:number\"] interval of values.", FunctionSections.Statistics, true, new[] {
                                                new ArgumentInfo(ArgumentSections.Variables),
                                                new ArgumentInfo(ArgumentSections.Value),
                                                new ArgumentInfo(ArgumentSections.Value)
                                            });
        }

        /// <summary>
        /// Only the three-argument form is recognised, so there is no default interval.
        /// </summary>
        public static bool IsSupport(Term root) {
            if (root.Text == SMathPrimitiveName && root.ArgsCount == 3)
                return true;
            return false;
        }


        /// <summary>
        /// All three arguments are preprocessed in the caller's store before getCDF uses them.
        /// </summary>
        public static bool LowLevelEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result) {
            var values = Computation.Preprocessing(args[0], ref context);
            var lowerBound = Computation.Preprocessing(args[1], ref context);
            var upperBound = Computation.Preprocessing(args[2], ref context);
            result = getCDF(values, lowerBound, upperBound, context);
            return true;
        }


        /// <summary>
        /// terms serves as scratch for comparisons that are evaluated at once, while terms1
        /// collects the expression that is returned.
        /// </summary>
        public static Term[] getCDF(Term[] values, Term[] lowerBound, Term[] upperBound, Store store) {

            var terms = new List<Term>();
            var terms1 = new List<Term>();

            var n0 = new Term("0", TermType.Number, 0);
            var n1 = new Term("1", TermType.Number, 0);

            //assure low bound is numerically smaller.
            values = SharedFunctions.sys2mat(values);// convert to vectores
            var nb = SharedFunctions.GetNumOfElements(values);
            
            // Variable counts of each bound; the swap below is tried only when both are zero, so
            // bounds holding variables keep their given order.
            var l1stTest = SharedFunctions.getArrayOfVariables(lowerBound, store).Length;
            var r1stTest = SharedFunctions.getArrayOfVariables(upperBound, store).Length;
            terms.Clear();
            terms.AddRange(lowerBound);
            terms.AddRange(upperBound);
            terms.Add(new Term(">", TermType.Operator, 2));
            terms.Add(new Term(Functions.Eval, TermType.Function, 1));

            // eval(lower > upper) is preprocessed at once and its first term is compared with "1",
            // and only then are the bounds exchanged. A call with 6 and 2 therefore behaves like
            // one with 2 and 6, while equal or already ordered bounds stay as given.
            if (l1stTest == 0 && r1stTest == 0 && (Computation.Preprocessing(terms.ToArray(), ref store)[0]).ToString() == "1") {
                var tmp = lowerBound;
                lowerBound = upperBound;
                upperBound = tmp;
            }
            
            // Non-vector input yields (x > a)·((x ≥ b) + (x < b)·(x − a)/(b − a)), where each
            // comparison is 1 or 0. With a = 2 and b = 6: x = 3 gives 1·(0 + 1·0.25) = 0.25, x = 7
            // gives 1·(1 + 0) = 1, and x = 2 gives 0.
            if (nb <= 0) {
                terms1.AddRange(values);
                terms1.AddRange(lowerBound);
                terms1.Add(new Term(">", TermType.Operator, 2));
                terms1.AddRange(values);
                terms1.AddRange(upperBound);
                terms1.Add(new Term("≥", TermType.Operator, 2));
                terms1.AddRange(values);
                terms1.AddRange(upperBound);
                terms1.Add(new Term("<", TermType.Operator, 2));
                terms1.AddRange(values);
                terms1.AddRange(lowerBound);
                terms1.Add(new Term("-", TermType.Operator, 2));
                terms1.AddRange(upperBound);
                terms1.AddRange(lowerBound);
                terms1.Add(new Term("-", TermType.Operator, 2));
                terms1.Add(new Term("/", TermType.Operator, 2));
                terms1.Add(new Term("*", TermType.Operator, 2));
                terms1.Add(new Term("+", TermType.Operator, 2));
                terms1.Add(new Term("*", TermType.Operator, 2));
            }
            else {
                // The input vector goes first so that augment later sets it beside the results.
                terms1.AddRange(values);

                for (var i = 1; i <= nb; i++) {
                    var indexes = TermsConverter.ToTerms(i.ToString());
                    // Each element's position is tested now, not inside the built expression. Any
                    // result other than the text "1" counts as false and passes on to the next
                    // case.
                    terms.Clear();
                    terms.AddRange(values);
                    terms.AddRange(indexes);
                    terms.Add(new Term(Functions.El, TermType.Function, 2));
                    terms.AddRange(lowerBound);
                    terms.Add(new Term("≤", TermType.Operator, 2));
                    terms.Add(new Term(Functions.Eval, TermType.Function, 1));
                    // An element at or below the lower bound contributes the constant 0.
                    if ((Computation.Preprocessing(terms.ToArray(), ref store)[0]).ToString() == "1")
                        terms1.Add(n0);
                    else {
                        terms.Clear();
                        terms.AddRange(values);
                        terms.AddRange(indexes);
                        terms.Add(new Term(Functions.El, TermType.Function, 2));
                        terms.AddRange(upperBound);
                        terms.Add(new Term("<", TermType.Operator, 2));
                        terms.Add(new Term(Functions.Eval, TermType.Function, 1));
                        // a < x_i < b contributes (x_i − a)/(b − a) as terms that the final eval
                        // computes. x_i ≥ b falls to the else branch and contributes 1, matching
                        // the scalar branch at both ends.
                        if ((Computation.Preprocessing(terms.ToArray(), ref store)[0]).ToString() == "1") {
                            terms1.AddRange(values);
                            terms1.AddRange(indexes);
                            terms1.Add(new Term(Functions.El, TermType.Function, 2));
                            terms1.AddRange(lowerBound);
                            terms1.Add(new Term("-", TermType.Operator, 2));
                            terms1.AddRange(upperBound);
                            terms1.AddRange(lowerBound);
                            terms1.Add(new Term("-", TermType.Operator, 2));
                            terms1.Add(new Term("/", TermType.Operator, 2));
                        }
                        else
                            terms1.Add(n1);
                    }
                }
                // mat receives the nb entries plus row count nb and column count 1, so nb + 2
                // arguments. augment then joins the input vector with this column, and eval
                // computes the entries.
                terms1.Add(new Term(nb.ToString(), TermType.Number, 0));
                terms1.Add(n1);
                terms1.Add(new Term(Functions.Mat, TermType.Function, nb + 2));
                terms1.Add(new Term(Functions.Augment, TermType.Function, 2));
                terms1.Add(new Term(Functions.Eval, TermType.Function, 1));
            }
            return Computation.Preprocessing(terms1.ToArray(), ref store);
        }

    }
}
