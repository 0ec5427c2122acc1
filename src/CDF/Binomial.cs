/*
 * Evaluates the Binomial CDF as an SMath function with two or three arguments by building a
 * postfix term list that SMath itself then computes. IsSupport claims the call, LowLevelEvaluation
 * preprocesses each argument and maps them by position, and getCDF validates every argument that
 * is already numeric. It then emits either one summed expression for a given success count, or a
 * two-column table covering every count from 0 to the number of trials. The Store passed in serves
 * both the numeric checks and the final Preprocessing of the assembled terms.
 */
using System;
using System.Collections.Generic;
using SMath.Math;
using SMath.Manager;

namespace StatisticalTools.CDF
{
    public class Binomial
    {
        /// <summary>
        /// SMath Primitive Name
        /// </summary>
        public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("CDF.Binomial");

        /// <summary>
        /// Info for help function display
        /// </summary>
        /// <returns>Term Info</returns>
        public static TermInfo GetTermInfos_2()
        {
            // Help entry for the two-argument form, where the arguments are trials and success
            // probability and the result is a table over all success counts.
            return new TermInfo(SMathPrimitiveName, TermType.BasedOnXXX, "Returns the " + "Binomial CDF of k successes with \"1:number\" trials and \"2:number\" success probability ∈[0;1] in each trial.", FunctionSections.Statistics, true,
                new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.RealNumber), new ArgumentInfo(ArgumentSections.RealNumber) });
        }
        /// <summary>
        /// Info for help function display
        /// </summary>
        /// <returns>Term Info</returns>
        public static TermInfo GetTermInfos_3()
        {
            return new TermInfo(SMathPrimitiveName, TermType.BasedOnXXX, "Returns the " + "Binomial CDF value of \"1:number\" successes with \"2:number\" trials and \"3:number\" success probability ∈[0;1] in each trial.", FunctionSections.Statistics, true,
                new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.RealNumber), new ArgumentInfo(ArgumentSections.RealNumber), new ArgumentInfo(ArgumentSections.RealNumber) });
        }

        /// <summary>
        /// Determine if a term must be evaluated by plug-in
        /// </summary>
        /// <param name="root">Term to evaluated</param>
        /// <returns>If term can be evaluated by plug-in</returns>
        public static bool IsSupport(Term root)
        {
            // Only the two- and three-argument forms are claimed; any other arity under the same
            // name is left to other handlers.
            if ((root.Text == SMathPrimitiveName) && ((root.ArgsCount == 2) || (root.ArgsCount == 3)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Always reports success; invalid numeric arguments surface as a MathException thrown from
        /// getCDF.
        /// </summary>
        public static bool LowLevelEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
        {
            // With three arguments args[0] is the success count. With two there is none and
            // successes stays null, which getCDF reads as a request for the full table.
            Term[] successes = (root.ArgsCount == 3) ? Computation.Preprocessing(args[0], ref context) : null;
            // ArgsCount-2 and ArgsCount-1 select args[1] and args[2] for three arguments, or
            // args[0] and args[1] for two.
            Term[] trials = Computation.Preprocessing(args[root.ArgsCount-2], ref context);
            Term[] successProbability = Computation.Preprocessing(args[root.ArgsCount - 1], ref context);
            result = getCDF(successes, trials, successProbability, context);
            return true;
        }

        /// <summary>
        /// Terms are appended in postfix order: operands first, then the operator or function term,
        /// whose last constructor argument is its operand count, so "k 0 ≥" reads k ≥ 0.
        /// </summary>
        public static Term[] getCDF(Term[] successes, Term[] trials, Term[] successProbability, Store store)
        {
            List<Term> list = new List<Term>();
            Term zero = new Term("0", TermType.Constant, 0), one = new Term("1", TermType.Constant, 0);
            // Summation index of the emitted Sum; it is a symbol inside the expression, not a C#
            // loop variable.
            Term iterator = new Term("i", TermType.Constant, 0);

            //Validations
            if (successes != null)
            {
                // Each check runs only when the argument has no unresolved variables, so symbolic
                // input passes through unchecked; a negative success count or trial count raises
                // ArgumentOutOfRange.
                if ((SharedFunctions.getArrayOfVariables(successes, store).Length == 0) && (Computation.NumericCalculation(successes, ref store).obj.ToDouble() < 0))
                { throw new MathException(Errors.ArgumentOutOfRange); }
            }
            if ((SharedFunctions.getArrayOfVariables(trials, store).Length == 0) && (Computation.NumericCalculation(trials, ref store).obj.ToDouble() < 0))
            { throw new MathException(Errors.ArgumentOutOfRange); }

            if (SharedFunctions.getArrayOfVariables(successProbability, store).Length == 0) 
            {
                double value = Computation.NumericCalculation(successProbability, ref store).obj.ToDouble();
                // A probability outside [0, 1] raises Errors.Cross instead; both ends, 0 and 1,
                // are accepted.
                if ( (value < 0) || (value > 1) )
                {
                    throw new MathException(Errors.Cross);
                }
            }

            if (successes != null)
            {
                //Binomial for a specific value of successes
                //((N!/(k!(N-k)!))p^k)(1-p)^(N-k)                                
                list.AddRange(successes);
                // (k ≥ 0) evaluates to 1 or 0 and multiplies the sum at the end, so a k that turns
                // out negative yields 0.
                list.Add(zero);
                list.Add(new Term("≥", TermType.MathOperator, 2));

                // N!/(i!·(N−i)!), the binomial coefficient for index i.
                list.AddRange(trials);
                list.Add(new Term("!", TermType.MathOperator, 1));
                list.Add(iterator);
                list.Add(new Term("!", TermType.MathOperator, 1));
                list.AddRange(trials);
                list.Add(iterator);
                list.Add(new Term("-", TermType.MathOperator, 2));
                list.Add(new Term("!", TermType.MathOperator, 1));
                list.Add(new Term("*", TermType.MathOperator, 2));
                list.Add(new Term("/", TermType.MathOperator, 2));

                list.AddRange(successProbability);
                list.Add(iterator);
                list.Add(new Term("^", TermType.MathOperator, 2));
                list.Add(new Term("*", TermType.MathOperator, 2));

                list.Add(one);
                list.AddRange(successProbability);
                list.Add(new Term("-", TermType.MathOperator, 2));
                list.AddRange(trials);
                list.Add(iterator);
                list.Add(new Term("-", TermType.MathOperator, 2));
                list.Add(new Term("^", TermType.MathOperator, 2));

                // Multiplies coefficient·p^i by (1−p)^(N−i). The following terms supply the Sum
                // bounds i, 0 and trunc(k), so a fractional k such as 2.7 sums i = 0..2.
                list.Add(new Term("*", TermType.MathOperator, 2));
                list.Add(iterator);
                list.Add(zero);
                list.AddRange(successes);
                list.Add(new Term(Functions.Trunc, TermType.BasedOnXXX, 1));
                // Sum with four operands: summand, index, lower bound, upper bound. Example: k =
                // 1, N = 2, p = 0.5 gives 0.25 + 0.5 = 0.75, times (1 ≥ 0) = 1.
                list.Add(new Term(Functions.Sum, TermType.BasedOnXXX, 4));
                list.Add(new Term("*", TermType.MathOperator, 2));
            }
            else 
            {
                /*Without a given number of successes, the CDF is evaluated for every
                 number of successes from 0 up to the number of trials.*/
                int numTrials = (int)Computation.NumericCalculation(trials, ref store).obj.ToDouble();
                // numTrials comes from an int cast of the numeric trial count, which truncates
                // toward zero; range(0, N) becomes the first output column of success counts.
                list.Add(zero);
                list.AddRange(trials);
                list.Add(new Term(Functions.Range, TermType.BasedOnXXX, 2));
                // One CDF entry per count i = 0..numTrials. Each entry is the same summed
                // expression with the literal i as its upper bound, so the term list grows
                // linearly with N.
                for (int i = 0; i <= numTrials; i++)
                {
                    successes = TermsConverter.ToTerms( i.ToString());
                    list.AddRange(successes);
                    list.Add(zero);
                    list.Add(new Term("≥", TermType.MathOperator, 2));

                    //((N!/(i!(N-i)!))p^i)(1-p)^(N-i)  
                    list.AddRange(trials);
                    list.Add(new Term("!", TermType.MathOperator, 1));
                    list.Add(iterator);
                    list.Add(new Term("!", TermType.MathOperator, 1));
                    list.AddRange(trials);
                    list.Add(iterator);
                    list.Add(new Term("-", TermType.MathOperator, 2));
                    list.Add(new Term("!", TermType.MathOperator, 1));
                    list.Add(new Term("*", TermType.MathOperator, 2));
                    list.Add(new Term("/", TermType.MathOperator, 2));

                    list.AddRange(successProbability);
                    list.Add(iterator);
                    list.Add(new Term("^", TermType.MathOperator, 2));
                    list.Add(new Term("*", TermType.MathOperator, 2));

                    list.Add(one);
                    list.AddRange(successProbability);
                    list.Add(new Term("-", TermType.MathOperator, 2));
                    list.AddRange(trials);
                    list.Add(iterator);
                    list.Add(new Term("-", TermType.MathOperator, 2));
                    list.Add(new Term("^", TermType.MathOperator, 2));

                    list.Add(new Term("*", TermType.MathOperator, 2));
                    list.Add(iterator);
                    list.Add(zero);
                    list.AddRange(successes);
                    list.Add(new Term(Functions.Trunc, TermType.BasedOnXXX, 1));
                    list.Add(new Term(Functions.Sum, TermType.BasedOnXXX, 4));
                    list.Add(new Term("*", TermType.MathOperator, 2));
                }
                //Array size and building
                list.AddRange(TermsConverter.ToTerms((numTrials+1).ToString()));
                list.Add(one);
                // Mat takes the numTrials+1 entries plus the row and column counts, hence
                // numTrials+3 operands, forming a column that augment places to the right of the
                // range column. Example: N = 2, p = 0.5 gives rows [0, 0.25], [1, 0.75], [2, 1].
                list.Add(new Term(Functions.Mat, TermType.BasedOnXXX, numTrials + 3));
                list.Add(new Term(Functions.Augment, TermType.BasedOnXXX, 2));
                list.Add(new Term(Functions.Eval, TermType.BasedOnXXX, 1));
            }
            //Evaluation and output
            return Computation.Preprocessing(list.ToArray(), ref store);
        }
    }
}
