/*
 * Computes the binomial probability mass as an SMath expression. The two-argument and
 * three-argument signatures share one name, IsSupport accepts either arity, and LowLevelEvaluation
 * preprocesses the arguments and passes them to getPdf. getPdf checks any argument that has no
 * variables, then builds a postfix term list. That list is either the single value
 * n!/(k!(n-k)!)·p^k·(1-p)^(n-k), or, when k is omitted, a two-column table for each k from 0 to n.
 * Computation.Preprocessing then evaluates the list against the store LowLevelEvaluation received.
 */
using System;
using System.Collections.Generic;
using SMath.Manager;
using SMath.Math;


namespace StatisticalTools.pdf
{
    public class Binomial
    {
        /// <summary>
        /// The name is matched in IsSupport and used by both TermInfo signatures, so the two
        /// arities are exposed as one function.
        /// </summary>
        public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("pdf.Binomial");

        /// <summary>
        /// Two-argument signature (trials, probability). It leads to the table form, because getPdf
        /// then receives a null successes.
        /// </summary>
        public static TermInfo GetTermInfos_2()
        {
            return new TermInfo(Binomial.SMathPrimitiveName, TermType.Function, "Returns the Binomial pdf of k successes with \"1:number\" trials and \"2:number\" success probability ∈[0;1] in each trial.",
                FunctionSections.Math, true,
                new ArgumentInfo(ArgumentSections.Numeric),
                new ArgumentInfo(ArgumentSections.Numeric));
        }

        /// <summary>
        /// Three-argument signature (successes, trials, probability). It leads to the single-value
        /// form.
        /// </summary>
        public static TermInfo GetTermInfos_3()
        {
            return new TermInfo(Binomial.SMathPrimitiveName, TermType.Function, "Returns the Binomial pdf value of \"1:number\" successes with \"2:number\" trials and \"3:number\" success probability ∈[0;1] in each trial.",
                FunctionSections.Math, true,
                new ArgumentInfo(ArgumentSections.Numeric),
                new ArgumentInfo(ArgumentSections.Numeric),
                new ArgumentInfo(ArgumentSections.Numeric));
        }

