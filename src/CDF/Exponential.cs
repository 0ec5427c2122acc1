/*
 * Provides the exponential cumulative distribution function as a worksheet function. IsSupport
 * accepts the name with one or two arguments. LowLevelEvaluation preprocesses the points and the
 * rate, defaulting the rate to 1, and passes them to getCDF. getCDF builds the result as a postfix
 * term list, in which each operator or function follows its arguments and carries its argument
 * count, and preprocesses that list once at the end. A single expression yields (v ≥ 0)·(1 −
 * exp(−rate·v)); a matrix of points yields a two-column matrix pairing each point with its CDF
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SMath.Manager;
using Math = SMath.Math;

namespace StatisticalTools.CDF
{
    public class Exponential
    {
        /// <summary>
        /// Computed once from setPrimitiveName; IsSupport compares term text against it and both
        /// TermInfo registrations reuse it, so the one- and two-argument forms share one name.
        /// </summary>
        public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("CDF.Exponential");

        public static TermInfo GetTermInfos_1()
        {
            return new TermInfo(SMathPrimitiveName, TermType.Function, "Returns the Standard Exponential CDF (λ = 1) evaluated in \"1:variable\" points.", FunctionSections.Statistics, true, new ArgumentInfo(ArgumentSections.Default));
        }

        public static TermInfo GetTermInfos_2()
        {
            return new TermInfo(SMathPrimitiveName, TermType.Function, "Returns the Exponential CDF evaluated in \"1:variable\" points, using assigned \"2:number\" rate parameter.", FunctionSections.Statistics, true, new ArgumentInfo(ArgumentSections.Default), new ArgumentInfo(ArgumentSections.Double));
        }

        public static bool IsSupport(Term root)
        {
            // Only one or two arguments are accepted, matching the two registered signatures.
            if (root.Text == SMathPrimitiveName)
                if (root.ArgsCount == 1 || root.ArgsCount == 2) return true;
            return false;
        }

        public static bool LowLevelEvaluation(Term root, Term[][] args, ref Math.Store context, ref Term[] result)
        {
            var vars = Math.Computation.Preprocessing(args[0], ref context);
            // With one argument the rate falls back to the number 1, which gives the standard
            // exponential.
            var rate = root.ArgsCount == 2 ? Math.Computation.Preprocessing(args[1], ref context) : new Term[] { new Term("1", TermType.Number) }; ;

            result = getCDF(vars, rate, context);
            return true;
        }

        public static Term[] getCDF(Term[] values, Term[] rate, Math.Store store)
        {
            var list = new List<Term>();
            var zero = new Term("0", TermType.Number);
            var one = new Term("1", TermType.Number);

            //Rate parameter of Exponential distribution shall be greater than 0
            if (SharedFunctions.getArrayOfVariables(rate, store).Length == 0 && Math.Computation.NumericCalculation(rate, ref store).obj.ToDouble() <= 0)
                throw new MathException(Errors.InvalidParameter);

            // The rate check above runs only when the rate contains no variables: a numeric rate
            // of 0 or less raises InvalidParameter, while a symbolic rate passes through
            // unchecked.
            values = SharedFunctions.sys2mat(values);
            int num = SharedFunctions.GetNumOfElements(values);
            // A count of zero or less builds one expression; e.g. rate 2 and v = 0.5 give 1·(1 −
            // e^−1) ≈ 0.632, and v = −1 gives 0 because the false comparison multiplies the
            // formula by 0.
            if (num <= 0)
            {
                list.AddRange(values);
                list.Add(zero);
                list.Add(new Term("≥", TermType.Operator, 2));

                list.Add(one);
                list.AddRange(rate);
                list.AddRange(values);
                list.Add(new Term("*", TermType.Operator, 2));
                list.Add(new Term("-", TermType.Operator, 1));
                list.Add(new Term(Functions.Exp, TermType.Function, 1));
                list.Add(new Term("-", TermType.Operator, 2));
                list.Add(new Term("*", TermType.Operator, 2));
            }
            else                
            {
                // The points are pushed first, so the final Augment places them in the left
                // column.
                list.AddRange(values);

                // Each element i adds if(el(values, i) ≥ 0, 1 − exp(−rate·el(values, i)), 0), so a
                // negative point yields 0.
                for (int i = 1; i <= num; i++)
                {
                    Term index = new Term(i.ToString(), TermType.Number);

                    list.AddRange(values);
                    list.Add(index);
                    list.Add(new Term(Functions.El, TermType.Function, 2));
                    list.Add(zero);
                    list.Add(new Term("≥", TermType.Operator, 2));

                    list.Add(one);
                    list.AddRange(rate);
                    list.AddRange(values);
                    list.Add(index);
                    list.Add(new Term(Functions.El, TermType.Function, 2));                    
                    list.Add(new Term("*", TermType.Operator, 2));
                    list.Add(new Term("-", TermType.Operator, 1));                    
                    list.Add(new Term(Functions.Exp, TermType.Function, 1));
                    list.Add(new Term("-", TermType.Operator, 2));

                    list.Add(zero);
                    list.Add(new Term(Functions.If, TermType.Function, 3));
                }
                // num and 1 close mat as a num×1 column; for the points [1;2;3] this is mat(c1,
                // c2, c3, 3, 1), then augment(values, column) gives a 3×2 matrix that Eval
                // computes.
                list.Add(new Term(num.ToString(), TermType.Number));
                list.Add(one);
                list.Add(new Term(Functions.Mat, TermType.Function, num + 2));

                list.Add(new Term(Functions.Augment, TermType.Function, 2));
                list.Add(new Term(Functions.Eval, TermType.Function, 1));
            }

            return Math.Computation.Preprocessing(list.ToArray(), ref store);
            
        }
    }
}
