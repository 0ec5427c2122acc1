/*
 * Provides the Fisher–Snedecor F cumulative distribution function. LowLevelEvaluation preprocesses
 * the points and both degrees of freedom, defaulting both to 1 when only the point is given.
 * getCDF maps each positive point v to x = d1·v/(d1·v + d2) and passes x, d1/2 and d2/2 to
 * BetaRegularized.getBetaRegularized; points that are not positive give 0. A single expression
 * yields one conditional expression. A matrix of points yields a two-column matrix of points and
 * CDF values, with each beta term built separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SMath.Manager;
using SMath.Math;
using Math = SMath.Math;

namespace StatisticalTools.CDF
{
    public class FisherSnedecor
    {
        /// <summary>
        /// Computed once from setPrimitiveName and shared by IsSupport and both TermInfo
        /// registrations.
        /// </summary>
        public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("CDF.F");

        public static TermInfo GetTermInfos_1()
        {
            return new TermInfo(SMathPrimitiveName, TermType.Function, "Returns the Fisher-Snedecor F single degree of freedom CDF evaluated in \"1:variable\".", FunctionSections.Statistics, true, new ArgumentInfo(ArgumentSections.Default));
        }

        public static TermInfo GetTermInfos_3()
        {
            return new TermInfo(SMathPrimitiveName, TermType.Function, "Returns the Fisher-Snedecor F CDF evaluated in \"1:variable\" points, using assigned \"2:number\" numerator and \"3:number\" denominator degrees of freedom.", FunctionSections.Statistics, true, new ArgumentInfo(ArgumentSections.Default), new ArgumentInfo(ArgumentSections.Double), new ArgumentInfo(ArgumentSections.Double));
        }

        public static bool IsSupport(Term root)
        {
            // Two arguments are rejected: only the one-argument form and the full three-argument
            // form are accepted.
            if (root.Text == SMathPrimitiveName)
                if (root.ArgsCount == 1 || root.ArgsCount == 3) return true;
            return false;
        }

        public static bool LowLevelEvaluation(Term root, Term[][] args, ref Math.Store context, ref Term[] result)
        {
            var vars = Math.Computation.Preprocessing(args[0], ref context);
            // The degrees of freedom default to 1 only together, because a lone point is the only
            // accepted form with fewer than three arguments.
            var nDoF_1 = root.ArgsCount == 3 ? Math.Computation.Preprocessing(args[1], ref context) 
                                        : new Term[] { new Term("1", TermType.Number) };
            var nDoF_2 = root.ArgsCount == 3 ? Math.Computation.Preprocessing(args[2], ref context)
                                        : new Term[] { new Term("1", TermType.Number) };

            result = getCDF(vars, nDoF_1, nDoF_2, context);
            return true;
        }

        public static Term[] getCDF(Term[] values, Term[] nDoF_1, Term[] nDoF_2, Math.Store store)
        {
            // list is reused as a scratch buffer for each sub-expression, while list2 collects the
            // final result expression.
            var list = new List<Term>();
            var list2 = new List<Term>();
            var zero = new Term("0", TermType.Number);
            var one = new Term("1", TermType.Number);
            var two = new Term("2", TermType.Number);
            
            //nDoF should be greater than 0.
            if (SharedFunctions.getArrayOfVariables(nDoF_1, store).Length == 0 && Computation.NumericCalculation(nDoF_1, ref store).obj.ToDouble() <= 0)
                throw new MathException(Errors.InvalidParameter);
            // Each check applies only when that degree of freedom has no variables: a numeric
            // value of 0 or less raises InvalidParameter, and a symbolic one passes through.
            if (SharedFunctions.getArrayOfVariables(nDoF_2, store).Length == 0 && Computation.NumericCalculation(nDoF_2, ref store).obj.ToDouble() <= 0)
                throw new MathException(Errors.InvalidParameter);

            // A count of zero or less takes the single-expression path; a positive count takes the
            // per-element path.
            int num = SharedFunctions.GetNumOfElements(values);
            if (num <= 0)
            {
                // x = if(v > 0, d1·v/(d1·v + d2), 0), so that x stays in [0;1] where the CDF is 0.
                list.Clear();
                list.AddRange(values);
                list.Add(zero);
                list.Add(new Term(">", TermType.Operator, 2));
                list.AddRange(values);
                list.AddRange(nDoF_1);
                list.Add(new Term("*", TermType.Operator, 2));
                list.AddRange(values);
                list.AddRange(nDoF_1);
                list.Add(new Term("*", TermType.Operator, 2));
                list.AddRange(nDoF_2);
                list.Add(new Term("+", TermType.Operator, 2));
                list.Add(new Term("/", TermType.Operator, 2));
                list.Add(zero);
                list.Add(new Term(Functions.If, TermType.Function, 3));
                                
                // x is preprocessed here before it goes to getBetaRegularized; e.g. d1 = 2, d2 = 4
                // and v = 1 give x = 2/(2 + 4) = 1/3.
                Term[] x = Computation.Preprocessing(list.ToArray(), ref store);

                list.Clear();
                list.AddRange(nDoF_1);
                list.Add(two);
                list.Add(new Term("/", TermType.Operator, 2));
                // y = d1/2 and z = d2/2 are the other two arguments passed to getBetaRegularized.
                Term[] y = Computation.Preprocessing(list.ToArray(), ref store);

                list.Clear();
                list.AddRange(nDoF_2);
                list.Add(two);
                list.Add(new Term("/", TermType.Operator, 2));
                Term[] z = Computation.Preprocessing(list.ToArray(), ref store);
                

                // The outer if repeats the v > 0 test, so a non-positive point gives 0 whatever
                // getBetaRegularized returns for x = 0.
                list2.AddRange(values);
                list2.Add(zero);
                list2.Add(new Term(">", TermType.Operator, 2));
                list2.AddRange(Tools.BetaRegularized.getBetaRegularized(x, y, z, store));
                list2.Add(zero);
                list2.Add(new Term(Functions.If, TermType.Function, 3));
            }
            else
            {
                // y and z depend only on the degrees of freedom, so they are computed once before
                // the loop and shared by every element.
                list.Clear();
                list.AddRange(nDoF_1);
                list.Add(two);
                list.Add(new Term("/", TermType.Operator, 2));
                Term[] y = Computation.Preprocessing(list.ToArray(), ref store);

                list.Clear();
                list.AddRange(nDoF_2);
                list.Add(two);
                list.Add(new Term("/", TermType.Operator, 2));
                Term[] z = Computation.Preprocessing(list.ToArray(), ref store);

                // The points go first, so Augment places them in the left column.
                list2.AddRange(values);

                for (int i = 1; i <= num; i++)
                {
                    // The index is converted to terms for the el lookup on element i.
                    Term[] index = TermsConverter.ToTerms(i.ToString());
                    list.Clear();
                    list.AddRange(values);
                    list.AddRange(index);
                    list.Add(new Term(Functions.El, TermType.Function, 2));
                    list.Add(zero);
                    list.Add(new Term(">", TermType.Operator, 2));
                    list.Add(new Term(Functions.Eval, TermType.Function, 1));

                    // The sign test is evaluated now, while the list is built. The beta term is
                    // built only when the comparison comes out as the text 1; any other result
                    // appends 0, including a comparison that stays undecided.
                    if (Computation.Preprocessing(list.ToArray(), ref store)[0].ToString() == "1")
                    {
                        list.Clear();
                        list.AddRange(values);
                        list.AddRange(index);
                        list.Add(new Term(Functions.El, TermType.Function, 2));
                        list.AddRange(nDoF_1);
                        list.Add(new Term("*", TermType.Operator, 2));
                        list.AddRange(values);
                        list.AddRange(index);
                        list.Add(new Term(Functions.El, TermType.Function, 2));
                        list.AddRange(nDoF_1);
                        list.Add(new Term("*", TermType.Operator, 2));
                        list.AddRange(nDoF_2);
                        list.Add(new Term("+", TermType.Operator, 2));
                        list.Add(new Term("/", TermType.Operator, 2));

                        // x uses the same d1·v/(d1·v + d2) formula as the single-expression path,
                        // applied to element i.
                        Term[] x = Computation.Preprocessing(list.ToArray(), ref store);

                        list2.AddRange(Tools.BetaRegularized.getBetaRegularized(x, y, z, store));
                    }
                    else
                        list2.Add(zero);
                }
                // num and 1 close mat as a num×1 column of CDF values; Augment joins it to the
                // points and Eval computes the whole matrix.
                list2.Add(new Term(num.ToString(), TermType.Number));
                list2.Add(one);
                list2.Add(new Term(Functions.Mat, TermType.Function, num + 2));

                list2.Add(new Term(Functions.Augment, TermType.Function, 2));
                list2.Add(new Term(Functions.Eval, TermType.Function, 1));
            }

            return Math.Computation.Preprocessing(list2.ToArray(), ref store);

        }
    }
}
