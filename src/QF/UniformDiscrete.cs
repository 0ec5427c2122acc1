/*
 * Computes the discrete uniform quantile over an integer range for SMath with the closed form
 * ceil(p·(upper − lower + 1) − 1 + lower), built in postfix and evaluated by SMath. IsSupport
 * accepts exactly three arguments, and LowLevelEvaluation preprocesses the probability and both
 * bounds before calling getQF. getQF swaps numeric bounds given in descending order. It then
 * builds one guarded expression for a single value, or one expression per vector element joined to
 * the input as a two-column matrix. A numeric probability outside [0;1] throws ArgumentNotInRange.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace StatisticalTools.QF
{
    public class UniformDiscrete
    {
        /// <summary>
        /// GetTermInfos and IsSupport both read this name, so they stay in step.
        /// </summary>
        public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("ICDF.UniformDiscrete");

        /// <summary>
        /// Help entry with three arguments: the probability in the All section and both bounds in
        /// the Numbers section.
        /// </summary>
        public static SMath.Manager.TermInfo GetTermInfos()
        {
            return new SMath.Manager.TermInfo(SMathPrimitiveName, SMath.Manager.TermType.Function, "Returns the Uniform Discrete quantile function evaluated for \"1:variable\" probability values ∈[0;1], inside the [\"2:number\",\"3:number\"] interval of values.", SMath.Manager.FunctionSections.Mathematics, true, new SMath.Manager.ArgumentInfo[] { new SMath.Manager.ArgumentInfo(SMath.Manager.ArgumentSections.All), new SMath.Manager.ArgumentInfo(SMath.Manager.ArgumentSections.Numbers), new SMath.Manager.ArgumentInfo(SMath.Manager.ArgumentSections.Numbers) });
        }

        /// <summary>
        /// Only the three-argument form is claimed; any other arity returns false.
        /// </summary>
        public static bool IsSupport(SMath.Manager.Term root)
        {
            if (root.Text != SMathPrimitiveName || root.ArgsCount != 3)
                return false;
            return true;
        }

        /// <summary>
        /// Each argument is preprocessed in the caller's store. The method always returns true, and
        /// range errors come from getQF as exceptions.
        /// </summary>
        public static bool LowLevelEvaluation(SMath.Manager.Term root, SMath.Manager.Term[][] args, ref SMath.Math.Store context, ref SMath.Manager.Term[] result)
        {
            SMath.Manager.Term[] probability = SMath.Math.Computation.Preprocessing(args[0], ref context); // could be "Variable(s)"
            SMath.Manager.Term[] lowerBound = SMath.Math.Computation.Preprocessing(args[1], ref context);
            SMath.Manager.Term[] upperBound = SMath.Math.Computation.Preprocessing(args[2], ref context);

            result = getQF(probability, lowerBound, upperBound, context);
            return true;
        }

        /// <summary>
        /// Get the UniformDiscrete's Quantile Function value of a variable number of values ∈[0;1].
        /// </summary>
        /// <param name="probability">Array of probabilities.</param>
        /// <param name="lowerBound">Array of the minimum term (value).</param>
        /// <param name="upperBound">Array of the maximum term (value).</param>
        /// <param name="store">Store.</param>
        /// <returns>Array of terms qf(value, lowerBound, upperBound, storeContext).</returns>
        public static SMath.Manager.Term[] getQF(SMath.Manager.Term[] probability, SMath.Manager.Term[] lowerBound, SMath.Manager.Term[] upperBound, SMath.Math.Store store)
        {
            List<SMath.Manager.Term> statement = new List<SMath.Manager.Term>();
            List<SMath.Manager.Term> finalStatement = new List<SMath.Manager.Term>();

            SMath.Manager.Term termZero = new SMath.Manager.Term("0", SMath.Manager.TermType.Number, 0);
            SMath.Manager.Term termOne = new SMath.Manager.Term("1", SMath.Manager.TermType.Number, 0);
            // The probability is passed through sys2mat before counting, and the count picks the
            // scalar or vector branch.
            probability = SharedFunctions.sys2mat(probability);
            int count = SharedFunctions.GetNumOfElements(probability);

            // A nonzero count means that bound contains variables, which disables the swap below.
            int lowerBoundVar = SharedFunctions.getArrayOfVariables(lowerBound,store).Length; // "Variable" case 
            int upperBoundVar = SharedFunctions.getArrayOfVariables(upperBound, store).Length; // "Variable" case 

            // Builds eval(lower > upper). It is evaluated only when both bounds are free of
            // variables, because && stops at the first failed count check.
            statement.Clear();
            statement.AddRange(lowerBound);
            statement.AddRange(upperBound);
            statement.Add(new SMath.Manager.Term(">", SMath.Manager.TermType.Primitive, 2));
            statement.Add(new SMath.Manager.Term(SMath.Manager.Functions.Eval, SMath.Manager.TermType.Function, 1));

            // If bounds are unknown variables, swaping could help find a valid solution. That is not the case if at least one bound is a known value.
            if (lowerBoundVar == 0 && upperBoundVar == 0 &&
                SMath.Math.Computation.Preprocessing(statement.ToArray(), ref store)[0].ToString() == SharedFunctions.booleanOne)
            { // swapping the bounds if lowerBound > upperBound to avoid unnecessary error
                // Example: bounds 6 and 1 become lower 1 and upper 6, so the formula sees upper −
                // lower + 1 = 6 rather than −4.
                SMath.Manager.Term[] swapTerms = lowerBound;
                lowerBound = upperBound;
                upperBound = swapTerms;
            }

            if (count <= 0)
            {
                // The numeric check allows the closed interval [0;1], so 0 and 1 both pass. A
                // value containing variables skips it.
                if(SharedFunctions.getArrayOfVariables(probability, store).Length == 0)
                {
                    double p = SMath.Math.Computation.NumericCalculation(probability, ref store).obj.ToDouble();
                    if (p < 0 || p > 1)
                    {
                        throw new SMath.Manager.MathException(SMath.Manager.Errors.ArgumentNotInRange);
                    }
                }

                ///
                /// no variables at all => the value is numeric
                /// else is a symoblic operation => no value/count available for symbols
                /// 
                finalStatement.AddRange(probability); // value
                // Postfix for 0 ≤ value ≤ 1, which is the condition of the final If; the quantile
                // is returned when it holds and 0 otherwise.
                finalStatement.Add(termOne); // 1
                finalStatement.Add(new SMath.Manager.Term("≤", SMath.Manager.TermType.Primitive, 2));
                finalStatement.AddRange(probability);// value
                finalStatement.Add(termZero); // 0
                finalStatement.Add(new SMath.Manager.Term("≥", SMath.Manager.TermType.Primitive, 2));
                finalStatement.Add(new SMath.Manager.Term("&", SMath.Manager.TermType.Primitive, 2));

                // Postfix for ceil(value·(upper − lower + 1) − 1 + lower). Example: lower 1, upper
                // 6, value 0.4: 0.4·6 = 2.4, minus 1 plus 1 stays 2.4, and the ceiling gives 3. A
                // value of 1 gives 6.
                finalStatement.AddRange(probability);
                finalStatement.AddRange(upperBound);
                finalStatement.AddRange(lowerBound);
                finalStatement.Add(new SMath.Manager.Term("-", SMath.Manager.TermType.Primitive, 2));
                finalStatement.Add(termOne);
                finalStatement.Add(new SMath.Manager.Term("+", SMath.Manager.TermType.Primitive, 2));
                finalStatement.Add(new SMath.Manager.Term("*", SMath.Manager.TermType.Primitive, 2));
                finalStatement.Add(termOne);
                finalStatement.Add(new SMath.Manager.Term("-", SMath.Manager.TermType.Primitive, 2));
                finalStatement.AddRange(lowerBound);
                finalStatement.Add(new SMath.Manager.Term("+", SMath.Manager.TermType.Primitive, 2));

                finalStatement.Add(new SMath.Manager.Term(Tools.Ceil.SMathPrimitiveName, SMath.Manager.TermType.Function, 1));
                // Else branch of the If: a symbolic value that later evaluates outside [0;1]
                // yields 0.
                finalStatement.Add(termZero);
                finalStatement.Add(new SMath.Manager.Term(SMath.Manager.Functions.If, SMath.Manager.TermType.Function, 3));

            }
            else
            {
                // The input goes first so augment returns it as the left column beside the
                // quantiles.
                finalStatement.AddRange(probability);// value
                for (int i = 1; i <= count; i++)
                {
                    SMath.Manager.Term[] indexTerm = SMath.Manager.TermsConverter.ToTerms(i.ToString()); // ith index position for multiple values
                    statement.Clear();

                    // Each element must satisfy 0 ≤ el ≤ 1, tested with eval and compared as text
                    // with booleanOne. Any failure throws for the whole vector.
                    statement.AddRange(probability);
                    statement.AddRange(indexTerm);
                    statement.Add(new SMath.Manager.Term(SMath.Manager.Functions.El, SMath.Manager.TermType.Function, 2));
                    statement.Add(termOne); // 1
                    statement.Add(new SMath.Manager.Term("≤", SMath.Manager.TermType.Primitive, 2));

                    statement.AddRange(probability);
                    statement.AddRange(indexTerm);
                    statement.Add(new SMath.Manager.Term(SMath.Manager.Functions.El, SMath.Manager.TermType.Function, 2));
                    statement.Add(termZero); // 0
                    statement.Add(new SMath.Manager.Term("≥", SMath.Manager.TermType.Primitive, 2));
                    statement.Add(new SMath.Manager.Term("&", SMath.Manager.TermType.Primitive, 2));
                    statement.Add(new SMath.Manager.Term(SMath.Manager.Functions.Eval, SMath.Manager.TermType.Function, 1));

                    if (SMath.Math.Computation.Preprocessing(statement.ToArray(), ref store)[0].ToString() == SharedFunctions.booleanOne)
                    {
                        // Same closed form as the scalar case, without the range If since the
                        // element already passed; one term group is appended per element.
                        finalStatement.AddRange(probability);// value
                        finalStatement.AddRange(indexTerm);
                        finalStatement.Add(new SMath.Manager.Term(SMath.Manager.Functions.El, SMath.Manager.TermType.Function, 2));
                        finalStatement.AddRange(upperBound);
                        finalStatement.AddRange(lowerBound);
                        finalStatement.Add(new SMath.Manager.Term("-", SMath.Manager.TermType.Primitive, 2));
                        finalStatement.Add(termOne);
                        finalStatement.Add(new SMath.Manager.Term("+", SMath.Manager.TermType.Primitive, 2));
                        finalStatement.Add(new SMath.Manager.Term("*", SMath.Manager.TermType.Primitive, 2));
                        finalStatement.Add(termOne);
                        finalStatement.Add(new SMath.Manager.Term("-", SMath.Manager.TermType.Primitive, 2));
                        finalStatement.AddRange(lowerBound);
                        finalStatement.Add(new SMath.Manager.Term("+", SMath.Manager.TermType.Primitive, 2));
                        finalStatement.Add(new SMath.Manager.Term(Tools.Ceil.SMathPrimitiveName, SMath.Manager.TermType.Function, 1));
                    }
                    else
                    {
                        throw new SMath.Manager.MathException(SMath.Manager.Errors.ArgumentNotInRange);
                    }
                }
                // mat gets count values plus row count and column count 1, so count + 2 arguments.
                // Example: lower 1, upper 6, input [0.4; 1] gives rows (0.4, 3) and (1, 6).
                finalStatement.Add(new SMath.Manager.Term(count.ToString(), SMath.Manager.TermType.Number, 0));
                finalStatement.Add(termOne);
                finalStatement.Add(new SMath.Manager.Term(SMath.Manager.Functions.Mat, SMath.Manager.TermType.Function, count + 2));
                finalStatement.Add(new SMath.Manager.Term(SMath.Manager.Functions.Augment, SMath.Manager.TermType.Function, 2));
                finalStatement.Add(new SMath.Manager.Term(SMath.Manager.Functions.Eval, SMath.Manager.TermType.Function, 1));

            }
            // Evaluates the built list in the given store and returns its terms as the result.
            return SMath.Math.Computation.Preprocessing(finalStatement.ToArray(), ref store);
        }
    }
}
