/*
 * Computes the quantile of the shifted geometric distribution for SMath by building a postfix term
 * list that SMath evaluates, so the quantile value itself is produced by SMath rather than by C#
 * arithmetic. IsSupport matches the registered name with exactly two arguments. LowLevelEvaluation
 * then preprocesses both arguments in the caller's store and passes them to getQF. getQF first
 * rejects a numeric trial probability outside (0;1]. It then builds either one guarded expression
 * for a single value, or one expression per vector element that it joins to the input. Invalid
 * input surfaces as a MathException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace StatisticalTools.QF
{
    public class GeometricShifted
    {
        /// <summary>
        /// IsSupport compares incoming term text against this name and GetTermInfos advertises it,
        /// so both follow any change to it.
        /// </summary>
        public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("ICDF.GeometricShifted");

        /// <summary>
        /// Describes the function to SMath: its name, help text and Mathematics section, plus two
        /// argument descriptors. The first uses the All section and the second the Numbers section,
        /// matching the help text's variable and number placeholders.
        /// </summary>
        public static SMath.Manager.TermInfo GetTermInfos()
        {
            return new SMath.Manager.TermInfo(SMathPrimitiveName, SMath.Manager.TermType.Function, "Returns the Geometric Shifted quantile function used for modeling the number of trials until the first success, for \"1:variable\" probability values ∈(0;1] to observe n failures until the first success with single trial probability \"2:number\" ∈(0;1].",  SMath.Manager.FunctionSections.Mathematics, true, new SMath.Manager.ArgumentInfo[] { new SMath.Manager.ArgumentInfo(SMath.Manager.ArgumentSections.All), new SMath.Manager.ArgumentInfo(SMath.Manager.ArgumentSections.Numbers) });
        }

        /// <summary>
        /// Any other name or arity returns false, so one- or three-argument calls are not evaluated
        /// here.
        /// </summary>
        public static bool IsSupport(SMath.Manager.Term root)
        {
            if (root.Text != SMathPrimitiveName || root.ArgsCount != 2)
                return false;
            return true;
        }

        /// <summary>
        /// getQF works on the preprocessed form of each argument. The method itself always returns
        /// true, and range errors reach SMath as exceptions thrown inside getQF.
        /// </summary>
        public static bool LowLevelEvaluation(SMath.Manager.Term root, SMath.Manager.Term[][] args, ref SMath.Math.Store context, ref SMath.Manager.Term[] result)
        {
            SMath.Manager.Term[] valueList = SMath.Math.Computation.Preprocessing(args[0], ref context); // could be "Variable(s)"
            SMath.Manager.Term[] prob = SMath.Math.Computation.Preprocessing(args[1], ref context); // trial success probability value
            result = getQF(valueList, prob, context);
            return true;
        }

        /// <summary>
        /// Get the Geometric Shifted Quantile Function of a variable number of values ∈(0;1].
        /// </summary>
        /// <param name="probability">Array of probabilities.</param>
        /// <param name="trialSuccessProbability">Array of a single value, valid one, representing the single trial success probability.</param>
        /// <param name="store">Store.</param>
        /// <returns>Array of terms QF(value, trialSuccessProbability, storeContext).</returns>
        public static SMath.Manager.Term[] getQF(SMath.Manager.Term[] probability, SMath.Manager.Term[] trialSuccessProbability, SMath.Math.Store store)
        {
            // statement holds a throw-away test expression evaluated once per element;
            // finalStatement accumulates the postfix result evaluated at the end.
            List<SMath.Manager.Term> statement = new List<SMath.Manager.Term>();
            List<SMath.Manager.Term> finalStatement = new List<SMath.Manager.Term>();

            SMath.Manager.Term termZero = new SMath.Manager.Term("0", SMath.Manager.TermType.Number, 0);
            SMath.Manager.Term termOne = new SMath.Manager.Term("1", SMath.Manager.TermType.Number, 0);

            ///
            /// ERROR MANAGEMENT
            /// 

            ///
            /// checking valid trialSuccessProbability value.
            ///
            int variablesCount = SharedFunctions.getArrayOfVariables(trialSuccessProbability, store).Length;
            // The range check runs only when the trial probability contains no variables. A
            // symbolic probability goes into the expression unchecked.
            if (variablesCount == 0)
            {
                // Example: 0.3 and 1 pass, while 0 or 1.2 throw ArgumentNotInRange before any
                // expression is built.
                double p = SMath.Math.Computation.NumericCalculation(trialSuccessProbability, ref store).obj.ToDouble();
                if (p <= 0 || p > 1)
                {
                    throw new SMath.Manager.MathException(SMath.Manager.Errors.ArgumentNotInRange);
                }
            }

            ///
            /// checking valid probability values.
            /// 
            int count = SharedFunctions.GetNumOfElements(probability);
            // A count of zero or below builds one scalar expression, and only a count of exactly
            // zero gets the numeric range check. A positive count means a vector of that many
            // elements.
            if (count <= 0)
            {
                if (count == 0)
                {
                    //the value is numerical, no variable array.
                    double p = SMath.Math.Computation.NumericCalculation(probability, ref store).obj.ToDouble();
                    // A numeric value must lie in (0;1]; 0 and anything above 1 throw here.
                    if (p <= 0 || p > 1)
                    {
                        throw new SMath.Manager.MathException(SMath.Manager.Errors.ArgumentNotInRange);
                    }
                }

                ///
                /// no variables at all => the value is numeric
                /// else is a symoblic operation => no value/count available for symbols
                /// 
                finalStatement.AddRange(probability); // value
                // The terms are postfix: operands first, then the operator or function carrying
                // its argument count. So value 1 ≤ reads value ≤ 1, the next group reads value ≥
                // 0, and & joins them into the outer range condition.
                finalStatement.Add(termOne); // 1
                finalStatement.Add(new SMath.Manager.Term("≤", SMath.Manager.TermType.Primitive, 2));
                finalStatement.AddRange(probability);// value
                finalStatement.Add(termZero); // 0
                finalStatement.Add(new SMath.Manager.Term("≥", SMath.Manager.TermType.Primitive, 2));
                finalStatement.Add(new SMath.Manager.Term("&", SMath.Manager.TermType.Primitive, 2));

                // The nested part reads if(value ≡ 0, 0, if(value ≡ 1, ∞, ceil(log(1 − value, 1 −
                // p)))). Each If pops condition, then-branch and else-branch in that order.
                finalStatement.AddRange(probability);// value
                finalStatement.Add(termZero);
                finalStatement.Add(new SMath.Manager.Term("≡", SMath.Manager.TermType.Primitive, 2)); // check if the probability is equal to 0

                finalStatement.Add(termZero);
                finalStatement.AddRange(probability);
                finalStatement.Add(termOne);
                finalStatement.Add(new SMath.Manager.Term("≡", SMath.Manager.TermType.Primitive, 2)); // check if the probability is equal to 1
                finalStatement.Add(new SMath.Manager.Term("∞", SMath.Manager.TermType.Number, 0)); // infinity

                // log(1 − value, 1 − p) is the logarithm of 1 − value to base 1 − p. Example: p =
                // 0.5 and value 0.8 give log(0.2, 0.5) ≈ 2.32, which the ceiling turns into 3
                // trials.
                finalStatement.Add(termOne);
                finalStatement.AddRange(probability);// value
                finalStatement.Add(new SMath.Manager.Term("-", SMath.Manager.TermType.Primitive, 2));
                finalStatement.Add(termOne);
                finalStatement.AddRange(trialSuccessProbability);
                finalStatement.Add(new SMath.Manager.Term("-", SMath.Manager.TermType.Primitive, 2));
                finalStatement.Add(new SMath.Manager.Term(SMath.Manager.Functions.Log, SMath.Manager.TermType.Function, 2));

                // The ceiling makes the result a whole trial count. The first If then picks ∞ for
                // value 1, the second picks 0 for value 0.
                finalStatement.Add(new SMath.Manager.Term(Tools.Ceil.SMathPrimitiveName, SMath.Manager.TermType.Function, 1));
                finalStatement.Add(new SMath.Manager.Term(SMath.Manager.Functions.If, SMath.Manager.TermType.Function, 3));
                finalStatement.Add(new SMath.Manager.Term(SMath.Manager.Functions.If, SMath.Manager.TermType.Function, 3));
                // Outer If: the whole expression is if(0 ≤ value ≤ 1, inner, 0), so a symbolic
                // value that later evaluates outside [0;1] yields 0.
                finalStatement.Add(termZero);
                finalStatement.Add(new SMath.Manager.Term(SMath.Manager.Functions.If, SMath.Manager.TermType.Function, 3));

            }
            else
            {
                // The input is pushed first so that augment at the end places it as the left
                // column beside the quantiles.
                finalStatement.AddRange(probability);// value
                for (int i = 1; i <= count; i++)
                {
                    SMath.Manager.Term[] indexTerm = SMath.Manager.TermsConverter.ToTerms(i.ToString()); // ith index position for multiple values
                    statement.Clear();

                    // Builds eval(el(v, i) ≤ 1 & el(v, i) > 0), so in this branch every element
                    // must lie in (0;1].
                    statement.AddRange(probability);
                    statement.AddRange(indexTerm);
                    statement.Add(new SMath.Manager.Term(SMath.Manager.Functions.El, SMath.Manager.TermType.Function, 2));
                    statement.Add(termOne); // 1
                    statement.Add(new SMath.Manager.Term("≤", SMath.Manager.TermType.Primitive, 2));

                    statement.AddRange(probability);
                    statement.AddRange(indexTerm);
                    statement.Add(new SMath.Manager.Term(SMath.Manager.Functions.El, SMath.Manager.TermType.Function, 2));
                    statement.Add(termZero); // 0
                    statement.Add(new SMath.Manager.Term(">", SMath.Manager.TermType.Primitive, 2));
                    statement.Add(new SMath.Manager.Term("&", SMath.Manager.TermType.Primitive, 2));
                    statement.Add(new SMath.Manager.Term(SMath.Manager.Functions.Eval, SMath.Manager.TermType.Function, 1));

                    // The evaluated test is compared as text with SharedFunctions.booleanOne. Any
                    // other outcome throws ArgumentNotInRange and aborts the whole vector.
                    if (SMath.Math.Computation.Preprocessing(statement.ToArray(), ref store)[0].ToString() == SharedFunctions.booleanOne)
                    {
                        // Same nested expression as the scalar case, but without the outer range
                        // If because the element already passed. Each pass leaves one result term
                        // group for mat.
                        finalStatement.AddRange(probability);// value
                        finalStatement.AddRange(indexTerm);//index
                        finalStatement.Add(new SMath.Manager.Term(SMath.Manager.Functions.El, SMath.Manager.TermType.Function, 2));
                        finalStatement.Add(termZero); // 0
                        finalStatement.Add(new SMath.Manager.Term("≡", SMath.Manager.TermType.Primitive, 2)); // check if the probability is equal to 0

                        finalStatement.Add(termZero);
                        finalStatement.AddRange(probability);// value
                        finalStatement.AddRange(indexTerm);//index
                        finalStatement.Add(new SMath.Manager.Term(SMath.Manager.Functions.El, SMath.Manager.TermType.Function, 2));
                        finalStatement.Add(termOne);
                        finalStatement.Add(new SMath.Manager.Term("≡", SMath.Manager.TermType.Primitive, 2)); // check if the probability is equal to 1
                        finalStatement.Add(new SMath.Manager.Term("∞", SMath.Manager.TermType.Number, 0)); // infinity

                        finalStatement.Add(termOne);
                        finalStatement.AddRange(probability);// value
                        finalStatement.AddRange(indexTerm);
                        finalStatement.Add(new SMath.Manager.Term(SMath.Manager.Functions.El, SMath.Manager.TermType.Function, 2));
                        finalStatement.Add(new SMath.Manager.Term("-", SMath.Manager.TermType.Primitive, 2));
                        finalStatement.Add(termOne);
                        finalStatement.AddRange(trialSuccessProbability);
                        finalStatement.Add(new SMath.Manager.Term("-", SMath.Manager.TermType.Primitive, 2));
                        finalStatement.Add(new SMath.Manager.Term(SMath.Manager.Functions.Log, SMath.Manager.TermType.Function, 2));

                        finalStatement.Add(new SMath.Manager.Term(Tools.Ceil.SMathPrimitiveName, SMath.Manager.TermType.Function, 1));
                        finalStatement.Add(new SMath.Manager.Term(SMath.Manager.Functions.If, SMath.Manager.TermType.Function, 3));
                        finalStatement.Add(new SMath.Manager.Term(SMath.Manager.Functions.If, SMath.Manager.TermType.Function, 3));

                    }
                    else
                    {
                        throw new SMath.Manager.MathException(SMath.Manager.Errors.ArgumentNotInRange);
                    }
                }
                // mat receives the count results plus row count and column count 1, hence count +
                // 2 arguments, forming a count×1 column. Example: input [0.5; 0.8] with p = 0.5
                // gives rows (0.5, 1) and (0.8, 3).
                finalStatement.Add(new SMath.Manager.Term(count.ToString(), SMath.Manager.TermType.Number, 0));
                finalStatement.Add(termOne);
                finalStatement.Add(new SMath.Manager.Term(SMath.Manager.Functions.Mat, SMath.Manager.TermType.Function, count + 2));
                finalStatement.Add(new SMath.Manager.Term(SMath.Manager.Functions.Augment, SMath.Manager.TermType.Function, 2));
                finalStatement.Add(new SMath.Manager.Term(SMath.Manager.Functions.Eval, SMath.Manager.TermType.Function, 1));

            }
            // Both branches end here: the postfix list is evaluated in the given store and its
            // terms become LowLevelEvaluation's result.
            return SMath.Math.Computation.Preprocessing(finalStatement.ToArray(), ref store);
        }
    }
}
