/*
 * Computes the Weibull quantile λ·ln(1/(1−p))^(1/k) by building an SMath expression rather than
 * calling a distribution library. LowLevelEvaluation preprocesses the probability, scale λ and
 * shape k, with λ and k set to 1 when only the probability is given, and passes them to getQF.
 * getQF rejects a numeric λ or k that isn't positive. It then builds one nested if for a
 * non-vector argument, or one if per element for a vector, and evaluates the result. Inside the
 * range, p equal to 1 maps to ∞.
 */
using System.Collections.Generic;
using SMath.Manager;
using SMath.Math;

namespace StatisticalTools.QF
{
   public class Weibull
   {
      /// <summary>
      /// The descriptors and IsSupport read this same name.
      /// </summary>
      public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("ICDF.Weibull");

      public static SMath.Manager.TermInfo GetTermInfos_1()
      {
         return new SMath.Manager.TermInfo(
             SMathPrimitiveName,
             TermType.Function,
             "Returns the Standard Weibull quantile function (λ = 1 and k = 1) evaluated for \"1:variable\" probability values ∈[0;1].",
             FunctionSections.Advanced,
             true,
             new ArgumentInfo[] {
                 new ArgumentInfo(ArgumentSections.Any),
             }
         );
      }

      public static SMath.Manager.TermInfo GetTermInfos_3()
      {
         return new SMath.Manager.TermInfo(
             SMathPrimitiveName,
             TermType.Function,
             "Returns the Weibull quantile function evaluated for \"1:variable\" probability values ∈[0;1], using assigned \"2:number\" scale parameter and the \"3:number\" shape parameter.",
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
      /// Only 1 or 3 arguments are claimed; scale and shape must be given together.
      /// </summary>
      public static bool IsSupport(SMath.Manager.Term root)
      {
         if (root.Text == SMathPrimitiveName)
            if ((root.ArgsCount == 1) || (root.ArgsCount == 3))
               return true;
         return false;
      }

      public static bool LowLevelEvaluation(
          SMath.Manager.Term root,
          SMath.Manager.Term[][] args,
          ref SMath.Math.Store context,
          ref SMath.Manager.Term[] result)
      {
         Term[] values = Computation.Preprocessing(args[0], ref context);
         // Missing scale and shape become the literal term 1, so getQF always receives three
         // expressions.
         Term[] scale = (root.ArgsCount == 3) ? Computation.Preprocessing(args[1], ref context) : new Term[] { new Term("1", TermType.Operand, 0) };
         Term[] shape = (root.ArgsCount == 3) ? Computation.Preprocessing(args[2], ref context) : new Term[] { new Term("1", TermType.Operand, 0) };
         result = getQF(values, scale, shape, context);

         return true;
      }

      /// <summary>
      /// Returns evaluated terms. values may be a scalar or a vector, while scale and shape are
      /// inserted as expressions into the built formula. store is a by-value parameter, so a ref
      /// update inside this method changes only the local.
      /// </summary>
      public static Term[] getQF(Term[] values, Term[] scale, Term[] shape, Store store)
      {
         List<Term> terms = new List<Term>();
         List<Term> res = new List<Term>();
         Term zero = new Term("0", TermType.Operand, 0);
         Term one = new Term("1", TermType.Operand, 0);
         //Check if we got positive shape and scale parametrs
         if ((SharedFunctions.getArrayOfVariables(scale, store).Length == 0) && (Computation.NumericCalculation(scale, ref store).obj.ToDouble() <= 0))
            throw new SMath.Manager.MathException(Errors.BadArguments);
         // Shape gets the same check as scale: it is evaluated only when getArrayOfVariables finds
         // nothing in it, and 0 or less throws BadArguments; an expression with variables passes
         // unchecked.
         if ((SharedFunctions.getArrayOfVariables(shape, store).Length == 0) && (Computation.NumericCalculation(shape, ref store).obj.ToDouble() <= 0))
            throw new SMath.Manager.MathException(Errors.BadArguments);

         values = SharedFunctions.sys2mat(values);
         int NumOfElements = SharedFunctions.GetNumOfElements(values);
         // Non-vector path; only a count of exactly zero is range-checked numerically, and both
         // ends 0 and 1 pass that check.
         if (NumOfElements <= 0)
         {
            if (NumOfElements == 0)
            {
               double p = Computation.NumericCalculation(values, ref store).obj.ToDouble();
               if ((p < 0) | (p > 1)) throw new SMath.Manager.MathException(Errors.PValueMustBeInRange);
            }
            // Postfix build of if(0≤p≤1, if(p≡1, ∞, λ·ln(1/(1−p))^(1/k)), 0): the two comparisons
            // joined by & form the outer condition, and each If consumes the three operands before
            // it.
            res.AddRange(values);
            res.Add(one);
            res.Add(new Term("≤", TermType.Operator, 2));
            res.AddRange(values);
            res.Add(zero); //Add 0
            res.Add(new Term("≥", TermType.Operator, 2));
            res.Add(new Term("&", TermType.Operator, 2));

            res.AddRange(values);
            res.Add(one);       //Add 1
            res.Add(new Term("≡", TermType.Operator, 2));
            // p ≡ 1 selects ∞ instead of evaluating 1/(1−1).
            res.Add(new Term("∞", TermType.Operand, 0));
            res.AddRange(scale);
            res.Add(one);
            res.Add(one);       //Add 1
            res.AddRange(values);           //Reads all values
            res.Add(new Term("-", TermType.Operator, 2));
            res.Add(new Term("/", TermType.Operator, 2));
            // Example with λ = 2, k = 2 and p = 0.5: 1/(1−0.5) = 2, ln 2 ≈ 0.693, and 0.693^(1/2)
            // ≈ 0.833, so 2·0.833 gives about 1.665.
            res.Add(new Term(Functions.Ln, TermType.Function, 1));
            res.Add(one);
            res.AddRange(shape);
            res.Add(new Term("/", TermType.Operator, 2));
            res.Add(new Term("^", TermType.Operator, 2));
            res.Add(new Term("*", TermType.Operator, 2));


            res.Add(new Term(Functions.If, TermType.Function, 3)); //Core pseudo-If: IF values within the domain
            // A zero count has already thrown for p outside [0;1], so this else value of 0 can
            // matter only on the negative-count path.
            res.Add(zero);       //ELSE zero
            res.Add(new Term(Functions.If, TermType.Function, 3));
         }
         else
         {
            // Seeded with the input vector, which becomes the first column after augment.
            res.AddRange(values);
            for (int i = 1; i <= NumOfElements; i++)
            {
               // The index is parsed into terms once and reused in both the range check and the
               // quantile expression.
               Term[] index = TermsConverter.ToTerms(i.ToString());
               terms.Clear();
               terms.AddRange(values);
               terms.AddRange(index);
               terms.Add(new Term(Functions.El, TermType.Function, 2));
               terms.Add(one);
               terms.Add(new Term("≤", TermType.Operator, 2));
               terms.AddRange(values);
               terms.AddRange(index);
               terms.Add(new Term(Functions.El, TermType.Function, 2));
               terms.Add(zero);
               terms.Add(new Term("≥", TermType.Operator, 2));
               terms.Add(new Term("&", TermType.Operator, 2));
               terms.Add(new Term(Functions.Eval, TermType.Function, 1));
               // Only the first result term is compared with "1". Any other outcome throws,
               // including a condition that doesn't reduce to 1, so every element must evaluate
               // inside [0;1].
               if (Computation.Preprocessing(terms.ToArray(), ref store)[0].ToString() == "1")
               {
                  // Per element this builds if(el(p,i)≡1, ∞, λ·ln(1/(1−el(p,i)))^(1/k)); no outer
                  // if is needed because the element has already passed the range check.
                  res.AddRange(values);
                  res.AddRange(index);
                  res.Add(new Term(Functions.El, TermType.Function, 2));
                  res.Add(one);
                  res.Add(new Term("≡", TermType.Operator, 2));
                  res.Add(new Term("∞", TermType.Operand, 0));
                  res.AddRange(scale);
                  res.Add(one);
                  res.Add(one);
                  res.AddRange(values);
                  res.AddRange(index);
                  res.Add(new Term(Functions.El, TermType.Function, 2));
                  res.Add(new Term("-", TermType.Operator, 2));
                  res.Add(new Term("/", TermType.Operator, 2));
                  res.Add(new Term(Functions.Ln, TermType.Function, 1));
                  res.Add(one);
                  res.AddRange(shape);
                  res.Add(new Term("/", TermType.Operator, 2));
                  res.Add(new Term("^", TermType.Operator, 2));
                  res.Add(new Term("*", TermType.Operator, 2));
                  res.Add(new Term(Functions.If, TermType.Function, 3));
               }
               else
               {
                  throw new SMath.Manager.MathException(Errors.PValueMustBeInRange);
               }
            }

            // n element expressions plus n and 1 form an n×1 column through mat, augment places it
            // beside the inputs, and eval reduces the whole expression.
            res.Add(new Term(NumOfElements.ToString(), TermType.Operand, 0));
            res.Add(one);
            res.Add(new Term(Functions.Mat, TermType.Function, NumOfElements + 2));
            res.Add(new Term(Functions.Augment, TermType.Function, 2));
            res.Add(new Term(Functions.Eval, TermType.Function, 1));
         }

         // Both paths are evaluated here, so callers receive computed terms rather than the built
         // expression.
         return Computation.Preprocessing(res.ToArray(), ref store);
      }

   }
}
