/*
 * Registers an SMath function for the exponential quantile −ln(1 − p)/rate, applied to a single
 * probability or a vector of probabilities; rate is 1 when only one argument is given. IsSupport
 * accepts one or two arguments, LowLevelEvaluation evaluates them and calls getQF, and getQF
 * builds the formula as a postfix term list for the store to evaluate. A probability of exactly 1
 * maps to ∞ instead of reaching ln(0).
 */
using System.Collections.Generic;
using SMath.Manager;
using SMath.Math;

namespace StatisticalTools.QF
{ 
    /// <summary>
    /// Definition of function ICDF.Exponential.
    /// The function has set of overloading, which defined by TermInfo and IsSupport data.
    /// </summary>
    public class Exponential
    {
        /// <summary>
        /// The function name used to indicate usage of primitive ICDF::Exponential in the input 
        /// </summary>
        public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("ICDF.Exponential");

	    public static TermInfo GetTermInfos_1()
        {
            return new TermInfo(SMathPrimitiveName, TermType.Function, "Returns the Standard Exponential quantile function (λ = 1) evaluated for \"1:variable\" probability values ∈[0;1].", FunctionSections.Scalar, true, new ArgumentInfo(ArgumentSections.Matrix));
        }

        public static TermInfo GetTermInfos_2()
        {
            return new TermInfo(SMathPrimitiveName, TermType.Function, "Returns the Exponential quantile function evaluated for \"1:variable\" probability values ∈[0;1], using assigned \"2:number\" rate parameter.", FunctionSections.Scalar, true, new ArgumentInfo(ArgumentSections.Matrix), new ArgumentInfo(ArgumentSections.NumberOrExpression));
        }

        public static bool IsSupport(Term root)
        {
            // Matches the primitive name with one or two arguments only.
            if (root.Text == SMathPrimitiveName){if (root.ArgsCount == 1 || root.ArgsCount == 2) {return true;}}return false;
        }

        public static bool LowLevelEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
        {
            Term[] values = Computation.Preprocessing(args[0], ref context);
            // The rate defaults to 1 when the second argument is absent, which gives the standard
            // form.
            Term[] rate = root.ArgsCount == 2 ? Computation.Preprocessing(args[1], ref context) : new Term[]{ new Term("1", TermType.Number, 0) };
            result = getQF(values, rate, context);
            return true;
        }
        
