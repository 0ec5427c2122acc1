/*
 * Computes the geometric probability p·(1-p)^x of x failures before the first success.
 * LowLevelEvaluation preprocesses both arguments and passes them to getPdf, which checks the
 * numeric arguments and builds a postfix term list. For a scalar x the list is one guarded value.
 * For a vector it is a two-column table of each x beside its probability; a comparison evaluated
 * per element decides whether that element gets a power term or 0. Computation.Preprocessing then
 * evaluates the list against the caller's store.
 */
using System;
using System.Collections.Generic;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;


namespace StatisticalTools.pdf
{
    public class Geometric
    {
        /// <summary>
        /// The name is used by the TermInfo and matched in IsSupport.
        /// </summary>
        public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("pdf.Geometric");

        /// <summary>
        /// The first argument may be a single failure count or a vector of them; the second is the
        /// per-trial success probability.
        /// </summary>
        public static TermInfo GetTermInfos()
        {
            return new TermInfo(Geometric.SMathPrimitiveName, TermType.Function, @"Returns the Geometric pdf of failures until the first success, for ""1:variable"" trials ∈[0;n] and single trial success probability ""2:number"" ∈(0;1].",
                FunctionSections.Math, true,
                new ArgumentInfo(ArgumentSections.Text),
                new ArgumentInfo(ArgumentSections.Numeric));
        }

        /// <summary>
        /// Only the two-argument form of the registered name is accepted.
        /// </summary>
        public static bool IsSupport(Term root)
        {
            if ((root.Text == Geometric.SMathPrimitiveName) && (root.ArgsCount == 2))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Always returns true, so invalid arguments are reported only by exceptions from getPdf.
        /// </summary>
        public static bool LowLevelEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
        {
            Term[] trials = Computation.Preprocessing(args[0], ref context);
            Term[] trialSuccessProbability = Computation.Preprocessing(args[1], ref context);
            result = getPdf(trials, trialSuccessProbability, context);
            return true;
        }

        /// <summary>
        /// The list is built in postfix order, and each Term's last constructor value gives how
        /// many operands it consumes.
        /// </summary>
        public static Term[] getPdf(Term[] trials, Term[] trialSuccessProbability, Store store)
        {
            List<Term> terms = new List<Term>();
            // execute is a scratch list that holds the per-element comparison and is reused on
            // every pass of the loop.
            List<Term> execute = new List<Term>();
            Term zero = new Term("0", TermType.Number, 0);
            Term one = new Term("1", TermType.Number, 0);
            // check arguments
            if ((SharedFunctions.getArrayOfVariables(trials, store).Length == 0) && (Computation.NumericCalculation(trials, ref store).obj.ToDouble() < 0))
                throw new MathException(Errors.NewInDomain);
            // The trials check just above raises NewInDomain only for a purely numeric value below
            // 0. Here a numeric probability must lie in (0;1]: 0 or 1.5 raises BadArguments, while
            // 1 is allowed.
            if (SharedFunctions.getArrayOfVariables(trialSuccessProbability, store).Length == 0)
            {
                double prob = Computation.NumericCalculation(trialSuccessProbability, ref store).obj.ToDouble();
                if ((prob <= 0) || (prob > 1))
                    throw new MathException(Errors.BadArguments);
            }
            // A count of 0 or less is taken as a single value (the branch comment); a positive
            // count is the vector length used for 1-based indexing.
            int numel = SharedFunctions.GetNumOfElements(trials);
            // The scalar form is (x ≥ 0) * (p * (1-p)^x). The comparison gives 1 or 0, which
            // zeroes the result for negative x. For p = 0.5 and x = 2 the value is 0.5·0.25 =
            // 0.125.
            if (numel <= 0) // we have a value
            {
                // append x
                terms.AddRange(trials);
                // append 0
                terms.Add(zero);
                // append ≥
                terms.Add(new Term("≥", TermType.Operator, 2));
                // append trialSuccessProbability
                terms.AddRange(trialSuccessProbability);
                // append 1
                terms.Add(one);
                // append trialSuccessProbability
                terms.AddRange(trialSuccessProbability);
                // append -
                terms.Add(new Term("-", TermType.Operator, 2));
                // append x
                terms.AddRange(trials);
                // append ^
                terms.Add(new Term("^", TermType.Operator, 2));
                // append *
                terms.Add(new Term("*", TermType.Operator, 2));
                // append *
                terms.Add(new Term("*", TermType.Operator, 2));
            }
            else
            {
                // append x
                terms.AddRange(trials);
                // append trialSuccessProbability
                terms.AddRange(trialSuccessProbability);
                // append i
                for (int i = 1; i <= numel; i++)
                {
                    // get element
                    Term[] ii = TermsConverter.ToTerms(i.ToString());
                    // The list is cleared each pass, so it holds only el(x, i) ≥ 0 followed by
                    // eval for the current index.
                    execute.Clear();
                    // append x
                    execute.AddRange(trials);
                    // append i
                    execute.AddRange(ii);
                    // append [] for vectors
                    execute.Add(new Term(Functions.El, TermType.Function, 2));
                    // append 0
                    execute.Add(zero);
                    // append >=
                    execute.Add(new Term("≥", TermType.Operator, 2));
                    // append eval
                    execute.Add(new Term(Functions.Eval, TermType.Function, 1));
                    // Only a comparison whose result prints as "1" adds a power term. Any other
                    // result adds a literal 0 to the column.
                    if (Computation.Preprocessing(execute.ToArray(), ref store)[0].ToString() == "1")
                    {
                        // append trialSuccessProbability
                        terms.Add(one);
                        // This element's term is (1-p)^el(x, i). The p pushed before the loop
                        // multiplies the finished column, giving augment(x, p * mat(…, numel, 1)).
                        // For x = [0;1;2] and p = 0.5 the rows are (0, 0.5), (1, 0.25) and (2,
                        // 0.125).
                        terms.AddRange(trialSuccessProbability);
                        terms.Add(new Term("-", TermType.Operator, 2));
                        // append trials
                        terms.AddRange(trials);
                        terms.AddRange(ii);
                        terms.Add(new Term(Functions.El, TermType.Function, 2));
                        // append ^
                        terms.Add(new Term("^", TermType.Operator, 2));
                    }
                    else terms.Add(zero);
                }
                // append numel
                terms.Add(new Term(numel.ToString(), TermType.Number, 0));
                // append 1
                terms.Add(one);
                // append mat
                terms.Add(new Term(Functions.Mat, TermType.Function, numel + 2));
                // append *
                terms.Add(new Term("*", TermType.Operator, 2));
                // append augment
                terms.Add(new Term(Functions.Augment, TermType.Function, 2));
                // append eval
                terms.Add(new Term(Functions.Eval, TermType.Function, 1));
            }
            // Evaluated with the caller's store. The result is the scalar value or the two-column
            // matrix.
            return Computation.Preprocessing(terms.ToArray(), ref store); // pre-process disassembles all calls and executes the innermost
        }
    }
}
