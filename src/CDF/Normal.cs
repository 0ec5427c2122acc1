/*
 * Provides the normal cumulative distribution function. LowLevelEvaluation preprocesses the
 * points, the mean (default 0) and the standard deviation (default 1). getCDF standardises each
 * point as z = (v − mean)/(σ·√2) and forms (1 + ErrorFunction.getErrorFunction(z, 0))/2. When the
 * deviation is written as 0, the result is instead the step v ≥ mean. A single expression yields
 * one expression. A matrix of points yields a two-column matrix of points and CDF values, and both
 * are built as postfix term lists that are preprocessed at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SMath.Manager;
using SMath.Math;
using Math = SMath.Math;

namespace StatisticalTools.CDF
{
    public class Normal
    {
        /// <summary>
        /// Computed once from setPrimitiveName and shared by IsSupport and all three TermInfo
        /// registrations.
        /// </summary>
        public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("CDF.Normal");

        public static TermInfo GetTermInfos_1()
        {            
            return new TermInfo(SMathPrimitiveName, TermType.Function, "Returns the Standard Normal CDF (null mean and unitary standard deviation) evaluated in \"1:variable\" points.", FunctionSections.Statistics, true, new ArgumentInfo(ArgumentSections.Default));
        }

        public static TermInfo GetTermInfos_2()
        {
            return new TermInfo(SMathPrimitiveName, TermType.Function, "Returns the Normal CDF evaluated in \"1:variable\" points, using assigned \"2:number\" mean and unitary standard deviation.", FunctionSections.Statistics, true, new ArgumentInfo(ArgumentSections.Default), new ArgumentInfo(ArgumentSections.Double));
        }

        public static TermInfo GetTermInfos_3()
        {
            return new TermInfo(SMathPrimitiveName, TermType.Function, "Returns the Normal CDF evaluated in \"1:variable\" points, using assigned \"2:number\" mean and \"3:number\" as standard deviation.", FunctionSections.Statistics, true, new ArgumentInfo(ArgumentSections.Default), new ArgumentInfo(ArgumentSections.Double), new ArgumentInfo(ArgumentSections.Double));
        }

        public static bool IsSupport(Term root)
        {
            // Any argument count from 1 to 3 is accepted, covering the three registered
            // signatures.
            if (root.Text == SMathPrimitiveName && root.ArgsCount >= 1 && root.ArgsCount <= 3)
                return true;
            return false;
        }

        public static bool LowLevelEvaluation(Term root, Term[][] args, ref Math.Store context, ref Term[] result)
        {
            var vars = Math.Computation.Preprocessing(args[0], ref context);                        
            // With two arguments only the deviation falls back to 1, which gives the form with a
            // given mean and unit deviation.
            var mean = root.ArgsCount >= 2 ? Math.Computation.Preprocessing(args[1], ref context) : new Term[] { new Term("0", TermType.Number) };
            var stdDev = root.ArgsCount == 3 ? Math.Computation.Preprocessing(args[2], ref context) : new Term[] { new Term("1", TermType.Number) };
            
            result = getCDF(vars, mean, stdDev, context);
            return true;
        }

        public static Term[] getCDF(Term[] values, Term[] mean, Term[] stdDev, Math.Store store)
        {
            var list = new List<Term>();
            var list2 = new List<Term>();
            var zero = new Term("0", TermType.Number);
            var one = new Term("1", TermType.Number);
            var two = new Term("2", TermType.Number);

            //Std Dev should be equal or greater than 0.
            if (SharedFunctions.getArrayOfVariables(stdDev, store).Length == 0 && Math.Computation.NumericCalculation(stdDev, ref store).obj.ToDouble() < 0)
                throw new MathException(Errors.InvalidParameter);

            // The check above throws only for a numeric deviation below 0. A zero deviation is
            // allowed and is handled as a step function, and a deviation containing variables is
            // not checked.
            values = SharedFunctions.sys2mat(values);
            int num = SharedFunctions.GetNumOfElements(values);
            if (num <= 0)
            {
                // The zero case is chosen by the deviation's text being exactly 0, so only a
                // literal zero takes the step path; any other form goes through the error-function
                // formula.
                if (TermsConverter.ToString(stdDev) != "0")
                {
                    // z = (v − mean)/(σ·√2); e.g. v = 3, mean = 1 and σ = 2 give z = 2/(2·1.414) ≈
                    // 0.707.
                    list.AddRange(values);
                    list.AddRange(mean);
                    list.Add(new Term("-", TermType.Operator, 2));
                    list.AddRange(stdDev);
                    list.Add(two);
                    list.Add(new Term(Functions.Sqrt, TermType.Function, 1));                    
                    list.Add(new Term("*", TermType.Operator, 2));
                    list.Add(new Term("/", TermType.Operator, 2));
                    values = Math.Computation.Preprocessing(list.ToArray(), ref store);
                    // In postfix order this builds (1 + getErrorFunction(z, 0))/2: first 1, then
                    // the error-function terms and +, then 2 and /.
                    list2.Add(one);
                    list2.AddRange(Tools.ErrorFunction.getErrorFunction(values, new Term[] { zero }, ref store));
                    list2.Add(new Term("+", TermType.Operator, 2));
                    list2.Add(two);
                    list2.Add(new Term("/", TermType.Operator, 2));
                }
                else
                {
                    // With zero deviation the CDF is the step v ≥ mean, left as a comparison term.
                    list2.AddRange(values);
                    list2.AddRange(mean);
                    list2.Add(new Term("≥", TermType.Operator, 2));
                }
            }
            else
                if (TermsConverter.ToString(stdDev) != "0")
                {
                    list2.AddRange(values);
                    // Each element contributes 1 + getErrorFunction(z_i, 0). The division by 2 is
                    // applied once to the whole column after mat is built, not per element.
                    for (int i = 1; i <= num; i++)
                    {
                        list.Clear();
                        list.AddRange(values);
                        list.AddRange(TermsConverter.ToTerms(i.ToString()));
                        list.Add(new Term(Functions.El, TermType.Function, 2));
                        list.AddRange(mean);
                        list.Add(new Term("-", TermType.Operator, 2));
                        list.AddRange(stdDev);
                        list.Add(two);
                        list.Add(new Term(Functions.Sqrt, TermType.Function, 1));                        
                        list.Add(new Term("*", TermType.Operator, 2));
                        list.Add(new Term("/", TermType.Operator, 2));
                        Term[] term = Math.Computation.Preprocessing(list.ToArray(), ref store);
                        list2.Add(one);
                        list2.AddRange(Tools.ErrorFunction.getErrorFunction(term, new Term[] { zero }, ref store));
                        list2.Add(new Term("+", TermType.Operator, 2));
                    }
                    list2.Add(new Term(num.ToString(), TermType.Number));
                    list2.Add(one);
                    list2.Add(new Term(Functions.Mat, TermType.Function, num + 2));
                    // Dividing the num×1 column by 2 turns every entry into (1 + error-function
                    // term)/2 before Augment joins it with the points.
                    list2.Add(two);
                    list2.Add(new Term("/", TermType.Operator, 2));
                    list2.Add(new Term(Functions.Augment, TermType.Function, 2));
                    list2.Add(new Term(Functions.Eval, TermType.Function, 1));
                }
                else
                {
                    list2.AddRange(values);
                    // With zero deviation, each element is compared to the mean while the list is
                    // built: the text result 1 appends 1, and anything else appends 0. E.g. mean 2
                    // and the points [1;2;3] give the column [0;1;1].
                    for (int i = 1; i <= num; i++)
                    {
                        list.Clear();
                        list.AddRange(values);
                        list.AddRange(TermsConverter.ToTerms(i.ToString()));
                        list.Add(new Term(Functions.El, TermType.Function, 2));
                        list.AddRange(mean);
                        list.Add(new Term("≥", TermType.Operator, 2));
                        list.Add(new Term(Functions.Eval, TermType.Function, 1));
                        if (Math.Computation.Preprocessing(list.ToArray(), ref store)[0].ToString() == "1")
                        {
                            list2.Add(one);
                        }
                        else
                        {
                            list2.Add(zero);
                        }
                    }
                    // num and 1 close mat as a num×1 column; Augment pairs it with the points and
                    // Eval computes the matrix.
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
