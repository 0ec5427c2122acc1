/*
 * Registers and evaluates the normal-distribution quantile function for SMath, taking a
 * probability (scalar or matrix) plus an optional mean and standard deviation. IsSupport accepts
 * the name with one to three arguments. LowLevelEvaluation preprocesses each argument and fills in
 * mean 0 and standard deviation 1 when they are missing. getQF builds the result as a postfix term
 * list that is preprocessed once at the end, mapping each probability p to mean +
 * stdDev·√2·erfinv(2p − 1), with the inverse error function taken from Tools.InverseErrorFunction.
 * Matrix input is checked element by element, and the quantiles are returned as a column augmented
 * onto the input.
 */
using System.Collections.Generic;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;
using SMath.Math.Symbolic;

namespace StatisticalTools.QF
{
   public class Normal
   {
      /// <summary>
      /// Descriptor for the one-argument form; evaluation supplies mean 0 and standard deviation 1
      /// for it.
      /// </summary>
      public static TermInfo GetTermInfos_1()
      {
         return new TermInfo(SMathPrimitiveName, TermType.UserDefinedFunction,
            "Returns the Standard Normal quantile function (null mean and unitary standard deviation) evaluated for \"1:variable\" probability values ∈[0;1].",
            FunctionSections.Statistics, true,
            new[] {
               new ArgumentInfo(ArgumentSections.NonNegative) {},
               });
      }
      /// <summary>
      /// Descriptor for the two-argument form, where the second argument is the mean and the
      /// standard deviation defaults to 1.
      /// </summary>
      public static TermInfo GetTermInfos_2()
      {
         return new TermInfo(SMathPrimitiveName, TermType.UserDefinedFunction,
            "Returns the Normal quantile function evaluated for \"1:variable\" probability values ∈[0;1], using assigned \"2:number\" mean and unitary standard deviation.",
            FunctionSections.Statistics, true,
            new[] {
               new ArgumentInfo(ArgumentSections.NonNegative) {},
               new ArgumentInfo(ArgumentSections.AnyNumber) {}
               });
      }
      /// <summary>
      /// Descriptor for the full three-argument form: probability, mean, standard deviation.
      /// </summary>
      public static TermInfo GetTermInfos_3()
      {
         return new TermInfo(SMathPrimitiveName, TermType.UserDefinedFunction,
            "Returns the Normal quantile function evaluated for \"1:variable\" probability values, using assigned \"2:number\" mean and \"3:number\" as standard deviation.",
            FunctionSections.Statistics, true,
            new[] {
               new ArgumentInfo(ArgumentSections.NonNegative) {},
               new ArgumentInfo(ArgumentSections.AnyNumber) {},
               new ArgumentInfo(ArgumentSections.AnyNumber) {}
               });
      }
      /// <summary>
      /// All three descriptors publish this same name, and IsSupport only claims a term whose text
      /// equals it.
      /// </summary>
      public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("ICDF.Normal");
      public static bool IsSupport(Term root)
      {
         // One to three arguments are accepted, matching the three descriptors above; any other
         // count or name returns false.
         if(root.Text == SMathPrimitiveName && root.ArgsCount >= 1 && root.ArgsCount <= 3)
            return true;
         return false;
      }
      public static bool LowLevelEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
      {
         Term[] prs  = Computation.Preprocessing(args[0], ref context);
         // A mean is taken whenever there are two or more arguments, but a standard deviation only
         // with exactly three, so ICDF.Normal(p, 5) means mean 5 with standard deviation 1.
         Term[] mean = root.ArgsCount >= 2 ? Computation.Preprocessing(args[1], ref context) : new [] { new Term("0", TermType.Number, 0)};
         Term[] stdD = root.ArgsCount == 3 ? Computation.Preprocessing(args[2], ref context) : new [] { new Term("1", TermType.Number, 0)};
         // Always reports success; invalid input surfaces as a MathException thrown from getQF.
         result = getQF(prs, mean, stdD, context);
         return true;
      }
      // UsedInThe: Unipolar Two-Parameters Normal Quantile Function
      public static Term[] getQF(Term[] values, Term[] mean, Term[] stdDev, Store store)
      {
         // terms collects the final postfix expression, evaluated only at the end, while elements
         // is scratch space for sub-expressions evaluated immediately (2p − 1 and each range
         // test). Before any of this, a standard deviation free of variables is checked: only a
         // negative value throws BadValue, so zero passes, and one containing variables is not
         // checked at all.
         List<Term> terms = new List<Term>();
         List<Term> elements = new List<Term>();
         Term zero  = new Term("0", TermType.Number, 0);
         Term unity = new Term("1", TermType.Number, 0);
         Term two   = new Term("2", TermType.Number, 0);
         // SANITIZED INPUTS
         Term[] standardDeviation = stdDev;
         // - =(!varExists) ? {if (value.Calculate() < 0), error}
         if(SharedFunctions.getArrayOfVariables(standardDeviation, store).Length == 0 &&
            Computation.NumericCalculation(standardDeviation, ref store).obj.ToDouble() < 0)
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
               // Reached only when the element count is exactly zero; a negative count skips this
               // numeric check and goes straight to building the expression. A numeric p outside
               // [0, 1] throws OutOfRange.
               double prValue = Computation.NumericCalculation(values, ref store).obj.ToDouble();
               if((prValue < 0) || (prValue > 1))
                  throw new MathException(Errors.OutOfRange);
               else { }
            } else { }
            // - {2 * value - 1}
            elements.AddRange(values);
            // Postfix for values·2 − 1: p = 0.975 gives 0.95, and p = 0.5 gives 0, whose inverse
            // error function is 0, so the result reduces to the mean.
            elements.Add(two);
            elements.Add(new Term("*", TermType.Operator, 2));
               elements.Add(unity);
               elements.Add(new Term("-", TermType.Operator, 2));
            // 2p − 1 is evaluated now so that getInverseErrorFunction receives an already
            // preprocessed argument.
            values = Computation.Preprocessing(elements.ToArray(), ref store);
            // - {...mean + √2 * stdDev * erfinv... & (=(!varExists) ? 0 | ...)}
            terms.AddRange(mean);
            // mean, stdDev, 2, √, * leaves the mean beneath stdDev·√2; the inverse error function
            // result is then multiplied in and the final + adds the mean.
            terms.AddRange(stdDev);
            terms.Add(two);
            terms.Add(new Term(Functions.Sqrt, TermType.UserDefinedFunction, 1));
            terms.Add(new Term("*", TermType.Operator, 2));
            // For p = 0.975 with mean 0 and standard deviation 1, erfinv(0.95) ≈ 1.386, and
            // 1.386·√2 ≈ 1.96.
            terms.AddRange(Tools.InverseErrorFunction.getInverseErrorFunction(values, ref store));   // referred as new variable
            terms.Add(new Term("*", TermType.Operator, 2));
            terms.Add(new Term("+", TermType.Operator, 2));
         } else {
            // SCALAR/MATRIX COMPUTING
            terms.AddRange(values);
            // The input matrix was pushed first so it becomes the first argument of augment; each
            // pass then appends one quantile expression, in element order.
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
               // The test (el ≤ 1) & (el ≥ 0) must evaluate to exactly the text "1"; an element
               // outside [0, 1], or one that does not reduce to a number, throws OutOfRange and
               // the whole call returns nothing.
               if((Computation.Preprocessing(elements.ToArray(), ref store)[0]).ToString() == "1") {
                  // - {2 * value - 1}
                  elements.Clear();
                  elements.AddRange(values);
                  elements.AddRange(elementPosition);
                  elements.Add(new Term(Functions.El, TermType.UserDefinedFunction, 2));
                  elements.Add(two);
                  elements.Add(new Term("*", TermType.Operator, 2));
                  elements.Add(unity);
                  elements.Add(new Term("-", TermType.Operator, 2));
                  // Same 2p − 1 step as the single-value branch, applied to the element at
                  // position i.
                  Term[] newValues = Computation.Preprocessing(elements.ToArray(), ref store);
                  // - {...mean + √2 * stdDev * erfinv... & (=(!varExists) ? 0 | ...)}
                  terms.AddRange(mean);
                  terms.AddRange(stdDev);
                  terms.Add(two);
                  terms.Add(new Term(Functions.Sqrt, TermType.UserDefinedFunction, 1));
                  terms.Add(new Term("*", TermType.Operator, 2));
                  terms.AddRange(Tools.InverseErrorFunction.getInverseErrorFunction(newValues, ref store));   // referred as "value" --> new variable
                  terms.Add(new Term("*", TermType.Operator, 2));
                  terms.Add(new Term("+", TermType.Operator, 2));
               } else throw new MathException(Errors.OutOfRange);
            }
            // - {SysToMatFromList(random)}
            terms.Add(new Term(numOfElements.ToString(), TermType.Number, 0));
            // After the n quantile expressions come n and 1, so mat receives n + 2 arguments and
            // builds an n-by-1 column; three elements give a 3-by-1 column.
            terms.Add(unity);
            terms.Add(new Term(Functions.Mat, TermType.UserDefinedFunction, numOfElements + 2));
            // augment joins the original input and this column, so the probabilities come back
            // beside their quantiles.
            terms.Add(new Term(Functions.Augment, TermType.UserDefinedFunction, 2));
            terms.Add(new Term(Functions.Eval, TermType.UserDefinedFunction, 1));
         }
         // Single evaluation of the whole assembled expression.
         return Computation.Preprocessing(terms.ToArray(), ref store);
      }
   }
}
