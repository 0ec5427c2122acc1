/*
 * Computes the Geometric quantile for one probability or for each element of a vector of
 * probabilities, using the closed form ceil(log(1−p, 1−sp) − 1) with guards for its edge values.
 * GetTermInfos and IsSupport register and recognise the two-argument function. LowLevelEvaluation
 * preprocesses both arguments and passes them to getQF. getQF emits nested If expressions in
 * postfix order: a number or variable yields one guarded expression, while a vector is checked
 * element by element and returned as a two-column matrix of probabilities and quantiles.
 */
using System.Collections.Generic;
using SMath.Manager;
using SMath.Math;
using SMath.Controls;
using SMath.Math.Symbolic;
using StatisticalTools;
using StatisticalTools.Tools;

namespace StatisticalTools.QF
{
    public class Geometric
    {
        /// <summary>
        /// This primitive function's name
        /// </summary>
        public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("ICDF.Geometric");

        /// <summary>
        /// This function returns a term containing all primitive functions infos.
        /// </summary>
        /// <returns></returns>
        public static TermInfo GetTermInfos()
        {
            // Registers a variable argument followed by a number, which is the order
            // LowLevelEvaluation reads them.
            return new TermInfo(SMathPrimitiveName, TermType.Function,
                "Returns the Geometric quantile function, for \"1:variable\" probability values ∈(0;1] " +
                "to observe n successes with single trial probability \"2:number\" ∈(0;1].",
                FunctionSections.Statistical, true,
                new ArgumentInfo[] {
                    new ArgumentInfo(ArgumentSections.Variable),
                    new ArgumentInfo(ArgumentSections.Number)
                });
        }

        /// <summary>
        /// This function returns true if this primitive function is supported by this plugin.
        /// </summary>
        /// <param name="root">The main term of this primitive function</param>
        /// <returns>True if supported, false otherwise</returns>
        public static bool IsSupport(Term root)
        {
            // Matches only on the exact name with exactly two arguments.
            if (root.Text == SMathPrimitiveName && root.ArgsCount == 2)
                return true;
            return false;
        }

        /// <summary>
        /// This function returns the result (if there's one).
        /// </summary>
        /// <param name="root">The main term of this primitive function</param>
        /// <param name="args">Its arguments</param>
        /// <param name="context">The workspace context</param>
        /// <param name="result">The result returned</param>
        /// <returns>True if a result has been returned, false otherwise</returns>
        public static bool LowLevelEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
        {
            // Both arguments are preprocessed in the workspace context, and the method always
            // reports a result; invalid inputs throw from getQF.
            Term[] probability = Computation.Preprocessing(args[0], ref context);
            Term[] trialSuccessProbability = Computation.Preprocessing(args[1], ref context);

            result = getQF(probability, trialSuccessProbability, context);
            return true;
        }

