/*
 * Computes the Binomial quantile for one probability or for each element of a vector of
 * probabilities, by building SMath expressions in postfix order and evaluating them. GetTermInfos
 * and IsSupport register and recognise the three-argument function. LowLevelEvaluation
 * preprocesses the arguments and passes them to getQF. getQF first lists the cumulative
 * probability at every count 0..trials. It then interpolates the given probability against that
 * list, truncates the result, and adds 1 when the CDF.Binomial.getCDF terms for that candidate
 * fall below the probability. A vector input returns a two-column matrix that pairs each
 * probability with its quantile.
 */
using System;
using System.Collections.Generic;
using SMath.Manager;
using SMath.Math;
using SMath.Controls;
using SMath.Math.Symbolic;
using StatisticalTools;
using StatisticalTools.Tools;

namespace StatisticalTools.QF
{
    public class Binomial
    {
        /// <summary>
        /// This primitive function's name
        /// </summary>
        public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("ICDF.Binomial");

        /// <summary>
        /// This function returns a term containing all primitive functions infos.
        /// </summary>
        /// <returns></returns>
        public static TermInfo GetTermInfos()
        {
            // Registers three numeric arguments in the order probability, trials and success
            // probability, which is the order LowLevelEvaluation reads from args.
            return new TermInfo(SMathPrimitiveName, TermType.Function,
                "Returns the Binomial quantile function for \"1:number\" probability values ∈[0;1] with " +
                "\"2:number\" trials and \"3:number\" success probability ∈[0;1] in each trial.",
                FunctionSections.Statistical, true,
                new ArgumentInfo[] {
                    new ArgumentInfo(ArgumentSections.Number),
                    new ArgumentInfo(ArgumentSections.Number),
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
            // Matches only on the exact name with exactly three arguments, so calls with any other
            // arity are not handled here.
            if (root.Text == SMathPrimitiveName && root.ArgsCount == 3)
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
            // Each argument is preprocessed in the workspace context before getQF sees it. The
            // method always reports a result, and invalid values surface as a MathException thrown
            // out of getQF.
            Term[] probability = Computation.Preprocessing(args[0], ref context);
            Term[] trials = Computation.Preprocessing(args[1], ref context);
            Term[] successProbability = Computation.Preprocessing(args[2], ref context);

            result = getQF(probability, trials, successProbability, context);
            return true;
        }

        /// <summary>
        /// Method for the ICDF.Binomial(Variable|Vector, Number|Variable, Number|Variable|Vector) function
        /// Returns the Binomial Quantile Function
        /// </summary>
        /// <param name="probability"></param>
        /// <param name="trials"></param>
        /// <param name="successProbability"></param>
        /// <param name="store"></param>
        /// <returns></returns>
        public static Term[] getQF(Term[] probability, Term[] trials, Term[] successProbability, Store store)
        {
            // Both lists hold postfix sequences: operands come first, then the operator or
            // function Term, whose last constructor argument is its operand count.
            List<Term> terms = new List<Term>();
            List<Term> finalTerms = new List<Term>();
            Term ZERO = new Term("0", TermType.Number, 0);
            Term ONE = new Term("1", TermType.Number, 0);
            Term I = new Term("i", TermType.Number, 0);

            // validations to validate probability arguments which are known variables
            if (SharedFunctions.getArrayOfVariables(successProbability, store).Length == 0)
            {
                // The success probability is checked numerically only when it contains no
                // variables, and it must lie in [0;1].
                double sp = Computation.NumericCalculation(successProbability, ref store).obj.ToDouble();
                if (sp < 0 || sp > 1) { throw new MathException(Errors.InvalidValue2); }
            }
            // A count of 0 means a plain number, which is validated below. A negative count skips
            // that numeric check but uses the same scalar path. A positive count means a vector
            // with that many elements.
            int lengthOfVector = SharedFunctions.GetNumOfElements(probability);
            if (lengthOfVector <= 0)
            {
                // validate probability if it's a known number
                if (lengthOfVector == 0)
                {
                    double p = Computation.NumericCalculation(probability, ref store).obj.ToDouble();
                    if (p < 0 || p > 1) { throw new MathException(Errors.InvalidValue2); }
                }

                // generate CDF function list that'll be used in this method
                int ntl = (int)Computation.NumericCalculation(trials, ref store).obj.ToDouble();
                // trials is evaluated numerically and truncated to int, so it must reduce to a
                // number; the loop emits ntl + 1 cumulative sums, one for each k = 0..ntl.
                for (int i = 0; i <= ntl; i++)
                {
                    Term[] indexTerms = TermsConverter.ToTerms(i.ToString());
                    // trials!/i!(trials-i)!*successProbability^i*(1-successProbability)^(trials-i)
                    terms.AddRange(trials);
                    // Read in postfix, this sequence forms
                    // trials!/(i!·(trials−i)!)·sp^i·(1−sp)^(trials−i), the probability of exactly
                    // i successes.
                    terms.Add(new Term("!", TermType.Operator, 1));
                    terms.Add(I);
                    terms.Add(new Term("!", TermType.Operator, 1));
                    terms.AddRange(trials);
                    terms.Add(I);
                    terms.Add(new Term("-", TermType.Operator, 2));
                    terms.Add(new Term("!", TermType.Operator, 1));
                    terms.Add(new Term("*", TermType.Operator, 2));
                    terms.Add(new Term("/", TermType.Operator, 2));
                    terms.AddRange(successProbability);
                    terms.Add(I);
                    terms.Add(new Term("^", TermType.Operator, 2));
                    terms.Add(new Term("*", TermType.Operator, 2));
                    terms.Add(ONE);
                    terms.AddRange(successProbability);
                    terms.Add(new Term("-", TermType.Operator, 2));
                    terms.AddRange(trials);
                    terms.Add(I);
                    terms.Add(new Term("-", TermType.Operator, 2));
                    terms.Add(new Term("^", TermType.Operator, 2));
                    terms.Add(new Term("*", TermType.Operator, 2));
                    // With I, 0 and trunc(k) as the other three arguments, Sum adds the term for i
                    // from 0 to k, giving the cumulative probability at k; for trials 2 and sp 0.5
                    // the three sums are 0.25, 0.75 and 1.
                    terms.Add(I);
                    terms.Add(ZERO);
                    terms.AddRange(indexTerms);
                    terms.Add(new Term(Functions.Trunc, TermType.Function, 1));
                    terms.Add(new Term(Functions.Sum, TermType.Function, 4));
                }
                // Build a matrix of calculated data to perform a Linear Interpolation
                terms.AddRange(TermsConverter.ToTerms((ntl + 1).ToString()));
                terms.Add(ONE);
                // Mat takes the ntl + 1 sums plus the row count ntl + 1 and column count 1, hence
                // ntl + 3 operands, producing a column of cumulative probabilities.
                terms.Add(new Term(Functions.Mat, TermType.Function, ntl + 3));
                // linterp uses the cumulative column as abscissae and range(0, trials) as the
                // counts, so a probability maps to a fractional count that trunc rounds down; p =
                // 0.5 with the sums above lies between 0.25 and 0.75, interpolates to 0.5 and
                // truncates to 0.
                terms.Add(ZERO);
                terms.AddRange(trials);
                terms.Add(new Term(Functions.Range, TermType.Function, 2));
                terms.AddRange(probability);
                terms.Add(new Term(Functions.Linterp, TermType.Function, 3));
                terms.Add(new Term(Functions.Trunc, TermType.Function, 1));
                terms.Add(new Term(Functions.Eval, TermType.Function, 1));
                // The candidate is evaluated now so that it can be handed to CDF.Binomial.getCDF
                // as a concrete argument.
                Term[] candidate = Computation.Preprocessing(terms.ToArray(), ref store);

                // Generate a function to validate 'probability' argument value
                // and return quatilefunction[probability] or 0 for probability < pmf in x[0]
                finalTerms.AddRange(candidate);
                // Builds candidate + if(getCDF(candidate) ≥ p, 0, 1), because truncation can land
                // one count too low; in the example the binomial CDF at 0 is 0.25, below 0.5, so 1
                // is added and the quantile is 1.
                finalTerms.AddRange(CDF.Binomial.getCDF(candidate, trials, successProbability, store));
                finalTerms.AddRange(probability);
                finalTerms.Add(new Term("≥", TermType.Operator, 2));
                finalTerms.Add(ZERO);
                finalTerms.Add(ONE);
                finalTerms.Add(new Term(Functions.If, TermType.Function, 3));
                finalTerms.Add(new Term("+", TermType.Operator, 2));
                finalTerms.Add(new Term(Functions.Eval, TermType.Function, 1));

                // now for a vector
            } else
            {
                // The vector path builds the same cumulative column once and reuses it for every
                // element.
                int ntl = (int)Computation.NumericCalculation(trials, ref store).obj.ToDouble();
                for (int i = 0; i <= ntl; i++)
                {
                    Term[] indexTerms = TermsConverter.ToTerms(i.ToString());
                    // trials!/i!(trials-i)!*successProbability^i*(1-successProbability)^(trials-i)
                    terms.AddRange(trials);
                    terms.Add(new Term("!", TermType.Operator, 1));
                    terms.Add(I);
                    terms.Add(new Term("!", TermType.Operator, 1));
                    terms.AddRange(trials);
                    terms.Add(I);
                    terms.Add(new Term("-", TermType.Operator, 2));
                    terms.Add(new Term("!", TermType.Operator, 1));
                    terms.Add(new Term("*", TermType.Operator, 2));
                    terms.Add(new Term("/", TermType.Operator, 2));
                    terms.AddRange(successProbability);
                    terms.Add(I);
                    terms.Add(new Term("^", TermType.Operator, 2));
                    terms.Add(new Term("*", TermType.Operator, 2));
                    terms.Add(ONE);
                    terms.AddRange(successProbability);
                    terms.Add(new Term("-", TermType.Operator, 2));
                    terms.AddRange(trials);
                    terms.Add(I);
                    terms.Add(new Term("-", TermType.Operator, 2));
                    terms.Add(new Term("^", TermType.Operator, 2));
                    terms.Add(new Term("*", TermType.Operator, 2));
                    terms.Add(I);
                    terms.Add(ZERO);
                    terms.AddRange(indexTerms);
                    terms.Add(new Term(Functions.Trunc, TermType.Function, 1));
                    terms.Add(new Term(Functions.Sum, TermType.Function, 4));
                }
                // Build a matrix of calculated data to perform a Linear Interpolation
                terms.AddRange(TermsConverter.ToTerms((ntl + 1).ToString()));
                terms.Add(ONE);
                terms.Add(new Term(Functions.Mat, TermType.Function, ntl + 3));
                // The column is evaluated into cdfMat before the loop clears terms; without this
                // step the clearing would discard it.
                Term[] cdfMat = Computation.Preprocessing(terms.ToArray(), ref store);

                // Generate a function to validate 'probability' argument value
                // and return quatilefunction[probability] or x[0] for probability < pmf in x[0]
                finalTerms.AddRange(probability);
                // finalTerms starts with the probability vector, which later becomes the first
                // operand of augment. j runs from 1 to lengthOfVector and is passed to el.
                for (int j = 1; j <= lengthOfVector; j++)
                {
                    Term[] indexTerms = TermsConverter.ToTerms(j.ToString());
                    terms.Clear();
                    terms.AddRange(probability);
                    terms.AddRange(indexTerms);
                    // Each element is tested with 0 ≤ p_j ≤ 1 and compared with the text "1", so
                    // any other outcome, including an expression that does not reduce, throws
                    // InvalidValue2.
                    terms.Add(new Term(Functions.El, TermType.Function, 2));
                    terms.Add(ONE);
                    terms.Add(new Term("≤", TermType.Operator, 2));
                    terms.AddRange(probability);
                    terms.AddRange(indexTerms);
                    terms.Add(new Term(Functions.El, TermType.Function, 2));
                    terms.Add(ZERO);
                    terms.Add(new Term("≥", TermType.Operator, 2));
                    terms.Add(new Term("&", TermType.Operator, 2));
                    terms.Add(new Term(Functions.Eval, TermType.Function, 1));
                    if (Computation.Preprocessing(terms.ToArray(), ref store)[0].ToString() == "1")
                    {
                        terms.Clear();
                        // This repeats the scalar interpolation and truncation, taking
                        // el(probability, j) as the value to invert against the shared cdfMat.
                        terms.AddRange(cdfMat);
                        terms.Add(ZERO);
                        terms.AddRange(trials);
                        terms.Add(new Term(Functions.Range, TermType.Function, 2));
                        terms.AddRange(probability);
                        terms.AddRange(indexTerms);
                        terms.Add(new Term(Functions.El, TermType.Function, 2));
                        terms.Add(new Term(Functions.Linterp, TermType.Function, 3));
                        terms.Add(new Term(Functions.Trunc, TermType.Function, 1));
                        terms.Add(new Term(Functions.Eval, TermType.Function, 1));
                        Term[] candidate = Computation.Preprocessing(terms.ToArray(), ref store);

                        // Appends one corrected quantile per element, in element order, using the
                        // same +1 correction as the scalar path.
                        finalTerms.AddRange(candidate);
                        finalTerms.AddRange(CDF.Binomial.getCDF(candidate, trials, successProbability, store));
                        finalTerms.AddRange(probability);
                        finalTerms.AddRange(indexTerms);
                        finalTerms.Add(new Term(Functions.El, TermType.Function, 2));
                        finalTerms.Add(new Term("≥", TermType.Operator, 2));
                        finalTerms.Add(ZERO);
                        finalTerms.Add(ONE);
                        finalTerms.Add(new Term(Functions.If, TermType.Function, 3));
                        finalTerms.Add(new Term("+", TermType.Operator, 2));
                    } else
                    {
                        throw new MathException(Errors.InvalidValue2);
                    }
                }
                // Mat(…, n, 1) gathers the per-element quantiles into a column, and augment places
                // the probability column beside it, so row j holds p_j and its quantile.
                finalTerms.Add(new Term(lengthOfVector.ToString(), TermType.Number, 0));
                finalTerms.Add(ONE);
                finalTerms.Add(new Term(Functions.Mat, TermType.Function, lengthOfVector + 2));
                finalTerms.Add(new Term(Functions.Augment, TermType.Function, 2));
                finalTerms.Add(new Term(Functions.Eval, TermType.Function, 1));
            }
            // The assembled expression is evaluated once more in store, and that evaluated form is
            // the result.
            return Computation.Preprocessing(finalTerms.ToArray(), ref store);
        }
    }
}
