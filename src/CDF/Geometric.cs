using System;
using System.Collections.Generic;
using SMath.Math;
using SMath.Manager;

namespace StatisticalTools.CDF
{
    /// <summary>
    /// Worksheet function giving the CDF of the number of failures before the first success, F(x) =
    /// 1 - (1 - p)^(trunc(x) + 1) for x ≥ 0 and 0 below.
    /// </summary>
    public class Geometric
    {
        /// <summary>
        /// SMath Primitive Name
        /// </summary>
        public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("CDF.Geometric");

        /// <summary>
        /// Info for help function display
        /// </summary>
        /// <returns>Term Info</returns>
        public static TermInfo GetTermInfos()
        {
            return new TermInfo(SMathPrimitiveName, TermType.BasedOnXXX, "Returns the " + "Geometric CDF of failures until the first success, for \"1:variable\" trials ∈[0;n] and single trial success probability \"2:number\" ∈(0;1].", FunctionSections.Statistics, true,
                new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Variable), new ArgumentInfo(ArgumentSections.RealNumber) });
        }

        /// <summary>
        /// Determine if a term must be evaluated by plug-in
        /// </summary>
        /// <param name="root">Term to evaluated</param>
        /// <returns>If term can be evaluated by plug-in</returns>
        public static bool IsSupport(Term root)
        {
            // Only the two-argument form, trials and probability, is handled.
            if ((root.Text == SMathPrimitiveName) && (root.ArgsCount == 2) )
            {
                return true;
            }
            return false;
        }

        public static bool LowLevelEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
        {
            Term[] trials = Computation.Preprocessing(args[0], ref context);
            Term[] trialSuccessProbability = Computation.Preprocessing(args[1], ref context);
            result = getCDF(trials, trialSuccessProbability, context);
            return true;
        }

        /// <summary>
        /// p must lie in (0, 1], since p = 0 would leave the CDF at 0 for every x. The check is
        /// skipped while p still holds variables. Trials below 0 give 0.
        /// </summary>
        public static Term[] getCDF(Term[] trials, Term[] trialSuccessProbability, Store store)
        {
            List<Term> list = new List<Term>(), tempList = new List<Term>();
            Term zero = new Term("0", TermType.Constant, 0), one = new Term("1", TermType.Constant, 0);
            //Validations            
            if (SharedFunctions.getArrayOfVariables(trialSuccessProbability, store).Length == 0)
            {
                double value = Computation.NumericCalculation(trialSuccessProbability, ref store).obj.ToDouble();
                if ((value <= 0) || (value > 1))
                {
                    throw new MathException(Errors.Cross);
                }
            }

            int num = SharedFunctions.GetNumOfElements(trials);
            // Scalar case. Example: x = 2, p = 0.5 gives 1 - 0.5^3 = 0.875.
            if (num <= 0)
            {
                //F(x) = (x ≥ 0) * (1 - (1 - p)^(trunc(x) + 1))
                list.AddRange(trials);
                list.Add(zero);
                list.Add(new Term("≥", TermType.MathOperator, 2));

                list.Add(one);
                list.Add(one);
                list.AddRange(trialSuccessProbability);
                list.Add(new Term("-", TermType.MathOperator, 2));
                list.AddRange(trials);
                list.Add(new Term(Functions.Trunc, TermType.BasedOnXXX, 1));
                list.Add(one);
                list.Add(new Term("+", TermType.MathOperator, 2));
                list.Add(new Term("^", TermType.MathOperator, 2));
                list.Add(new Term("-", TermType.MathOperator, 2));
                list.Add(new Term("*", TermType.MathOperator, 2));
            }
            else
            {
                /*First, we are defining the Trials array and then we refine it 
                  to fine fit < 0. This approach was mainly to reduce the # of 
                  evaluations done*/
                list.AddRange(trials);
                for (int i = 1; i <= num; i++)
                {
                    Term[] indexTo = TermsConverter.ToTerms(i.ToString());
                    tempList.Clear();
                    tempList.AddRange(trials);
                    tempList.AddRange(indexTo);
                    tempList.Add(new Term(Functions.El, TermType.BasedOnXXX, 2));
                    tempList.Add(zero);
                    tempList.Add(new Term("≥", TermType.MathOperator, 2));
                    tempList.Add(new Term(Functions.Eval, TermType.BasedOnXXX, 1));
                    // Each element's sign is evaluated now, so negative elements get a literal 0
                    // and no formula term. The comparison relies on the evaluated result printing
                    // exactly as "1".
                    if (Computation.Preprocessing(tempList.ToArray(), ref store)[0].ToString() == "1")
                    {//if the value is >=0 then we evaluate the original col
                        //F(x) = 1 - (1 - p)^(trunc(x) + 1)
                        list.Add(one);
                        list.Add(one);
                        list.AddRange(trialSuccessProbability);
                        list.Add(new Term("-", TermType.MathOperator, 2));
                        list.AddRange(trials);
                        list.AddRange(indexTo);
                        list.Add(new Term(Functions.El, TermType.BasedOnXXX, 2));
                        list.Add(new Term(Functions.Trunc, TermType.BasedOnXXX, 1));
                        list.Add(one);
                        list.Add(new Term("+", TermType.MathOperator, 2));
                        list.Add(new Term("^", TermType.MathOperator, 2));
                        list.Add(new Term("-", TermType.MathOperator, 2));
                    }
                    else
                    { //otherwise, we put a 0.
                        list.Add(zero);
                    }
                }
                //Array size and building
                list.AddRange(TermsConverter.ToTerms(num.ToString()));
                list.Add(one);
                // num element terms plus the row and column counts give num + 2 arguments, a num ×
                // 1 column that is augmented onto the trials.
                list.Add(new Term(Functions.Mat, TermType.BasedOnXXX, num + 2));
                list.Add(new Term(Functions.Augment, TermType.BasedOnXXX, 2));
                list.Add(new Term(Functions.Eval, TermType.BasedOnXXX, 1));
            }
            //Evaluation and output
            return Computation.Preprocessing(list.ToArray(), ref store);
        }
    }
}