        /// <summary>
        /// Only the registered name with exactly two or three arguments is handled; a one-argument
        /// or four-argument call returns false.
        /// </summary>
        public static bool IsSupport(Term root)
        {
            if ((root.Text == Binomial.SMathPrimitiveName) &&
                ((root.ArgsCount == 2) || (root.ArgsCount == 3)))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Always returns true, so invalid numeric arguments are reported only by the MathException
        /// that getPdf throws.
        /// </summary>
        public static bool LowLevelEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
        {
            // The arguments are picked by counting from the end. With three arguments, successes,
            // trials and probability are args[0], args[1] and args[2]. With two, ArgsCount - 2 = 0
            // and ArgsCount - 1 = 1 pick trials and probability, and successes stays null.
            Term[] successes = (root.ArgsCount == 3) ? Computation.Preprocessing(args[0], ref context) : null;
            Term[] trials = Computation.Preprocessing(args[(root.ArgsCount - 2)], ref context);
            Term[] successProbability = Computation.Preprocessing(args[(root.ArgsCount - 1)], ref context);
            result = getPdf(successes, trials, successProbability, context);
            return true;
        }

        /// <summary>
        /// The list is written in postfix order: operands come before the operator that uses them,
        /// and the last Term constructor value is the operand count ("!" 1, "-" 2, Mat its element
        /// count plus two). For k = 1, n = 3, p = 0.5 the single form gives 3!/(1!·2!)·0.5·0.25 =
        /// 0.375.
        /// </summary>
        public static Term[] getPdf(Term[] successes, Term[] trials, Term[] successProbability, Store store)
        {
            List<Term> terms = new List<Term>();
            Term zero = new Term("0", TermType.Number, 0);
            Term one = new Term("1", TermType.Number, 0);
            // check arguments
            if ((successes != null) && (SharedFunctions.getArrayOfVariables(successes, store).Length == 0) && (Computation.NumericCalculation(successes, ref store).obj.ToDouble() < 0))
                throw new MathException(Errors.NewInDomain);
            // An argument that still contains variables skips its check. Only a purely numeric
            // successes (checked just above) or trials below 0 raises NewInDomain.
            if ((SharedFunctions.getArrayOfVariables(trials, store).Length == 0) && (Computation.NumericCalculation(trials, ref store).obj.ToDouble() < 0))
                throw new MathException(Errors.NewInDomain);
            // A numeric probability outside [0;1], such as 1.2 or -0.1, raises BadArguments rather
            // than NewInDomain. The endpoints 0 and 1 are accepted.
            if (SharedFunctions.getArrayOfVariables(successProbability, store).Length == 0)
            {
                double prob = Computation.NumericCalculation(successProbability, ref store).obj.ToDouble();
                if ((prob < 0) || (prob > 1))
                    throw new MathException(Errors.BadArguments);
            }

            // The table form builds augment(range(0, n), n! * mat(c0, …, cn, n+1, 1)) followed by
            // eval, where ci = p^i·(1-p)^(n-i)/(i!·(n-i)!). For n = 2 and p = 0.5 the column is
            // 2·[0.125, 0.25, 0.125] = [0.25, 0.5, 0.25], so the rows are (0, 0.25), (1, 0.5) and
            // (2, 0.25).
            if (successes == null)
            {
                // n is evaluated numerically here with no variable check and truncated by the int
                // cast, so 3.7 becomes 3. This value sets only the loop count and the Mat size;
                // each element still uses the trials terms themselves.
                int trialsValue = (int) Computation.NumericCalculation(trials, ref store).obj.ToDouble();
                // make the case of cumulative pdf
                terms.Add(zero);
                // append trials
                terms.AddRange(trials);
                // append range
                terms.Add(new Term(Functions.Range, TermType.Function, 2));
                // append trials!
                terms.AddRange(trials);
                // n! is pushed once, before the elements. It multiplies the whole column after Mat
                // is built, instead of being repeated inside every element.
                terms.Add(new Term("!", TermType.Operator, 1));
                // append i
                for (int i = 0; i <= trialsValue; i++)
                {
                    // The loop counter takes the place of successes as a literal term, so k = i in
                    // each element. The loop runs n + 1 times, which matches the n + 1 rows and
                    // the n + 3 arguments given to Mat (the elements plus row and column counts).
                    successes = TermsConverter.ToTerms(i.ToString());
                    // append success propability
                    terms.AddRange(successProbability);
                    // append successes
                    terms.AddRange(successes);
                    // append ^
                    terms.Add(new Term("^", TermType.Operator, 2));
                    // append 1
                    terms.Add(one);
                    // append probability
                    terms.AddRange(successProbability);
                    // append -
                    terms.Add(new Term("-", TermType.Operator, 2));
                    // append trials
                    terms.AddRange(trials);
                    // append successes
                    terms.AddRange(successes);
                    // append -
                    terms.Add(new Term("-", TermType.Operator, 2));
                    // append ^
                    terms.Add(new Term("^", TermType.Operator, 2));
                    // append *
                    terms.Add(new Term("*", TermType.Operator, 2));
                    // append successes
                    terms.AddRange(successes);
                    // append !
                    terms.Add(new Term("!", TermType.Operator, 1));
                    // append trials
                    terms.AddRange(trials);
                    // append successes
                    terms.AddRange(successes);
                    // append -
                    terms.Add(new Term("-", TermType.Operator, 2));
                    // append !
                    terms.Add(new Term("!", TermType.Operator, 1));
                    // append *
                    terms.Add(new Term("*", TermType.Operator, 2));
                    // append /
                    terms.Add(new Term("/", TermType.Operator, 2));
                }
                // append trialsValue + 1
                terms.AddRange(TermsConverter.ToTerms((trialsValue+1).ToString()));
                // append 1
                terms.Add(one);
                // append Mat
                terms.Add(new Term(Functions.Mat, TermType.Function, trialsValue + 3));
                // append *
                terms.Add(new Term("*", TermType.Operator, 2));
                // append augment
                terms.Add(new Term(Functions.Augment, TermType.Function, 2));
                // append eval
                terms.Add(new Term(Functions.Eval, TermType.Function, 1));
            }
            else // we have successes
            {
                // append trials
                terms.AddRange(trials);
                // append !
                terms.Add(new Term("!", TermType.Operator, 1));
                // append successes
                terms.AddRange(successes);
                // append !
                terms.Add(new Term("!", TermType.Operator, 1));
                // append trials
                terms.AddRange(trials);
                // append successes
                terms.AddRange(successes);
                // append -
                terms.Add(new Term("-", TermType.Operator, 2));
                // append !
                terms.Add(new Term("!", TermType.Operator, 1));
                // append *
                terms.Add(new Term("*", TermType.Operator, 2));
                // append /
                terms.Add(new Term("/", TermType.Operator, 2));
                // append successProbability
                terms.AddRange(successProbability);
                // append successes
                terms.AddRange(successes);
                // append ^
                terms.Add(new Term("^", TermType.Operator, 2));
                // append *
                terms.Add(new Term("*", TermType.Operator, 2));
                // append 1
                terms.Add(one);
                // append probability
                terms.AddRange(successProbability);
                // append -
                terms.Add(new Term("-", TermType.Operator, 2));
                // append trials
                terms.AddRange(trials);
                // append successes
                terms.AddRange(successes);
                // append -
                terms.Add(new Term("-", TermType.Operator, 2));
                // append ^
                terms.Add(new Term("^", TermType.Operator, 2));
                // append *
                terms.Add(new Term("*", TermType.Operator, 2));
            }
            // Evaluated with the same store LowLevelEvaluation passed in. The result is either one
            // number or the two-column matrix.
            return Computation.Preprocessing(terms.ToArray(), ref store); // pre-process disassembles all calls and executes the innermost
        }
    }
}