        /// <summary>
        /// Throws MathException when a variable-free rate evaluates to ≤ 0, or when a checked
        /// probability lies outside [0;1]. A rate that contains variables is not sign-checked.
        /// </summary>
        public static Term[] getQF(Term[] values, Term[] rate, Store store)
        {
            List<Term> words = new List<Term>();
            List<Term> frn = new List<Term>();
            Term M0 = new Term("0",TermType.Number, 0);
            Term M1 = new Term("1",TermType.Number, 0);
            
            // rate checker
            if (SharedFunctions.getArrayOfVariables(rate, store).Length == 0 && Computation.NumericCalculation(rate, ref store).obj.ToDouble() <= 0) {throw new MathException(Errors.ArgumentDomainError);} // error: rate of Exponential must be a positive Term
            
	        // 1) matrix as input (check if it is a number or a matrix)
            values = SharedFunctions.sys2mat(values);
            int size = SharedFunctions.GetNumOfElements(values);
	        // A size of 0 is a scalar and is range-checked numerically before the expression is
	        // built. A negative size skips that check and relies only on the outer if.
	        if (size <= 0){
		        // 1.1) scalar as input (m=0; check if it is a valid value)
		        if (size == 0){ // Scalar
			        double temp = Computation.NumericCalculation(values, ref store).obj.ToDouble();  // value to be checked
			        if (temp < 0 || temp > 1){ throw new MathException(Errors.Result_Argument); } // error: values must be ∈ [0;1]
		        }
		        // 1.2) matrix as input
		        words.AddRange(values);
		        // Builds if(p ≥ 0 & p ≤ 1, if(p ≡ 1, ∞, −(ln(1 − p)/rate)), 0) in postfix order.
		        // Example: p = 0.5 with rate = 2 gives ln(0.5)/2 ≈ −0.3466, which is negated to
		        // about 0.3466.
		        words.Add(M0);
		        words.Add(new Term("≥", TermType.Operation, 2));
		
		        words.AddRange(values);
		        words.Add(M1);
		        words.Add(new Term("≤", TermType.Operation, 2));
		
		        words.Add(new Term("&", TermType.Operation, 2));
		
                words.AddRange(values);
		        words.Add(M1);
		        // ≡ tests whether p is exactly 1, where 1 − p would be 0 and ln undefined, so that
		        // case returns ∞.
		        words.Add(new Term("≡", TermType.Operation, 2));

		        words.Add(new Term("∞", TermType.Number, 0));

                words.Add(M1);
                words.AddRange(values);
                words.Add(new Term("-", TermType.Operation, 2));
                words.Add(new Term(Functions.Ln, TermType.Function, 1));
                words.AddRange(rate);
                words.Add(new Term("/", TermType.Operation, 2));
                // This minus has a single operand, so it negates the quotient. Because ln(1 − p) ≤
                // 0 for p in [0;1), the result is non-negative.
                words.Add(new Term("-", TermType.Operation, 1));
                words.Add(new Term(Functions.If, TermType.Function, 3));
		   
                words.Add(M0);
                // The outer If returns 0 for probabilities outside [0;1].
                words.Add(new Term(Functions.If, TermType.Function, 3));
	        }
	        else{
		        // The input matrix is pushed first and later becomes Augment's first operand.
		        words.AddRange(values);
		        for(int i = 1; i <= size; i++){
                    Term[] ipos = TermsConverter.ToTerms(i.ToString());
			        frn.Clear();
			        frn.AddRange(values);
                    frn.AddRange(ipos);
			        frn.Add(new Term(Functions.El, TermType.Function, 2));
			        frn.Add(M1);
			        frn.Add(new Term("≤", TermType.Operation, 2));
			
			        frn.AddRange(values);
                    frn.AddRange(ipos);
			        frn.Add(new Term(Functions.El, TermType.Function, 2));
			        frn.Add(M0);
			        frn.Add(new Term("≥", TermType.Operation, 2));
			
			        frn.Add(new Term("&", TermType.Operation, 2));
			        frn.Add(new Term(Functions.Eval, TermType.Function, 1));  // ------ if true, then Eval
			        // Evaluates the range test for el(values, i), with i starting at 1. Any result
			        // other than the term 1 throws, so one bad element rejects the whole vector.
			        if (Computation.Preprocessing(frn.ToArray(), ref store)[0].ToString() == "1"){
				        // A per-element copy of the nested formula with p = el(values, i),
				        // including the ∞ case for exactly 1.
				        words.AddRange(values);
				        words.AddRange(ipos);
				        words.Add(new Term(Functions.El, TermType.Function, 2));
				        words.Add(M1);
				        words.Add(new Term("≡", TermType.Operation, 2));

				        words.Add(new Term("∞", TermType.Number, 0));

                        words.Add(M1);
                        words.AddRange(values);
				        words.AddRange(ipos);
				        words.Add(new Term(Functions.El, TermType.Function, 2));
                        words.Add(new Term("-", TermType.Operation, 2));
                        words.Add(new Term(Functions.Ln, TermType.Function, 1));
                        words.AddRange(rate);
                        words.Add(new Term("/", TermType.Operation, 2));
                        words.Add(new Term("-", TermType.Operation, 1));
                        words.Add(new Term(Functions.If, TermType.Function, 3));
			        }else{
				        throw new MathException(Errors.Result_Argument);
			        }
		        }
		        // The n quantiles form an n-by-1 matrix, and Augment places it to the right of the
		        // input matrix before Eval.
		        words.Add(new Term(size.ToString(), TermType.Number, 0));
		        words.Add(M1);
		        words.Add(new Term(Functions.Mat, TermType.Function, size + 2)); // number of elements inside the mat plus the size row and colum
		        words.Add(new Term(Functions.Augment, TermType.Function, 2));
		        words.Add(new Term(Functions.Eval, TermType.Function, 1));
	        }
            return Computation.Preprocessing(words.ToArray(), ref store);
        }
    }
}
