/*
 * Registers an SMath function that returns the Poisson CDF for a single value or for a vector of
 * values, with λ defaulting to 1 when only one argument is given. IsSupport accepts the function
 * name with one or two arguments, and LowLevelEvaluation preprocesses those arguments and passes
 * them to getCDF. getCDF does not compute the numbers itself. It assembles an SMath expression as
 * a flat term list in postfix order: (x ≥ 0)·exp(−λ)·Σ λ^i/i! for i from 0 to trunc(x). It then
 * hands that list back to Computation.Preprocessing to be evaluated against the store.
 */
using System;
using System.Collections.Generic;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;
using SMath.Math.Symbolic;

namespace StatisticalTools.CDF
{
    /// <summary>
    /// Computes the Cumulative Distribution Function of the Poisson distribution .
    /// </summary>
    public class Poisson
    {
        #region " FIELDS "

        /// <summary>
        /// The primitive name for SMath core.
        /// </summary>
        public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("CDF.Poisson");

        #endregion

        #region " SMATH PRIMTIVE FUNCTIONS "

        /// <summary>
        /// Describes the one-argument form, which IsSupport accepts and LowLevelEvaluation
        /// completes with λ = 1.
        /// </summary>
        public static TermInfo GetTermInfos_1()
        {
            return new TermInfo(
                SMathPrimitiveName,
                TermType.Function,
                "Returns the Standard Poisson CDF (λ = 1) evaluated in \"1:variable\" points.",
                FunctionSections.Simple,
                true,
                new ArgumentInfo(ArgumentSections.Vector)
                );
        }
        /// <summary>
        /// Describes the two-argument form, where the second argument supplies λ.
        /// </summary>
        public static TermInfo GetTermInfos_2()
        {
            return new TermInfo(
                SMathPrimitiveName,
                TermType.Function,
                "Returns the Poisson CDF evaluated in \"1:variable\" points, using assigned \"2:number\" as expected value.",
                FunctionSections.Simple,
                true,
                new ArgumentInfo(ArgumentSections.Vector),
                new ArgumentInfo(ArgumentSections.Number)
                );
        }

        #endregion

        #region " SMATH PRIMITIVE CALCULATION "

        public static bool IsSupport(Term root)
        {
            if ( root.Text == SMathPrimitiveName )
            {
                // Only argument counts 1 and 2 are claimed, matching the two TermInfo descriptions
                // above.
                if ( root.ArgsCount == 1 || root.ArgsCount == 2 )
                {
                    return true;
                }
            }
            return false;
        }

        public static bool LowLevelEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
        {
            Term[] values = Computation.Preprocessing(args[0], ref context);
            // With one argument, λ is the literal operand 1, so both forms share the same getCDF
            // path.
            Term[] expectedValue = (root.ArgsCount == 2 ? Computation.Preprocessing(args[1], ref context) : new Term[] { new Term("1", TermType.Operand, 0) });
            
            result = getCDF(values, expectedValue, context);
            return true;
        }

        #endregion   
        
