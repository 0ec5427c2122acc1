using System;
using System.Collections.Generic;
using SMath.Math;
using SMath.Manager;

namespace StatisticalTools.CDF
{
    /// <summary>
    /// Worksheet function giving the CDF of the number of trials up to and including the first
    /// success, F(x) = 1 - (1 - p)^trunc(x) for x ≥ 1 and 0 below.
    /// </summary>
    public class GeometricShifted
    {
        /// <summary>
        /// SMath Primitive Name
        /// </summary>
        public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("CDF.GeometricShifted");

        /// <summary>
        /// Info for help function display
        /// </summary>
        /// <returns>Term Info</returns>
        public static TermInfo GetTermInfos()
        {
            return new TermInfo(SMathPrimitiveName, TermType.BasedOnXXX, "Returns the " + "Geometric Shifted CDF used for modeling the number of trials until the first success, for \"1:variable\" trials ∈[1;n] and single trial success probability \"2:number\" ∈(0;1].", FunctionSections.Statistics, true,
                new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Variable), new ArgumentInfo(ArgumentSections.RealNumber) });
        }

        /// <summary>
        /// Determine if a term must be evaluated by plug-in
        /// </summary>
        /// <param name="root">Term to evaluated</param>
        /// <returns>If term can be evaluated by plug-in</returns>
        public static bool IsSupport(Term root)
        {
            // Only the two-argument form is handled.
            if ((root.Text == SMathPrimitiveName) && (root.ArgsCount == 2))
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
        /// The lower limit for trials is 1 rather than 0 because the count includes the successful
        /// trial, so trials below 1 give 0. p must lie in (0, 1]; the check is skipped while p
        /// still holds variables.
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
            // Scalar case. Example: x = 2, p = 0.5 gives 1 - 0.5^2 = 0.75.
            if (num <= 0)
            {
                //F(x) = (x ≥ 1) * (1 - (1 - p)^trunc(x))
                list.AddRange(trials);
                list.Add(one);
                list.Add(new Term("≥", TermType.MathOperator, 2));

                list.Add(one);
                list.Add(one);
                list.AddRange(trialSuccessProbability);
                list.Add(new Term("-", TermType.MathOperator, 2));
                list.AddRange(trials);
                list.Add(new Term(Functions.Trunc, TermType.BasedOnXXX, 1));
                list.Add(new Term("^", TermType.MathOperator, 2));
                list.Add(new Term("-", TermType.MathOperator, 2));
                list.Add(new Term("*", TermType.MathOperator, 2));
            }
            else
            {
                /*First, we are defining the Trials array and then we refine it 
                  to fine fit < 1. This approach was mainly to reduce the # of 
                  evaluations done*/
                list.AddRange(trials);
                for (int i = 1; i <= num; i++)
                {
                    Term[] indexTo = TermsConverter.ToTerms(i.ToString());
                    tempList.Clear();
                    tempList.AddRange(trials);
                    tempList.AddRange(indexTo);
                    tempList.Add(new Term(Functions.El, TermType.BasedOnXXX, 2));
                    tempList.Add(one);
                    tempList.Add(new Term("≥", TermType.MathOperator, 2));
                    tempList.Add(new Term(Functions.Eval, TermType.BasedOnXXX, 1));
                    // Elements below 1 are decided here and given a literal 0. The check only
                    // matches when the evaluated result prints exactly as "1".
                    if (Computation.Preprocessing(tempList.ToArray(), ref store)[0].ToString() == "1")
                    {//if the value is >=1 then we evaluate the original col
                        //F(x) = 1 - (1 - p)^trunc(x)
                        list.Add(one);
                        list.Add(one);
                        list.AddRange(trialSuccessProbability);
                        list.Add(new Term("-", TermType.MathOperator, 2));
                        list.AddRange(trials);
                        list.AddRange(indexTo);
                        list.Add(new Term(Functions.El, TermType.BasedOnXXX, 2));
                        list.Add(new Term(Functions.Trunc, TermType.BasedOnXXX, 1));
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
                // num element terms plus the row and column counts give num + 2 arguments, forming
                // a column beside the trials.
                list.Add(new Term(Functions.Mat, TermType.BasedOnXXX, num + 2));
                list.Add(new Term(Functions.Augment, TermType.BasedOnXXX, 2));
                list.Add(new Term(Functions.Eval, TermType.BasedOnXXX, 1));
            }
            //Evaluation and output
            return Computation.Preprocessing(list.ToArray(), ref store);
        }
    }
}
