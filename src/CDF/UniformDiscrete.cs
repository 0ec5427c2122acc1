using System;
using System.Collections.Generic;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Symbolic;

namespace StatisticalTools.CDF
{
    /// <summary>
    /// Computes the Cumulative Distribution Function of the Uniform Discrete distribution .
    /// </summary>
    public class UniformDiscrete
    {
        #region " FIELDS "

        /// <summary>
        /// The primitive name for SMath core.
        /// </summary>
        public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("CDF.UniformDiscrete");

        #endregion

        #region " SMATH PRIMTIVE FUNCTIONS "

        /// <summary>
        /// The three arguments are the evaluation points, then the two interval bounds. The bounds
        /// may be given in either order; see getCDF.
        /// </summary>
        public static TermInfo GetTermInfos()
        {
            return new TermInfo(
                SMathPrimitiveName,
                TermType.Function,
                "Returns the Uniform Discrete CDF evaluated in \"1:variable\" points, inside the [\"2:number\",\"3:number\"] interval of values.",
                FunctionSections.Simple,
                true,
                new ArgumentInfo(ArgumentSections.Vector),
                new ArgumentInfo(ArgumentSections.Number),
                new ArgumentInfo(ArgumentSections.Number)
                );
        }

        #endregion

        #region " SMATH PRIMITIVE CALCULATION "

        /// <summary>
        /// Only the three-argument form is handled.
        /// </summary>
        public static bool IsSupport(Term root)
        {
            if ( root.Text == SMathPrimitiveName && root.ArgsCount == 3)
            {
               return true;
            }
            return false;
        }

        public static bool LowLevelEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
        {
            Term[] values = Computation.Preprocessing(args[0], ref context);
            Term[] lowerBound = Computation.Preprocessing(args[1], ref context);
            Term[] upperBound = Computation.Preprocessing(args[2], ref context);
            
            result = getCDF(values, lowerBound, upperBound, context);
            return true;
        }
        
        #endregion   
        