        /// <summary>
        /// This function returns the values of the CDF of an Poisson distribution.
        /// </summary>
        /// <param name="values">An array of terms for the input values.</param>
        /// <param name="expectedValue">Array of doubles for the expected value.</param>
        /// <param name="store">SMath.Math.Store for the variable values.</param>
        /// <returns>The the terms of the requested expression</returns>
        public static Term[] getCDF(Term[] values, Term[] expectedValue, Store store)
        {
            List<Term> result = new List<Term>();

            // Simbolic terms
            Term Term0 = new Term("0", TermType.Operand, 0);
            Term Term1 = new Term("1", TermType.Operand, 0);
            // Symbolic summation variable bound by the sum function. It is distinct from the
            // integer loop counter used below.
            Term TermI = new Term("i", TermType.Operand, 0);

            //argument check
            // λ must be strictly positive; zero is rejected just like a negative value.
            if (SharedFunctions.getArrayOfVariables(expectedValue, store).Length == 0)
            {
                // The numeric check runs only when λ contains no unresolved variables. A symbolic
                // λ passes through unchecked and stays inside the built expression.
                if (Computation.NumericCalculation(expectedValue, ref store).obj.ToDouble() <= 0)
                {
                    throw new MathException(Errors.ArgumentOutOfBounds);
                }
            }

            //expand values
            values = SharedFunctions.sys2mat(values);
            int n = SharedFunctions.GetNumOfElements(values);
            // This is the scalar branch, where values is treated as a single value rather than a
            // vector.
            if (n <= 0)         
            {
                // Terms are pushed in postfix order, operands before their operator. This block
                // builds (x ≥ 0)·(exp(−λ)·sum(λ^i/i!, i, 0, trunc(x))). Example with λ = 1 and x =
                // 1.5: trunc gives 1, the sum is 1 + 1 = 2, and the result is 2·e^−1 ≈ 0.7358. For
                // x = −1 the guard x ≥ 0 yields 0, so the CDF is 0.
                result.AddRange(values);
                result.Add(Term0);
                result.Add(new Term("≥", TermType.Operator, 2));
                result.AddRange(expectedValue);
                result.Add(new Term("-", TermType.Operator, 1));
                result.Add(new Term(Functions.Exp, TermType.Function, 1));
                result.AddRange(expectedValue);
                result.Add(TermI);
                result.Add(new Term("^", TermType.Operator, 2));
                result.Add(TermI);
                result.Add(new Term("!", TermType.Operator, 1));
                result.Add(new Term("/", TermType.Operator, 2));
                result.Add(TermI);
                result.Add(Term0);
                result.AddRange(values);
                result.Add(new Term(Functions.Trunc, TermType.Function, 1));
                // The sum takes four operands: body, index variable, lower limit and upper limit.
                result.Add(new Term(Functions.Sum, TermType.Function, 4));
                result.Add(new Term("*", TermType.Operator, 2));
                result.Add(new Term("*", TermType.Operator, 2));
            }
            else
            {
                // This copy of the whole input vector becomes the first operand of augment. Moving
                // it would shift every later operand.
                result.AddRange(values);
                for (int i = 1; i <= n; i++)
                {
                    // The loop counter is one-based, matching el indexing, and is turned into
                    // terms so it can be spliced into each element expression.
                    Term[] index = TermsConverter.ToTerms(i.ToString());

                    // Same expression as the scalar branch, with x replaced by el(values, i).
                    result.AddRange(values);
                    result.AddRange(index);
                    result.Add(new Term(Functions.El, TermType.Function, 2));
                    result.Add(Term0);
                    result.Add(new Term("≥", TermType.Operator, 2));
                    result.AddRange(expectedValue);
                    result.Add(new Term("-", TermType.Operator, 1));
                    result.Add(new Term(Functions.Exp, TermType.Function, 1));
                    result.AddRange(expectedValue);
                    result.Add(TermI);
                    result.Add(new Term("^", TermType.Operator, 2));
                    result.Add(TermI);
                    result.Add(new Term("!", TermType.Operator, 1));
                    result.Add(new Term("/", TermType.Operator, 2));
                    result.Add(TermI);
                    result.Add(Term0);
                    result.AddRange(values);
                    result.AddRange(index);
                    result.Add(new Term(Functions.El, TermType.Function, 2));
                    result.Add(new Term(Functions.Trunc, TermType.Function, 1));
                    result.Add(new Term(Functions.Sum, TermType.Function, 4));
                    result.Add(new Term("*", TermType.Operator, 2));
                    result.Add(new Term("*", TermType.Operator, 2));
                }
                // mat(e1…en, n, 1) stacks the n element expressions into an n×1 column. augment
                // then joins it to the input vector, so the result is an n×2 matrix of [x, F(x)]
                // rows.
                result.Add(new Term(n.ToString(), TermType.Operand, 0));
                result.Add(Term1);
                result.Add(new Term(Functions.Mat, TermType.Function, n + 2));
                result.Add(new Term(Functions.Augment, TermType.Function, 2));
                result.Add(new Term(Functions.Eval, TermType.Function, 1));
            }

            // The assembled postfix list is only evaluated or simplified here, against the
            // caller's store.
            return Computation.Preprocessing(result.ToArray(), ref store);
        }

    }
}