        /// <summary>
        /// Method for the ICDF.Geometric(Variable|Vector, Number|Variable) function
        /// Returns the Geometric Quantile Function
        /// </summary>
        /// <param name="probability"></param>
        /// <param name="trialSuccessProbability"></param>
        /// <param name="store"></param>
        /// <returns></returns>
        public static Term[] getQF(Term[] probability, Term[] trialSuccessProbability, Store store)
        {
            // validationTerms is kept apart so that the per-element checks can be rebuilt without
            // clearing the result sequence that terms accumulates.
            List<Term> validationTerms = new List<Term>();
            List<Term> terms = new List<Term>();
            Term ZERO = new Term("0", TermType.Number, 0);
            Term ONE = new Term("1", TermType.Number, 0);

            // validations to validate probability arguments which are known variables
            if (SharedFunctions.getArrayOfVariables(trialSuccessProbability, store).Length == 0)
            {
                // The success probability must lie in (0;1] when it has no variables; 0 is
                // rejected here, unlike in the Binomial check.
                double sp = Computation.NumericCalculation(trialSuccessProbability, ref store).obj.ToDouble();
                if (sp <= 0 || sp > 1) { throw new MathException(Errors.InvalidValue2); }
            }
            // A count of 0 means a plain number, a negative count skips the numeric check, and a
            // positive count is the vector length.
            int lengthOfVector = SharedFunctions.GetNumOfElements(probability);
            if (lengthOfVector <= 0)
            {
                // validate probability if it's a known number
                if (lengthOfVector == 0)
                {
                    double p = Computation.NumericCalculation(probability, ref store).obj.ToDouble();
                    // A numeric probability must lie in (0;1].
                    if (p <= 0 || p > 1) { throw new MathException(Errors.InvalidValue2); }
                }

                // Generate a function to validate 'probability' argument value
                // and return the quatilefunction 
                terms.AddRange(probability);
                // In postfix this builds if(0 ≤ p ≤ 1, if(p = 0 ∨ p ≤ sp, 0, if(p = 1, ∞,
                // ceil(log(1−p, 1−sp) − 1))), 0).
                terms.Add(ONE);
                terms.Add(new Term("≤", TermType.Operator, 2));
                terms.AddRange(probability);
                terms.Add(ZERO);
                terms.Add(new Term("≥", TermType.Operator, 2));
                terms.Add(new Term("&", TermType.Operator, 2));
                terms.AddRange(probability);
                terms.Add(ZERO);
                terms.Add(new Term("≡", TermType.Operator, 2));
                // A probability at or below sp gives 0, since that is the chance of no failures
                // before the first success. When sp is 1, every p in range takes this branch, so a
                // logarithm with base 0 is never reached.
                terms.AddRange(probability);
                terms.AddRange(trialSuccessProbability);
                terms.Add(new Term("≤", TermType.Operator, 2));
                terms.Add(new Term("|", TermType.Operator, 2));
                terms.Add(ZERO);
                // p = 1 is mapped to ∞ before the logarithm, where 1−p would otherwise be 0.
                terms.AddRange(probability);
                terms.Add(ONE);
                terms.Add(new Term("≡", TermType.Operator, 2));
                terms.Add(new Term("∞", TermType.Number, 0));
                terms.Add(ONE);
                // log(1−p, 1−sp) minus 1, rounded up by the Ceil function, gives the count; for sp
                // = 0.5 and p = 0.8, log base 0.5 of 0.2 ≈ 2.32, minus 1 is 1.32, and ceil gives
                // 2.
                terms.AddRange(probability);
                terms.Add(new Term("-", TermType.Operator, 2));
                terms.Add(ONE);
                terms.AddRange(trialSuccessProbability);
                terms.Add(new Term("-", TermType.Operator, 2));
                terms.Add(new Term(Functions.Log, TermType.Function, 2));
                terms.Add(ONE);
                terms.Add(new Term("-", TermType.Operator, 2));
                terms.Add(new Term(Ceil.SMathPrimitiveName, TermType.Function, 1));
                terms.Add(new Term(Functions.If, TermType.Function, 3));
                terms.Add(new Term(Functions.If, TermType.Function, 3));
                // The outer guard returns 0 for a probability outside [0;1], which covers symbolic
                // values that skipped the numeric check.
                terms.Add(ZERO);
                terms.Add(new Term(Functions.If, TermType.Function, 3));

                // now for a vector
            } else
            {
                // terms starts with the probability vector, which becomes the first operand of
                // augment at the end.
                terms.AddRange(probability);
                for (int i = 1; i <= lengthOfVector; i++)
                {
                    Term[] indexTerms = TermsConverter.ToTerms(i.ToString());
                    validationTerms.Clear();
                    validationTerms.AddRange(probability);
                    validationTerms.AddRange(indexTerms);
                    // Each element must satisfy 0 < p_j ≤ 1, a strict lower bound unlike the
                    // scalar guard, and the evaluated result must read "1"; otherwise
                    // InvalidValue2 is thrown.
                    validationTerms.Add(new Term(Functions.El, TermType.Function, 2));
                    validationTerms.Add(ONE);
                    validationTerms.Add(new Term("≤", TermType.Operator, 2));
                    validationTerms.AddRange(probability);
                    validationTerms.AddRange(indexTerms);
                    validationTerms.Add(new Term(Functions.El, TermType.Function, 2));
                    validationTerms.Add(ZERO);
                    validationTerms.Add(new Term(">", TermType.Operator, 2));
                    validationTerms.Add(new Term("&", TermType.Operator, 2));
                    validationTerms.Add(new Term(Functions.Eval, TermType.Function, 1));
                    if (Computation.Preprocessing(validationTerms.ToArray(), ref store)[0].ToString() == "1")
                    {
                        // The same nested If as the scalar path is appended per element, without
                        // the outer range guard, since each element has already passed the numeric
                        // check.
                        terms.AddRange(probability);
                        terms.AddRange(indexTerms);
                        terms.Add(new Term(Functions.El, TermType.Function, 2));
                        terms.Add(ZERO);
                        terms.Add(new Term("≡", TermType.Operator, 2));
                        terms.AddRange(probability);
                        terms.AddRange(indexTerms);
                        terms.Add(new Term(Functions.El, TermType.Function, 2));
                        terms.AddRange(trialSuccessProbability);
                        terms.Add(new Term("≤", TermType.Operator, 2));
                        terms.Add(new Term("|", TermType.Operator, 2));
                        terms.Add(ZERO);
                        terms.AddRange(probability);
                        terms.AddRange(indexTerms);
                        terms.Add(new Term(Functions.El, TermType.Function, 2));
                        terms.Add(ONE);
                        terms.Add(new Term("≡", TermType.Operator, 2));
                        terms.Add(new Term("∞", TermType.Number, 0));
                        terms.Add(ONE);
                        terms.AddRange(probability);
                        terms.AddRange(indexTerms);
                        terms.Add(new Term(Functions.El, TermType.Function, 2));
                        terms.Add(new Term("-", TermType.Operator, 2));
                        terms.Add(ONE);
                        terms.AddRange(trialSuccessProbability);
                        terms.Add(new Term("-", TermType.Operator, 2));
                        terms.Add(new Term(Functions.Log, TermType.Function, 2));
                        terms.Add(ONE);
                        terms.Add(new Term("-", TermType.Operator, 2));
                        terms.Add(new Term(Ceil.SMathPrimitiveName, TermType.Function, 1));
                        terms.Add(new Term(Functions.If, TermType.Function, 3));
                        terms.Add(new Term(Functions.If, TermType.Function, 3));
                    } else
                    {
                        throw new MathException(Errors.InvalidValue2);
                    }
                }
                // Mat(…, n, 1) gathers the per-element quantiles into a column, and augment places
                // the probabilities beside them, so row i holds p_i and its quantile.
                terms.Add(new Term(lengthOfVector.ToString(), TermType.Number, 0));
                terms.Add(ONE);
                terms.Add(new Term(Functions.Mat, TermType.Function, lengthOfVector + 2));
                terms.Add(new Term(Functions.Augment, TermType.Function, 2));
                terms.Add(new Term(Functions.Eval, TermType.Function, 1));
            }
            // The complete postfix sequence is evaluated in store and returned as the result.
            return Computation.Preprocessing(terms.ToArray(), ref store);
        }
    }
}
