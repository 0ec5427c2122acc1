/*
 * Computes the Poisson quantile for SMath: the smallest count k whose cumulative probability
 * reaches the given probability, found by linear search with CDF.Poisson.getCDF. IsSupport accepts
 * one or two arguments; with one, LowLevelEvaluation supplies λ = 1 before calling getQF. getQF
 * rejects a numeric λ ≤ 0. It then searches k from 0 up to a bound for a single value, or repeats
 * that search for each vector element and pairs the results with the input. Every CDF comparison
 * is a separate SMath evaluation, so cost grows with both the bound and the element count.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace StatisticalTools.QF
{
    public class Poisson
    {
        /// <summary>
        /// Both TermInfo entries and IsSupport use this one name, so the one- and two-argument
        /// forms share it.
        /// </summary>
        public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("ICDF.Poisson");

        /// <summary>
        /// Help entry for the one-argument form, in which λ is fixed at 1.
        /// </summary>
        public static SMath.Manager.TermInfo GetTermInfos_1()
        {
            return new SMath.Manager.TermInfo(SMathPrimitiveName, SMath.Manager.TermType.Function, "Returns the Standard quantile function (λ = 1) evaluated for \"1:variable\" probability values.", SMath.Manager.FunctionSections.Mathematics, true, new SMath.Manager.ArgumentInfo[] { new SMath.Manager.ArgumentInfo(SMath.Manager.ArgumentSections.All) });
        }

        /// <summary>
        /// Help entry for the two-argument form, whose second argument is λ.
        /// </summary>
        public static SMath.Manager.TermInfo GetTermInfos_2()
        {
            return new SMath.Manager.TermInfo(SMathPrimitiveName, SMath.Manager.TermType.Function, "Returns the Poisson quantile function evaluated for \"1:variable\" probability values ∈[0;1], using assigned \"2:number\" as expected value.", SMath.Manager.FunctionSections.Mathematics, true, new SMath.Manager.ArgumentInfo[] { new SMath.Manager.ArgumentInfo(SMath.Manager.ArgumentSections.All), new SMath.Manager.ArgumentInfo(SMath.Manager.ArgumentSections.Numbers) });
        }

        /// <summary>
        /// Arity decides in LowLevelEvaluation whether λ is read from args[1] or set to 1.
        /// </summary>
        public static bool IsSupport(SMath.Manager.Term root)
        {
            if (root.Text != SMathPrimitiveName)
                return false;
            if (root.ArgsCount != 1 && root.ArgsCount != 2)
                return false;
            return true;
        }

        /// <summary>
        /// Always returns true; invalid input is reported through exceptions thrown from getQF.
        /// </summary>
        public static bool LowLevelEvaluation(SMath.Manager.Term root, SMath.Manager.Term[][] args, ref SMath.Math.Store context, ref SMath.Manager.Term[] result)
        {
            SMath.Manager.Term[] valueList = SMath.Math.Computation.Preprocessing(args[0], ref context); // could be "Variable(s)"
            SMath.Manager.Term[] expectedValueList = root.ArgsCount == 2 ? SMath.Math.Computation.Preprocessing(args[1], ref context) : new SMath.Manager.Term[] { new SMath.Manager.Term("1", SMath.Manager.TermType.Number,0) }; //Expected value could be "Variable" or considered to be exactly one for standard QF.
            
            result = getQF(valueList, expectedValueList, context);

            return true;
        }

        /// <summary>
        /// Get the Poisson's Quantile Function of a variable number of values ∈[0;1].
        /// </summary>
        /// <param name="probability">Array of probabilities.</param>
        /// <param name="expectedValue">Array of a single value, valid one, representing the λ parameter of Poisson distribution.</param>
        /// <param name="store">Store.</param>
        /// <returns>Array of terms QF(value, expectedValue, storeContext).</returns>
        public static SMath.Manager.Term[] getQF(SMath.Manager.Term[] probability, SMath.Manager.Term[] expectedValue, SMath.Math.Store store)
        {
            // statement holds each comparison tested on its own; finalStatement gathers the
            // result.
            List<SMath.Manager.Term> statement = new List<SMath.Manager.Term>();
            List<SMath.Manager.Term> finalStatement = new List<SMath.Manager.Term>();

            SMath.Manager.Term termZero = new SMath.Manager.Term("0", SMath.Manager.TermType.Number, 0);
            SMath.Manager.Term termOne = new SMath.Manager.Term("1", SMath.Manager.TermType.Number, 0);

            ///
            /// ERROR MANAGEMENT
            /// 

            ///
            /// checking valid expectedValue.
            ///
            if (SharedFunctions.getArrayOfVariables(expectedValue, store).Length == 0 && SMath.Math.Computation.NumericCalculation(expectedValue, ref store).obj.ToDouble() <= 0)
            {
                // Only a λ with no variables is checked. A numeric λ of 0 or −2 throws, while 0.5
                // passes, and a symbolic λ continues unchecked.
                throw new SMath.Manager.MathException(SMath.Manager.Errors.ExpectingPositiveIntegerNumber);
            }

            // The element count below is taken from the sys2mat-converted probability.
            probability = SharedFunctions.sys2mat(probability);
            int count = SharedFunctions.GetNumOfElements(probability);
            
            ///
            /// checking valid probability values.
            /// 
            if (count < 0)
            {
                // A negative count throws immediately, so unlike the other quantile functions here
                // there is no symbolic scalar branch.
                throw new SMath.Manager.MathException(SMath.Manager.Errors.ArgumentNotInRange);
            }
            if (count == 0)
            {                
                // A single numeric value must lie in (0;1]; 0 throws here, so the search never
                // sees p = 0.
                double p = SMath.Math.Computation.NumericCalculation(probability, ref store).obj.ToDouble();
                if (p <= 0 || p > 1)
                {
                    throw new SMath.Manager.MathException(SMath.Manager.Errors.ArgumentNotInRange);
                }

                ///
                /// only numerical probability value
                /// 

                int maxToInf = (int)(200 * System.Math.Max(1, SMath.Math.Computation.NumericCalculation(expectedValue, ref store).obj.ToDouble())); // 200 times expected value, and at least 200 : close to Infinity or numeric overflow
                // The bound is 200 × max(1, λ) truncated to int. λ = 3.5 gives 700 and λ = 0.3
                // gives 200, so at most bound + 1 CDF evaluations run.
                for (int i = 0; i <= maxToInf; i++)
                { // looking for the value of the numerical counter, for which the cdf value is equal to p.
                    SMath.Manager.Term[] indexTerm = SMath.Manager.TermsConverter.ToTerms(i.ToString()); // ith index position for multiple values
                    statement.Clear();

                    // Tests eval(CDF(i) ≥ p); the first i that yields booleanOne is the quantile.
                    // Example: λ = 1, p = 0.5: CDF(0) ≈ 0.368 fails and CDF(1) ≈ 0.736 passes,
                    // giving 1.
                    statement.AddRange(global::StatisticalTools.CDF.Poisson.getCDF(indexTerm, expectedValue, store));
                    statement.AddRange(probability);
                    statement.Add(new SMath.Manager.Term("≥", SMath.Manager.TermType.Primitive, 2));
                    statement.Add(new SMath.Manager.Term(SMath.Manager.Functions.Eval, SMath.Manager.TermType.Function, 1));
                    if (SMath.Math.Computation.Preprocessing(statement.ToArray(), ref store)[0].ToString() == SharedFunctions.booleanOne)
                    {
                        // The index term alone becomes the result, and break stops further CDF
                        // evaluations.
                        finalStatement.AddRange(indexTerm);
                        break;
                    }
                }
                if (finalStatement.Count == 0)
                { // no k within the bound: p is 1, or so close to it that the CDF never reaches it
                    finalStatement.Add(new SMath.Manager.Term("∞", SMath.Manager.TermType.Number, 0));
                }
            }
            else
            {
                // Same bound as the scalar case, computed once and reused for every element.
                int maxToInf = (int)(200 * System.Math.Max(1, SMath.Math.Computation.NumericCalculation(expectedValue, ref store).obj.ToDouble())); // 200 times expected value, and at least 200 : close to Infinity or numeric overflow
                // The input goes first so augment returns it as the left column.
                finalStatement.AddRange(probability);// value
                for (int i = 1; i <= count; i++)
                {
                    SMath.Manager.Term[] indexTerm = SMath.Manager.TermsConverter.ToTerms(i.ToString()); // ith index position for multiple values
                    statement.Clear();

                    // Elements must lie in [0;1] here, so an element equal to 0 passes. Its search
                    // stops at j = 0, since no CDF value is below 0.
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

                    // Any element failing the test throws ArgumentNotInRange for the whole vector.
                    if (SMath.Math.Computation.Preprocessing(statement.ToArray(), ref store)[0].ToString() == SharedFunctions.booleanOne)
                    {
                        // This runs the same linear search for each element on its own. A miss
                        // within the bound gives ∞, as in the scalar case, so mat gets count
                        // entries.
                        int found = finalStatement.Count;
                        // found holds the list length before the search, so an unchanged length
                        // afterwards means no j matched.
                        for (int j = 0; j <= maxToInf; j++)
                        {
                            SMath.Manager.Term[] indexJTerm = SMath.Manager.TermsConverter.ToTerms(j.ToString()); // jth index position for multiple values
                            statement.Clear();
                            // Compares CDF(j) with el(probability, i); the element is fetched
                            // inside the expression on every pass.
                            statement.AddRange(global::StatisticalTools.CDF.Poisson.getCDF(indexJTerm, expectedValue, store));
                            statement.AddRange(probability);
                            statement.AddRange(indexTerm);
                            statement.Add(new SMath.Manager.Term(SMath.Manager.Functions.El, SMath.Manager.TermType.Function, 2));
                            statement.Add(new SMath.Manager.Term("≥", SMath.Manager.TermType.Primitive, 2));
                            statement.Add(new SMath.Manager.Term(SMath.Manager.Functions.Eval, SMath.Manager.TermType.Function, 1));
                            if (SMath.Math.Computation.Preprocessing(statement.ToArray(), ref store)[0].ToString() == SharedFunctions.booleanOne)
                            {
                                finalStatement.AddRange(indexJTerm);
                                break;
                            }
                        }
                        if (finalStatement.Count == found)
                        {
                            finalStatement.Add(new SMath.Manager.Term("∞", SMath.Manager.TermType.Number, 0));
                        }
                    }
                    else
                    {
                        throw new SMath.Manager.MathException(SMath.Manager.Errors.ArgumentNotInRange);
                    }
                }
                // mat gets the count results plus row count and column count 1, hence count + 2
                // arguments. Example: λ = 1 and input [0.5; 0.9] give rows (0.5, 1) and (0.9, 2),
                // since CDF(2) ≈ 0.920.
                finalStatement.Add(new SMath.Manager.Term(count.ToString(), SMath.Manager.TermType.Number, 0));
                finalStatement.Add(termOne);
                finalStatement.Add(new SMath.Manager.Term(SMath.Manager.Functions.Mat, SMath.Manager.TermType.Function, count + 2));
                finalStatement.Add(new SMath.Manager.Term(SMath.Manager.Functions.Augment, SMath.Manager.TermType.Function, 2));
                finalStatement.Add(new SMath.Manager.Term(SMath.Manager.Functions.Eval, SMath.Manager.TermType.Function, 1));

            }
            // Evaluates either the single k or ∞ term, or the augment expression, in the given
            // store.
            return SMath.Math.Computation.Preprocessing(finalStatement.ToArray(), ref store);
        }
    }
}
