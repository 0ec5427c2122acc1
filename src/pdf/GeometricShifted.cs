/*
 * Computes the shifted geometric probability p·(1-p)^(x-1) that the first success occurs on trial
 * x, so x starts at 1 instead of 0. LowLevelEvaluation preprocesses both arguments and hands them
 * to getPdf, which rejects numeric values outside their ranges and builds a postfix term list. For
 * a scalar that list is one guarded expression. For a vector, each element is tested with el(x, i)
 * ≥ 1 and contributes either a power term or 0, and the column is placed beside x.
 * Computation.Preprocessing finally evaluates the list with the caller's store.
 */
using System;
using System.Collections.Generic;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;


namespace StatisticalTools.pdf
{
    public class GeometricShifted
    {
        /// <summary>
        /// The name is used by the TermInfo and matched in IsSupport.
        /// </summary>
        public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("pdf.GeometricShifted");

        /// <summary>
        /// The first argument is a trial number or a vector of them; the second is the per-trial
        /// success probability.
        /// </summary>
        public static TermInfo GetTermInfos()
        {
            return new TermInfo(GeometricShifted.SMathPrimitiveName, TermType.Function, @"Returns the Geometric pdf used for modeling the number of trials until the first success, for ""1:variable"" trials ∈[1;n] and single trial success probability ""2:number"" ∈(0;1].",
                FunctionSections.Math, true,
                new ArgumentInfo(ArgumentSections.Text),
                new ArgumentInfo(ArgumentSections.Numeric));
        }

        /// <summary>
        /// Only the two-argument form of the registered name is accepted.
        /// </summary>
        public static bool IsSupport(Term root)
        {
            if ((root.Text == GeometricShifted.SMathPrimitiveName) && (root.ArgsCount == 2))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Always returns true, so invalid arguments are reported only by exceptions thrown in
        /// getPdf.
        /// </summary>
        public static bool LowLevelEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
        {
            Term[] trials = Computation.Preprocessing(args[0], ref context);
            Term[] trialSuccessProbability = Computation.Preprocessing(args[1], ref context);
            result = getPdf(trials, trialSuccessProbability, context);
            return true;
        }

        /// <summary>
        /// The list is built in postfix order: operands come before the operator that consumes
        /// them, and the last Term constructor value is its operand count.
        /// </summary>
        public static Term[] getPdf(Term[] trials, Term[] trialSuccessProbability, Store store)
        {
            List<Term> terms = new List<Term>();
            // execute is a scratch list, reused on every loop pass, that holds the per-element
            // comparison evaluated before its term is chosen.
            List<Term> execute = new List<Term>();
            Term zero = new Term("0", TermType.Number, 0);
            Term one = new Term("1", TermType.Number, 0);
            // check arguments
            if ((SharedFunctions.getArrayOfVariables(trials, store).Length == 0) && (Computation.NumericCalculation(trials, ref store).obj.ToDouble() < 1))
                throw new MathException(Errors.NewInDomain);
            // The check just above rejects a purely numeric trials below 1, such as 0, with
            // NewInDomain. Here a numeric probability must be in (0;1]: 0 or values above 1 raise
            // BadArguments, while symbolic values are not checked.
            if (SharedFunctions.getArrayOfVariables(trialSuccessProbability, store).Length == 0)
            {
                double prob = Computation.NumericCalculation(trialSuccessProbability, ref store).obj.ToDouble();
                if ((prob <= 0) || (prob > 1))
                    throw new MathException(Errors.BadArguments);
            }
            // A count of 0 or less means a single value (per the branch comment). A positive count
            // is the vector length, indexed from 1 in the loop.
            int numel = SharedFunctions.GetNumOfElements(trials);
            // The scalar form is (x ≥ 1) * (p * (1-p)^(x-1)); the comparison yields 0 for any x
            // below 1. For p = 0.5 and x = 3 the value is 0.5·0.25 = 0.125.
            if (numel <= 0) // we have a value
            {
                // append x
                terms.AddRange(trials);
                // append 1
                terms.Add(one);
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
                // append 1
                terms.Add(one);
                // append -
                terms.Add(new Term("-", TermType.Operator, 2));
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
                    // The list is cleared each pass so it holds only el(x, i) ≥ 1 followed by eval
                    // for the current element.
                    execute.Clear();
                    // append x
                    execute.AddRange(trials);
                    // append i
                    execute.AddRange(ii);
                    // append []
                    execute.Add(new Term(Functions.El, TermType.Function, 2));
                    // append 1
                    execute.Add(one);
                    // append >=
                    execute.Add(new Term("≥", TermType.Operator, 2));
                    // append eval
                    execute.Add(new Term(Functions.Eval, TermType.Function, 1));
                    // Only a comparison that prints as "1" adds a power term; any other outcome
                    // adds a literal 0.
                    if (Computation.Preprocessing(execute.ToArray(), ref store)[0].ToString() == "1")
                    {
                        // append trialSuccessProbability
                        terms.Add(one);
                        // This element's term is (1-p)^(el(x, i) - 1). The p pushed before the
                        // loop multiplies the whole column once Mat builds it.
                        terms.AddRange(trialSuccessProbability);
                        terms.Add(new Term("-", TermType.Operator, 2));
                        // append trials
                        terms.AddRange(trials);
                        // After the loop the list reads augment(x, p * mat(…, numel, 1)), then
                        // eval. For x = [1;2;3] and p = 0.5 the rows are (1, 0.5), (2, 0.25) and
                        // (3, 0.125).
                        terms.AddRange(ii);
                        terms.Add(new Term(Functions.El, TermType.Function, 2));
                        // append 1
                        terms.Add(one);
                        // append -
                        terms.Add(new Term("-", TermType.Operator, 2));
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
            // Evaluated with the caller's store. The result is the scalar probability or the
            // two-column matrix.
            return Computation.Preprocessing(terms.ToArray(), ref store); // pre-process disassembles all calls and executes the innermost
        }
    }
}