        /// <summary>
        /// This function returns the values of the CDF of an Uniform Discrete distribution.
        /// </summary>
        /// <param name="values">An array of terms for the input values.</param>
        /// <param name="lowerBound">Array of doubles for the lowest limit.</param>
        /// <param name="upperBound">Array of doubles for the highest limit.</param>
        /// <param name="store">SMath.Math.Store for the variable values.</param>
        /// <returns>The the terms of the requested expression</returns>
        public static Term[] getCDF(Term[] values, Term[] lowerBound, Term[] upperBound, Store store)
        {
            // eqt holds throwaway postfix expressions used for numeric tests. It is cleared before
            // each reuse so earlier terms never leak into the next test.
            List<Term> eqt = new List<Term>();          // Used to evaluate different situations.
            List<Term> result = new List<Term>();

            // Simbolic terms
            Term Term0 = new Term("0", TermType.Operand, 0);
            Term Term1 = new Term("1", TermType.Operand, 0);
            
            //expand values
            values = SharedFunctions.sys2mat(values);
            int n = SharedFunctions.GetNumOfElements(values);
            // Counts the unknown variables in each bound. A nonzero count disables the swap check
            // below.
            int nl = SharedFunctions.getArrayOfVariables(lowerBound, store).Length;
            int nu = SharedFunctions.getArrayOfVariables(upperBound, store).Length;
            eqt.Clear();
            eqt.AddRange(lowerBound);
            eqt.AddRange(upperBound);
            eqt.Add(new Term(">", TermType.Operator, 2));
            eqt.Add(new Term(Functions.Eval, TermType.Function, 1));

            //argument check
            if (nl == 0 && nu==0) 
            {
                //This is to check that the lowerBound is the lower one
                //and that they have not been swapped
                if (Computation.Preprocessing(eqt.ToArray(), ref store)[0].ToString() == "1")
                {
                    Term[] temp = lowerBound;
                    lowerBound = upperBound;
                    upperBound = temp;
                }
            }
            //there are variables in the bounds, better not evaluate now.

            if (n <= 0)         
            {
                //There is just a number
                result.AddRange(values);
                // Builds if(x < a, 0, if(x ≥ b, 1, (trunc(x) − a + (x ≥ trunc(x))) / (b − a + 1))),
                // the count being floor(x) − a + 1. For example, with a = 1, b = 6 and x = 3.4:
                // (3 − 1 + 1)/6 = 0.5. Because x ≥ b already returns 1, the ratio is reached only
                // for a ≤ x < b.
                result.AddRange(lowerBound);
                result.Add(new Term("<", TermType.Operator, 2));
                result.Add(Term0);
                result.AddRange(values);
                result.AddRange(upperBound);
                result.Add(new Term("≥", TermType.Operator, 2));
                result.Add(Term1);
                result.AddRange(values);
                result.Add(new Term(Functions.Trunc, TermType.Function, 1));
                result.AddRange(lowerBound);
                result.Add(new Term("-", TermType.Operator, 2));
                result.Add(Term1);
                result.AddRange(values);
                result.AddRange(values);
                result.Add(new Term(Functions.Trunc, TermType.Function, 1));
                result.Add(new Term("≥", TermType.Operator, 2));
                result.Add(new Term("*", TermType.Operator, 2));
                result.Add(new Term("+", TermType.Operator, 2));
                result.AddRange(upperBound);
                result.AddRange(lowerBound);
                result.Add(new Term("-", TermType.Operator, 2));
                result.Add(Term1);
                result.Add(new Term("+", TermType.Operator, 2));
                result.Add(new Term("/", TermType.Operator, 2));
                // The inner if is emitted first because postfix order requires a function's
                // arguments to come before the function.
                result.Add(new Term(Functions.If, TermType.Function, 3));
                result.Add(new Term(Functions.If, TermType.Function, 3));
            }
            else
            {
                // Pushed first so that augment puts the inputs in the left column beside the
                // results.
                result.AddRange(values);
                for (int i = 1; i <= n; i++)
                {
                    Term[] index = TermsConverter.ToTerms(i.ToString());
                                     
                    // Each element is tested numerically first. When a test evaluates exactly to
                    // "1", the constant 0 or 1 is emitted directly instead of an expression.
                    eqt.Clear();
                    eqt.AddRange(values);
                    eqt.AddRange(index);
                    eqt.Add(new Term(Functions.El, TermType.Function, 2));
                    eqt.AddRange(lowerBound);
                    eqt.Add(new Term("<", TermType.Operator, 2));
                    eqt.Add(new Term(Functions.Eval, TermType.Function, 1));
                    if (Computation.Preprocessing(eqt.ToArray(), ref store)[0].ToString() == "1")
                    {
                        result.Add(Term0);
                        continue;
                    }
                    // This test is reached only when the previous one did not evaluate to "1".
                    // That includes the case where it stays symbolic.
                    eqt.Clear();
                    eqt.AddRange(values);
                    eqt.AddRange(index);
                    eqt.Add(new Term(Functions.El, TermType.Function, 2));
                    eqt.AddRange(upperBound);
                    eqt.Add(new Term("≥", TermType.Operator, 2));
                    eqt.Add(new Term(Functions.Eval, TermType.Function, 1));
                    if (Computation.Preprocessing(eqt.ToArray(), ref store)[0].ToString() == "1")
                    {
                        result.Add(Term1);
                        continue;
                    }

                    // Fallback for points inside the interval or still unknown: emits the same
                    // ifs as the scalar case, so an element whose comparisons could not be decided
                    // yet is still clamped to 0 or 1 once they can.
                    result.AddRange(values);
                    result.AddRange(index);
                    result.Add(new Term(Functions.El, TermType.Function, 2));
                    result.AddRange(lowerBound);
                    result.Add(new Term("<", TermType.Operator, 2));
                    result.Add(Term0);
                    result.AddRange(values);
                    result.AddRange(index);
                    result.Add(new Term(Functions.El, TermType.Function, 2));
                    result.AddRange(upperBound);
                    result.Add(new Term("≥", TermType.Operator, 2));
                    result.Add(Term1);
                    result.AddRange(values);
                    result.AddRange(index);
                    result.Add(new Term(Functions.El, TermType.Function, 2));
                    result.Add(new Term(Functions.Trunc, TermType.Function, 1));

                    result.AddRange(lowerBound);
                    result.Add(new Term("-", TermType.Operator, 2));
                    result.Add(Term1);
                    result.AddRange(values);
                    result.AddRange(index);
                    result.Add(new Term(Functions.El, TermType.Function, 2));
                    result.AddRange(values);
                    result.AddRange(index);
                    result.Add(new Term(Functions.El, TermType.Function, 2));
                    result.Add(new Term(Functions.Trunc, TermType.Function, 1));
                    result.Add(new Term("≥", TermType.Operator, 2));
                    result.Add(new Term("*", TermType.Operator, 2));
                    result.Add(new Term("+", TermType.Operator, 2));
                    result.AddRange(upperBound);
                    result.AddRange(lowerBound);
                    result.Add(new Term("-", TermType.Operator, 2));
                    result.Add(Term1);
                    result.Add(new Term("+", TermType.Operator, 2));
                    result.Add(new Term("/", TermType.Operator, 2));
                    result.Add(new Term(Functions.If, TermType.Function, 3));
                    result.Add(new Term(Functions.If, TermType.Function, 3));
                }
                // Every iteration pushes exactly one result term sequence, so mat receives n
                // entries followed by the row count n and the column count 1.
                result.Add(new Term(n.ToString(), TermType.Operand, 0));
                result.Add(Term1);
                result.Add(new Term(Functions.Mat, TermType.Function, n + 2));
                result.Add(new Term(Functions.Augment, TermType.Function, 2));
                result.Add(new Term(Functions.Eval, TermType.Function, 1));
            }

            return Computation.Preprocessing(result.ToArray(), ref store);
        }
    }
}
