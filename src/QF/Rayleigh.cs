/*
 * Registers and evaluates the Rayleigh quantile function for SMath, taking a probability (scalar
 * or matrix) and an optional scale that is passed as stdDev and defaults to 1. IsSupport accepts
 * one or two arguments, LowLevelEvaluation preprocesses them, and getQF assembles a postfix term
 * list that is preprocessed once before returning. Each probability p maps to √(−ln(1 − p)·2·σ²),
 * wrapped in an if that yields ∞ when p equals 1 instead of the logarithm branch. Matrix input is
 * range-checked per element, and the quantiles are augmented onto the input as a column.
 */
using System.Collections.Generic;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;
using SMath.Math.Symbolic;

namespace StatisticalTools.QF
{
   public class Rayleigh
   {
      /// <summary>
      /// Descriptor for the one-argument form, evaluated with σ = 1.
      /// </summary>
      public static TermInfo GetTermInfos_1()
      {
         return new TermInfo(SMathPrimitiveName, TermType.UserDefinedFunction,
            "Returns the Standard Rayleigh quantile function (σ = 1) evaluated for \"1:variable\" probability values ∈[0;1].",
            FunctionSections.Statistics, true,
            new[] {
               new ArgumentInfo(ArgumentSections.NonNegative) {}
            });
      }
      /// <summary>
      /// Descriptor for the two-argument form, where the second argument is the scale handed to
      /// getQF as stdDev.
      /// </summary>
      public static TermInfo GetTermInfos_2()
      {
         return new TermInfo(SMathPrimitiveName, TermType.UserDefinedFunction,
            "Returns the Rayleigh quantile function evaluated for \"1:variable\" probability values ∈[0;1], using assigned \"2:number\" as standard deviation.",
            FunctionSections.Statistics, true,
            new[] {
               new ArgumentInfo(ArgumentSections.NonNegative) {},
               new ArgumentInfo(ArgumentSections.AnyNumber) {}
               });
      }
      /// <summary>
      /// Both descriptors publish this name, and IsSupport compares the term text against it.
      /// </summary>
      public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("ICDF.Rayleigh");
      public static bool IsSupport(Term root)
      {
         // Only one or two arguments are accepted; any other count, or another name, falls through
         // to false.
         if(root.Text == SMathPrimitiveName)
            if(root.ArgsCount == 1 || root.ArgsCount == 2)
               return true;
         return false;
      }
      public static bool LowLevelEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
      {
         Term[] prs  = Computation.Preprocessing(args[0], ref context);
         // The scale is read only when there are exactly two arguments; otherwise the literal 1 is
         // used.
         Term[] stdD = root.ArgsCount == 2 ? Computation.Preprocessing(args[1], ref context) : new [] { new Term("1", TermType.Number, 0)};
         // Returns true unconditionally; bad input is reported by the MathException that getQF
         // throws.
         result = getQF(prs, stdD, context);
         return true;
      }
      public static Term[] getQF(Term[] values, Term[] stdDev, Store store)
      {
         // Builds one postfix expression in terms and evaluates it at the end. A variable-free
         // scale must be strictly positive, so zero or a negative value throws BadValue, while a
         // scale containing variables is not checked.
         List<Term> terms = new List<Term>();
         List<Term> elements = new List<Term>();
         Term zero  = new Term("0", TermType.Number, 0);
         Term unity = new Term("1", TermType.Number, 0);
         Term two   = new Term("2", TermType.Number, 0);
         // SANITIZED INPUTS
         Term[] standardDeviation = stdDev;
         // - =(!varExists) ? {if (value.Calculate() ≤ 0), error}
         if(SharedFunctions.getArrayOfVariables(standardDeviation, store).Length == 0 &&
            Computation.NumericCalculation(standardDeviation, ref store).obj.ToDouble() <= 0)
            throw new MathException(Errors.BadValue);
         // CONVERSION OF SYSTEMS (VECTORS) & MATRIXES INTO LISTS;
         // - values = FromSysToMat
         values = SharedFunctions.sys2mat(values);
         // LISTS OR SINGLE ELEMENTS
         int numOfElements = SharedFunctions.GetNumOfElements(values); // matrix? [rows * columns] : 1
         // OPERATIONS
         if(numOfElements <= 0) {
            // - =(!varExists) ? {if (value.Calculate() < 0) || (value.Calculate() > 1), error};
            if(numOfElements == 0) {
               // Reached only for an element count of exactly zero; a negative count skips this
               // check. A numeric p outside [0, 1] throws OutOfRange.
               double prValue = Computation.NumericCalculation(values, ref store).obj.ToDouble();
               if((prValue < 0) || (prValue > 1))
                  throw new MathException(Errors.OutOfRange);
               else { }
            } else { }
            // - {value ≡ 1}
            terms.AddRange(values);
            // value ≡ 1 becomes the condition of the if pushed at the end; its true branch is the
            // ∞ term that follows.
            terms.Add(unity);
            terms.Add(new Term("≡", TermType.Operator, 2));
            // - {(value ≡ 1 ? +Infinite | ...)}
            terms.Add(new Term("∞", TermType.Number, 0));
            // 1, p, − gives 1 − p; ln and then unary minus give −ln(1 − p), which is non-negative
            // for p in [0, 1).
            terms.Add(unity);
            terms.AddRange(values);
            terms.Add(new Term("-", TermType.Operator, 2));
            terms.Add(new Term(Functions.Ln, TermType.UserDefinedFunction, 1));
            terms.Add(new Term("-", TermType.Operator, 1));
            terms.Add(two);
            // This is then multiplied by 2 and by σ² (stdDev, 2, ^) and square-rooted: with p =
            // 0.5 and σ = 1, −ln(0.5) ≈ 0.693, times 2 is ≈ 1.386, and √1.386 ≈ 1.177.
            terms.Add(new Term("*", TermType.Operator, 2));
            terms.AddRange(stdDev);
            terms.Add(two);
            terms.Add(new Term("^", TermType.Operator, 2));
            terms.Add(new Term("*", TermType.Operator, 2));
            terms.Add(new Term(Functions.Sqrt, TermType.UserDefinedFunction, 1));
            // if takes its three arguments in the order they were pushed: the ≡ condition, ∞, and
            // the square-root expression.
            terms.Add(new Term(Functions.If, TermType.UserDefinedFunction, 3));
         } else {
            // SCALAR/MATRIX COMPUTING
            terms.AddRange(values);
            // The input matrix was pushed first so augment later receives it as its first
            // argument; each pass adds one conditional quantile.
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
               // Requires (el ≤ 1) & (el ≥ 0) to evaluate to the text "1"; an out-of-range or
               // non-reducing element aborts the whole call with OutOfRange.
               if((Computation.Preprocessing(elements.ToArray(), ref store)[0]).ToString() == "1") {
                  // - {value ≡ 1}
                  terms.AddRange(values);
                  // Same expression as the single-value branch, with el(values, i) wherever p
                  // appeared, including the ≡ 1 test.
                  terms.AddRange(elementPosition);
                  terms.Add(new Term(Functions.El, TermType.UserDefinedFunction, 2));
                  terms.Add(unity);
                  terms.Add(new Term("≡", TermType.Operator, 2));
                  // - {(value ≡ 1 ? +Infinite | ...)}
                  terms.Add(new Term("∞", TermType.Number, 0));
                  terms.Add(unity);
                  terms.AddRange(values);
                  terms.AddRange(elementPosition);
                  terms.Add(new Term(Functions.El, TermType.UserDefinedFunction, 2));
                  terms.Add(new Term("-", TermType.Operator, 2));
                  terms.Add(new Term(Functions.Ln, TermType.UserDefinedFunction, 1));
                  terms.Add(new Term("-", TermType.Operator, 1));
                  terms.Add(two);
                  terms.Add(new Term("*", TermType.Operator, 2));
                  terms.AddRange(stdDev);
                  terms.Add(two);
                  terms.Add(new Term("^", TermType.Operator, 2));
                  terms.Add(new Term("*", TermType.Operator, 2));
                  terms.Add(new Term(Functions.Sqrt, TermType.UserDefinedFunction, 1));
                  terms.Add(new Term(Functions.If, TermType.UserDefinedFunction, 3));
               } else throw new MathException(Errors.OutOfRange);
            }
            // - {SysToMatFromList(random)}
            terms.Add(new Term(numOfElements.ToString(), TermType.Number, 0));
            terms.Add(unity);
            // The n element expressions plus n and 1 give mat its n + 2 arguments, producing an
            // n-by-1 column of quantiles.
            terms.Add(new Term(Functions.Mat, TermType.UserDefinedFunction, numOfElements + 2));
            // augment places that column beside the original input before the final eval.
            terms.Add(new Term(Functions.Augment, TermType.UserDefinedFunction, 2));
            terms.Add(new Term(Functions.Eval, TermType.UserDefinedFunction, 1));
         }
         // The whole list is evaluated once here, after both branches have finished pushing terms.
         return Computation.Preprocessing(terms.ToArray(), ref store);
      }
   }
}
