/*
 * Evaluates the Weibull CDF F(x) = 1 − exp(−(x/λ)^k) for x ≥ 0, and 0 below, as an SMath function
 * taking one argument or three. LowLevelEvaluation preprocesses the arguments and fills in
 * defaults for the one-argument form. getCDF checks that a numeric scale and shape are positive,
 * then appends postfix terms that SMath evaluates in the same Store. An input with no countable
 * elements yields a single expression; otherwise the result is a two-column matrix of the inputs
 * beside their CDF values.
 */
using System;
using System.Collections.Generic;
using SMath.Math;
using SMath.Manager;

namespace StatisticalTools.CDF
{
    public class Weibull
    {
        /// <summary>
        /// SMath Primitive Name
        /// </summary>
        public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("CDF.Weibull");

        /// <summary>
        /// Info for help function display
        /// </summary>
        /// <returns>Term Info</returns>
        public static TermInfo GetTermInfos_1()
        {
            return new TermInfo(SMathPrimitiveName, TermType.BasedOnXXX, "Returns the " + "Standard Weibull CDF (λ = 1 and k = 1) evaluated in \"1:variable\" points.", FunctionSections.Statistics, true,
                new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Variable) });
        }
        /// <summary>
        /// Info for help function display
        /// </summary>
        /// <returns>Term Info</returns>
        public static TermInfo GetTermInfos_3()
        {
            return new TermInfo(SMathPrimitiveName, TermType.BasedOnXXX, "Returns the " + "Weibull CDF evaluated in \"1:variable\" points, using assigned \"2:number\" scale parameter and the \"3:number\" shape parameter.", FunctionSections.Statistics, true,
                new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Variable), new ArgumentInfo(ArgumentSections.RealNumber), new ArgumentInfo(ArgumentSections.RealNumber) });
        }

        /// <summary>
        /// Determine if a term must be evaluated by plug-in
        /// </summary>
        /// <param name="root">Term to evaluated</param>
        /// <returns>If term can be evaluated by plug-in</returns>
        public static bool IsSupport(Term root)
        {
            // Only one or three arguments are claimed; a two-argument call is not handled here.
            if ((root.Text == SMathPrimitiveName) && ((root.ArgsCount == 1) || (root.ArgsCount == 3)))
            {
                return true;
            }
            return false;
        }

        public static bool LowLevelEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
        {
            Term[] values = Computation.Preprocessing(args[0], ref context);
            // With one argument, scale λ and shape k both default to the constant 1, reducing F to
            // 1 − e^(−x).
            Term[] scale = (root.ArgsCount == 3) ? Computation.Preprocessing(args[1], ref context) : new Term[]{new Term("1", TermType.Constant,0)};
            Term[] shape = (root.ArgsCount == 3) ? Computation.Preprocessing(args[2], ref context): new Term[] { new Term("1", TermType.Constant, 0) };
            result = getCDF(values, scale, shape, context);
            return true;
        }

        public static Term[] getCDF(Term[] values, Term[] scale, Term[] shape, Store store)
        {
            List<Term> list = new List<Term>();
            Term zero = new Term("0", TermType.Constant, 0), one = new Term("1", TermType.Constant, 0);
            //Validations
            if ((SharedFunctions.getArrayOfVariables(scale, store).Length == 0) && (Computation.NumericCalculation(scale, ref store).obj.ToDouble() <= 0))
            { throw new MathException(Errors.ArgumentOutOfRange); }
            // Scale, checked just above, and shape must both be strictly positive once numeric;
            // zero or negative raises ArgumentOutOfRange, while symbolic values are not checked.
            if ((SharedFunctions.getArrayOfVariables(shape, store).Length == 0) && (Computation.NumericCalculation(shape, ref store).obj.ToDouble() <= 0))
            { throw new MathException(Errors.ArgumentOutOfRange); }

            // Counting happens after sys2mat, and these converted terms are the ones used in every
            // emitted expression.
            values = SharedFunctions.sys2mat(values);
            int num = SharedFunctions.GetNumOfElements(values);
            // num ≤ 0 is handled as a single value or unresolved expression, giving one expression
            // rather than a table.
            if (num <= 0)
            {
                //val >= 0
                list.AddRange(values);
                list.Add(zero);
                list.Add(new Term("≥", TermType.MathOperator, 2));
                //-(val/scale)^shape
                list.Add(one);
                list.AddRange(values);
                list.AddRange(scale);
                list.Add(new Term("/", TermType.MathOperator, 2));
                list.AddRange(shape);
                list.Add(new Term("^", TermType.MathOperator, 2));
                // Unary minus (one operand), distinct from the binary minus that follows the
                // exponential and subtracts it from 1.
                list.Add(new Term("-",TermType.MathOperator,1));
                //Exp(...)
                list.Add(new Term( Functions.Exp, TermType.BasedOnXXX, 1));
                // Example: x = 1, λ = 1, k = 1 gives 1 − e^(−1) ≈ 0.632; x = −1 gives 0 · (…) = 0.
                list.Add(new Term("-", TermType.MathOperator, 2));
                //f(x) = (val >= 0) * (1 - e^(-(val/scale)^shape))
                list.Add(new Term("*", TermType.MathOperator, 2));
            }
            else
            {
                //We build the terms one by one until the array is completed.
                list.AddRange(values);
                // The whole values array is pushed once as the left operand of augment. Each
                // iteration then adds if(el(values, i) ≥ 0, 1 − exp(−(el/λ)^k), 0) for the 1-based
                // index i.
                for (int i = 1; i <= num; i++)
                {
                    Term[] indexTo = TermsConverter.ToTerms(i.ToString());
                    //We check if the val is >= 0
                    list.AddRange(values);
                    list.AddRange(indexTo);
                    // el(values, i) picks the i-th element, with indices starting at 1 to match
                    // the loop.
                    list.Add(new Term(Functions.El,TermType.BasedOnXXX, 2));
                    list.Add(zero);
                    list.Add(new Term("≥", TermType.MathOperator, 2));
                    list.Add(one);
                    list.AddRange(values);
                    list.AddRange(indexTo);
                    list.Add(new Term(Functions.El, TermType.BasedOnXXX, 2));
                    list.AddRange(scale);
                    list.Add(new Term("/", TermType.MathOperator, 2));
                    list.AddRange(shape);
                    list.Add(new Term("^", TermType.MathOperator, 2));
                    list.Add(new Term("-", TermType.MathOperator, 1));
                    list.Add(new Term(Functions.Exp, TermType.BasedOnXXX, 1));
                    list.Add(new Term("-", TermType.MathOperator, 2));
                    list.Add(zero);
                    // If takes condition, true value and false value, so the sign test stays
                    // inside the expression and is decided by SMath at evaluation time.
                    list.Add(new Term(Functions.If, TermType.BasedOnXXX, 3));
                } //for

                //Array size and building
                list.Add(new Term(num.ToString(), TermType.Constant, 0));
                list.Add(one);
                // Mat receives num entries plus the counts num and 1, hence num+2 operands,
                // forming a num×1 column that augment sets beside values. Example: values [−1; 2],
                // λ = 2, k = 1 gives rows [−1, 0] and [2, 1 − e^(−1) ≈ 0.632].
                list.Add(new Term(Functions.Mat, TermType.BasedOnXXX, num + 2));
                list.Add(new Term(Functions.Augment, TermType.BasedOnXXX, 2));
                // Eval is applied to the augmented matrix so the whole table is evaluated in the
                // final Preprocessing call.
                list.Add(new Term(Functions.Eval, TermType.BasedOnXXX, 1));
            }                                    
            //Evaluation and output
            return Computation.Preprocessing(list.ToArray(), ref store);
        }
    }
}
