/*
 * Computes the Fisher-Snedecor F quantile for one probability or for each vector element, using
 * Meta.Numerics' FisherDistribution. Numerator and denominator degrees of freedom come from the
 * second and third arguments, or are both 1 when only the probability is given. GetTermInfos_1 and
 * GetTermInfos_3 describe the two call forms, and IsSupport claims calls with the matching name
 * and count. LowLevelEvaluation then returns a number for a scalar, or the input vector augmented
 * with a quantile column for a vector.
 */
using Meta.Numerics.Statistics.Distributions;
using SMath.Manager;
using SMath.Math;
using System.Collections.Generic;

namespace StatisticalTools.QF
{
   public class FisherSnedecor
   {
      /// <summary>
      /// The descriptors and IsSupport share this name, so registration and matching cannot drift
      /// apart.
      /// </summary>
      public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("ICDF.F");

      public static SMath.Manager.TermInfo GetTermInfos_1()
      {
         return new SMath.Manager.TermInfo(
             SMathPrimitiveName,
             TermType.Function,
             "Returns the single degree of freedom Fisher-Snedecor F quantile function evaluated for \"1:variable\" probability values ∈[0;1].",
             FunctionSections.Advanced,
             true,
             new ArgumentInfo[] {
                 new ArgumentInfo(ArgumentSections.Any),
             }
         );
      }

      /// <summary>
      /// Three-argument form; the two degree-of-freedom arguments are declared numeric, while the
      /// probability may be a scalar or a vector.
      /// </summary>
      public static SMath.Manager.TermInfo GetTermInfos_3()
      {
         return new SMath.Manager.TermInfo(
             SMathPrimitiveName,
             TermType.Function,
             "Returns the single degree of freedom Fisher-Snedecor F quantile function evaluated for \"1:variable\" probability values ∈[0;1], \"2:number\" numerator and \"3:number\" denominator degrees of freedom.",
             FunctionSections.Advanced,
             true,
             new ArgumentInfo[] {
                 new ArgumentInfo(ArgumentSections.Any),
                 new ArgumentInfo(ArgumentSections.Numeric),
                 new ArgumentInfo(ArgumentSections.Numeric),
             }
         );
      }

      /// <summary>
      /// Only 1 or 3 arguments are claimed; there is no two-argument form, so a call with one
      /// degree of freedom is not taken.
      /// </summary>
      public static bool IsSupport(Term root)
      {
         if (root.Text == SMathPrimitiveName)
            if ((root.ArgsCount == 1) || (root.ArgsCount == 3))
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
         // Degrees of freedom stay doubles, so a fractional value such as 2.5 reaches
         // FisherDistribution unchanged; with one argument each is 1.
         double d1 = (root.ArgsCount == 3) ? Computation.NumericCalculation(args[1], ref store).obj.ToDouble() : 1;
         double d2 = (root.ArgsCount == 3) ? Computation.NumericCalculation(args[2], ref store).obj.ToDouble() : 1;
         FisherDistribution Distrib = new Meta.Numerics.Statistics.Distributions.FisherDistribution(d1, d2);

         Term[] vec = SharedFunctions.sys2mat(values);
         int NumOfElements = SharedFunctions.GetNumOfElements(vec);

         // With zero or fewer elements the first argument is treated as one number, and here p
         // must lie strictly between 0 and 1.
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
            // Seeding the result with the input vector makes it the first operand of the later
            // augment call.
            res.AddRange(vec);
            // Elements are indexed from 1 with the el function; one outside [0;1] gives the
            // scalar's error.
            for (int i = 1; i <= NumOfElements; i++)
            {
               terms.Clear();
               terms.AddRange(vec);
               // Postfix vec, i, el, eval computes eval(el(vec, i)), reducing each element to a
               // number before its range check.
               terms.Add(new Term(i.ToString(), TermType.Operand, 0));
               terms.Add(new Term(Functions.El, TermType.Function, 2));
               terms.Add(new Term(Functions.Eval, TermType.Function, 1));
               double p = Computation.NumericCalculation(terms.ToArray(), ref store).obj.ToDouble();
               if ((p < 0) | (p > 1)) throw new SMath.Manager.MathException(Errors.PValueMustBeInRange);
               SMath.Math.Numeric.TNumber num = (SMath.Math.Numeric.TNumber)Distrib.InverseLeftProbability(p);
               res.AddRange(num.obj.ToTerms());
            }

            // The n quantiles plus n and 1 form mat's n+2 arguments, giving an n×1 column that
            // augment joins to the inputs; eval then reduces the whole expression, and
            // Preprocessing returns the evaluated terms.
            res.Add(new Term(NumOfElements.ToString(), TermType.Operand, 0));
            res.Add(new Term("1", TermType.Operand, 0));
            res.Add(new Term(Functions.Mat, TermType.Function, NumOfElements + 2));
            res.Add(new Term(Functions.Augment, TermType.Function, 2));
            res.Add(new Term(Functions.Eval, TermType.Function, 1));
            result = Computation.Preprocessing(res.ToArray(), ref store);
         }

         // Always true; errors are raised as MathException rather than by returning false.
         return true;
      }
   }
}
