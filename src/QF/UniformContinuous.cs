/*
 * Registers and evaluates the continuous uniform quantile function for SMath, mapping each
 * probability p to lower + p·(upper − lower). IsSupport requires exactly three arguments,
 * LowLevelEvaluation preprocesses each, and getQF builds a postfix term list that is evaluated
 * once at the end. When both bounds are free of variables and given in descending order they are
 * swapped first, so the interval may be entered either way round. Numeric scalar probabilities
 * outside [0, 1] throw OutOfRange; matrix input is checked per element, and the quantiles are
 * augmented onto the input as a column.
 */
using System;
using System.Collections.Generic;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;
using SMath.Math.Symbolic;

namespace StatisticalTools.QF
{
   public class UniformContinuous
   {
      /// <summary>
      /// Single descriptor: probability, lower bound and upper bound, with no defaults.
      /// </summary>
      public static TermInfo GetTermInfos()
      {
         return new TermInfo(SMathPrimitiveName, TermType.UserDefinedFunction,
            "Returns the Uniform Continuous quantile function evaluated for \"1:variable\" probability values ∈[0;1], inside the [\"2:number\",\"3:number\"] interval of values.",
            FunctionSections.Statistics, true,
            new[] {
               new ArgumentInfo(ArgumentSections.NonNegative) {},
               new ArgumentInfo(ArgumentSections.AnyNumber) {},
               new ArgumentInfo(ArgumentSections.AnyNumber) {},
               });
      }
      /// <summary>
      /// IsSupport only claims a call whose term text equals this name.
      /// </summary>
      public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("ICDF.Uniform");
      public static bool IsSupport(Term root)
      {
         // Exactly three arguments are required, since neither bound has a default.
         if(root.Text == SMathPrimitiveName && root.ArgsCount == 3)
            return true;
         return false;
      }
      public static bool LowLevelEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
      {
         Term[] prs  = Computation.Preprocessing(args[0], ref context);
         Term[] lBound = Computation.Preprocessing(args[1], ref context);
         Term[] uBound = Computation.Preprocessing(args[2], ref context);
         // Always true; range errors arrive as a MathException from getQF.
         result = getQF(prs, lBound, uBound, context);
         return true;
      }
      public static Term[] getQF(Term[] values, Term[] lowerBound, Term[] upperBound, Store store)
      {
         // terms accumulates the final postfix expression; elements holds the bound comparison
         // and, later, each element's range test.
         List<Term> terms = new List<Term>();
         List<Term> elements = new List<Term>();
         Term zero  = new Term("0", TermType.Number, 0);
         Term unity = new Term("1", TermType.Number, 0);
         // SANITIZED INPUTS
         // - =(!varExists) ? sorted(lBound, rBound) : bounds;
         // - values = FromSysToMat
         values = SharedFunctions.sys2mat(values);    // 1st input
         // LISTS OR SINGLE ELEMENTS
         int numOfElements = SharedFunctions.GetNumOfElements(values);                    // matrix? [rows * columns] : 1
         // Counts of variables found in each bound; the swap below happens only when both are
         // zero, so symbolic bounds are used in the order given.
         int numOfLowerBound = SharedFunctions.getArrayOfVariables(lowerBound, store).Length; // variables in ValueInit
         int numOfUpperBound = SharedFunctions.getArrayOfVariables(upperBound, store).Length; // variables in ValueEnd
         // "ARE BOUNDS ORDERED"
         // - {lBound > uBound}
         elements.Clear();
         elements.AddRange(lowerBound);
         elements.AddRange(upperBound);
         // Postfix for lowerBound > upperBound, wrapped in eval so that it reduces to 1 when true.
         elements.Add(new Term(">", TermType.Operator, 2));
         elements.Add(new Term(Functions.Eval, TermType.UserDefinedFunction, 1));
         // "value" > "value" ⇒ true
         if(numOfLowerBound == 0 && numOfUpperBound == 0 &&
            (Computation.Preprocessing(elements.ToArray(), ref store)[0]).ToString() == "1") {
            // swap bounds
            Term[] temp = lowerBound;
            // Swapping keeps the formula right for reversed input: bounds 10 and 2 with p = 0.25
            // become 2 and 10, giving 2 + 0.25·8 = 4.
            lowerBound = upperBound;
            upperBound = temp;
         } else { }
         // OPERATIONS
         if(numOfElements <= 0) {
            // - =(!varExists) ? {if (value.Calculate() < 0) || (value.Calculate() > 1), error};
            if(numOfElements == 0) {
               // Only an element count of exactly zero gets this numeric check; a negative count
               // builds the expression without it.
               double prValue = Computation.NumericCalculation(values, ref store).obj.ToDouble();
               if((prValue < 0) || (prValue > 1))
                  throw new MathException(Errors.OutOfRange);
               else { }
            } else { }
            // - {value ≤ 1}
            terms.AddRange(values);
            // The range test is rebuilt inside the expression, so a value not checked above still
            // yields 0 through the else branch of the if.
            terms.Add(unity);
            terms.Add(new Term("≤", TermType.Operator, 2));
            // - {value ≥ 0}
            terms.AddRange(values);
            terms.Add(zero);
            terms.Add(new Term("≥", TermType.Operator, 2));
            // - {... & ...}
            terms.Add(new Term("&", TermType.Operator, 2));
            // - {ValueInit + (ValueEnd - ValueInit) * Random}
            terms.AddRange(lowerBound);
            // lowerBound, p, upperBound, lowerBound, −, *, + is postfix for lowerBound +
            // p·(upperBound − lowerBound); p = 0 gives the lower bound and p = 1 the upper.
            terms.AddRange(values);
            terms.AddRange(upperBound);
            terms.AddRange(lowerBound);
            terms.Add(new Term("-", TermType.Operator, 2));
            terms.Add(new Term("*", TermType.Operator, 2));
            terms.Add(new Term("+", TermType.Operator, 2));
            // - {... If Else 0}
            terms.Add(zero);
            // if receives the & condition, the interpolated value and 0, in push order.
            terms.Add(new Term(Functions.If, TermType.UserDefinedFunction, 3));
         } else {
            // SCALAR/MATRIX COMPUTING
            terms.AddRange(values);
            // The input is pushed first so augment gets it as its first argument; each pass
            // appends one interpolation.
            for(int i = 1; i <= numOfElements; i++) {
               Term[] elementPosition = TermsConverter.ToTerms(i.ToString());
               elements.Clear();
               elements.AddRange(values);
               elements.AddRange(elementPosition);
               elements.Add(new Term(Functions.El, TermType.UserDefinedFunction, 2));
               elements.Add(unity);
               elements.Add(new Term("≤", TermType.Operator, 2));
               elements.AddRange(values);
               elements.AddRange(elementPosition);
               elements.Add(new Term(Functions.El, TermType.UserDefinedFunction, 2));
               elements.Add(zero);
               elements.Add(new Term("≥", TermType.Operator, 2));
               elements.Add(new Term("&", TermType.Operator, 2));
               elements.Add(new Term(Functions.Eval, TermType.UserDefinedFunction, 1));
               // The element's range test must evaluate to the text "1", otherwise OutOfRange is
               // thrown; unlike the single-value branch, no if with a 0 fallback is emitted here.
               if((Computation.Preprocessing(elements.ToArray(), ref store)[0]).ToString() == "1") {
                  // - {ValueInit + (ValueEnd - ValueInit) * "Random"}
                  terms.AddRange(lowerBound);
                  // el(values, i) takes the place of p in the same lower + p·(upper − lower) form.
                  terms.AddRange(values);
                  terms.AddRange(elementPosition);
                  terms.Add(new Term(Functions.El, TermType.UserDefinedFunction, 2));
                  terms.AddRange(upperBound);
                  terms.AddRange(lowerBound);
                  terms.Add(new Term("-", TermType.Operator, 2));
                  terms.Add(new Term("*", TermType.Operator, 2));
                  terms.Add(new Term("+", TermType.Operator, 2));
               } else throw new MathException(Errors.OutOfRange);
            }
            // - {SysToMatFromList(random)}
            terms.Add(new Term(numOfElements.ToString(), TermType.Number, 0));
            terms.Add(unity);
            // mat gets the n expressions plus n and 1, that is n + 2 arguments, and builds an
            // n-by-1 column.
            terms.Add(new Term(Functions.Mat, TermType.UserDefinedFunction, numOfElements + 2));
            terms.Add(new Term(Functions.Augment, TermType.UserDefinedFunction, 2));
            terms.Add(new Term(Functions.Eval, TermType.UserDefinedFunction, 1));
         }
         // Evaluates the assembled expression once and returns it.
         return Computation.Preprocessing(terms.ToArray(), ref store);
      }
   }
}
