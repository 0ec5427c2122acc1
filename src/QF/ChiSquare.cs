/*
 * Computes the chi-squared quantile for one probability or for each element of a vector, using
 * Meta.Numerics' ChiSquaredDistribution with 1 or a user-given number of degrees of freedom. The
 * host reads the two call forms from the GetTermInfos methods and claims a call through IsSupport
 * when the name and argument count match. It then calls LowLevelEvaluation, which returns SMath
 * terms. A vector input yields the input vector augmented with a column of quantiles.
 */
using Meta.Numerics.Statistics.Distributions;
using SMath.Manager;
using SMath.Math;
using System.Collections.Generic;

namespace StatisticalTools.QF
{
   public class ChiSquare
   {
      /// <summary>
      /// Both descriptors and IsSupport read this one field, so the registered name and the name
      /// that is accepted stay identical.
      /// </summary>
      public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("ICDF.ChiSquare");

      /// <summary>
      /// One-argument form; the argument takes any section, so it can be a scalar or a vector.
      /// </summary>
      public static SMath.Manager.TermInfo GetTermInfos_1()
      {
         return new SMath.Manager.TermInfo(
             SMathPrimitiveName,
             TermType.Function,
             "Returns the single degree of freedom Χ² quantile function evaluated for \"1:variable\" probability values ∈[0;1].",
             FunctionSections.Advanced,
             true,
             new ArgumentInfo[] {
                 new ArgumentInfo(ArgumentSections.Any),
             }
         );
      }

      public static TermInfo GetTermInfos_2()
      {
         return new TermInfo(
             SMathPrimitiveName,
             TermType.Function,
             "Returns the single degree of freedom Χ² quantile function evaluated for \"1:variable\" probability values ∈[0;1], using assigned \"2:number\" degrees of freedom.",
             FunctionSections.Advanced,
             true,
             new ArgumentInfo[] {
                 new ArgumentInfo(ArgumentSections.Any),
                 new ArgumentInfo(ArgumentSections.Numeric),
             }
         );
      }

      /// <summary>
      /// Claims only 1 or 2 arguments, matching the two descriptors; other counts under this name
      /// are not handled here.
      /// </summary>
      public static bool IsSupport(Term root)
      {
         if (root.Text == SMathPrimitiveName)
            if ((root.ArgsCount == 1) || (root.ArgsCount == 2))
               return true;
         return false;
      }

      public static bool LowLevelEvaluation(
          Term root,
          Term[][] args,
          ref Store store,
          ref Term[] result)
      {
         Term[] values = Computation.Preprocessing(args[0], ref store);
         // The optional second argument is truncated to int, so 2.7 degrees of freedom become 2;
         // with one argument the distribution uses 1.
         ChiSquaredDistribution Distrib = new ChiSquaredDistribution((root.ArgsCount == 2) ? (int)Computation.NumericCalculation(args[1], ref store).obj.ToDouble() : 1);

         Term[] vec = SharedFunctions.sys2mat(values);
         int NumOfElements = SharedFunctions.GetNumOfElements(vec);

         // A count of zero or less takes the scalar path, where the whole first argument is
         // evaluated as one number and 0 and 1 themselves are rejected.
         if (NumOfElements <= 0)
         {
            double p = Computation.NumericCalculation(args[0], ref store).obj.ToDouble();
            if ((p <= 0) | (p >= 1)) throw new SMath.Manager.MathException(Errors.PValueMustBeInRange);
            SMath.Math.Numeric.TNumber qf = (SMath.Math.Numeric.TNumber)Distrib.InverseLeftProbability(p);
            result = qf.obj.ToTerms();
         }
         else
         {
            List<Term> terms = new List<Term>();
            List<Term> res = new List<Term>();
            // The result expression is built in postfix order and starts with the input vector,
            // which becomes the first operand of augment.
            res.AddRange(vec);
            // Each vector element is evaluated, and one outside [0;1] gives the scalar's error;
            // the ends 0 and 1 are passed to InverseLeftProbability.
            for (int i = 1; i <= NumOfElements; i++)
            {
               terms.Clear();
               terms.AddRange(vec);
               // The sequence vec, i, el, eval is postfix for eval(el(vec, i)), so element i is
               // reduced to a number before the check.
               terms.Add(new Term(i.ToString(), TermType.Operand, 0));
               terms.Add(new Term(Functions.El, TermType.Function, 2));
               terms.Add(new Term(Functions.Eval, TermType.Function, 1));
               double p = Computation.NumericCalculation(terms.ToArray(), ref store).obj.ToDouble();
               if ((p < 0) | (p > 1)) throw new SMath.Manager.MathException(Errors.PValueMustBeInRange);
               SMath.Math.Numeric.TNumber qf = (SMath.Math.Numeric.TNumber)Distrib.InverseLeftProbability(p);
               res.AddRange(qf.obj.ToTerms());
            }

            // n quantile terms plus the operands n and 1 give mat its n+2 arguments, an n×1
            // column; augment puts it beside the inputs, so a column of 3 probabilities yields 3
            // rows and 2 columns.
            res.Add(new Term(NumOfElements.ToString(), TermType.Operand, 0));
            res.Add(new Term("1", TermType.Operand, 0));
            res.Add(new Term(Functions.Mat, TermType.Function, NumOfElements + 2));
            res.Add(new Term(Functions.Augment, TermType.Function, 2));
            res.Add(new Term(Functions.Eval, TermType.Function, 1));
            result = Computation.Preprocessing(res.ToArray(), ref store);
         }

         // Always true; a probability out of range is reported by throwing MathException.
         return true;
      }
   }
}
