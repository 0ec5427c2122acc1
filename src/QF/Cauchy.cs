/*
 * Registers an SMath function that returns the Cauchy quantile, position + scale·tan(π·(p − 1/2)),
 * for a single probability or a vector of probabilities. IsSupport accepts one or three arguments.
 * LowLevelEvaluation evaluates those arguments, supplies position 0 and scale 1 for the
 * one-argument form, and passes everything to getQF. getQF computes no numbers itself. It builds
 * an SMath expression as a postfix list of terms, where operands come before the operation that
 * uses them, and has the store evaluate that expression.
 */
using System.Collections.Generic;
using SMath.Manager;
using SMath.Math;

namespace StatisticalTools.QF
{ 
    /// <summary>
    /// Definition of function ICDF.Cauchy.
    /// The function has set of overloading, which defined by TermInfo and IsSupport data.
    /// </summary>
    public class Cauchy
    {
        /// <summary>
        /// The function name used to indicate usage of primitive ICDF::Cauchy in the input 
        /// </summary>
        public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("ICDF.Cauchy");

        /// <summary>
        /// Describes the one-argument form, which LowLevelEvaluation completes with the standard
        /// parameters.
        /// </summary>
        public static TermInfo GetTermInfos_1()
        {
            return new TermInfo(SMathPrimitiveName, TermType.Function, "Returns the Standard Cauchy quantile function (null location parameter and unitary scale parameter) evaluated for \"1:variable\" probability values ∈[0;1].", FunctionSections.Scalar, true, new ArgumentInfo(ArgumentSections.Matrix));
        }

        public static TermInfo GetTermInfos_3()
        {
            return new TermInfo(SMathPrimitiveName, TermType.Function, "Returns the Cauchy quantile function evaluated for \"1:variable\" probability values ∈[0;1], using assigned \"2:number\" location parameter and the \"3:number\" scale parameter.", FunctionSections.Scalar, true, new ArgumentInfo(ArgumentSections.Matrix), new ArgumentInfo(ArgumentSections.NumberOrExpression), new ArgumentInfo(ArgumentSections.NumberOrExpression));
        }

        public static bool IsSupport(Term root)
        {
            // Only the exact primitive name with one or three arguments is matched, so a
            // two-argument call is left unmatched.
            if (root.Text == SMathPrimitiveName){if (root.ArgsCount == 1 || root.ArgsCount == 3) {return true;}}return false;
        }

        public static bool LowLevelEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
        {
            Term[] values = Computation.Preprocessing(args[0], ref context);
            // Without explicit parameters, position defaults to 0 and scale to 1, which gives the
            // standard distribution. args[1] and args[2] are read only when three arguments exist.
            Term[] position = root.ArgsCount == 3 ? Computation.Preprocessing(args[1], ref context) : new Term[]{ new Term("0", TermType.Number, 0) };
            Term[] scale = root.ArgsCount == 3 ? Computation.Preprocessing(args[2], ref context) : new Term[]{ new Term("1", TermType.Number, 0) };
            result = getQF(values, position, scale, context);
            return true;
        }
        
        /// <summary>
        /// Throws MathException for a variable-free scale that evaluates to ≤ 0, or for a checked
        /// probability outside [0;1]. A scale that contains variables skips the sign check.
        /// </summary>
        public static Term[] getQF(Term[] values, Term[] position, Term[] scale, Store store)
        {
            List<Term> words = new List<Term>();
            List<Term> frn = new List<Term>();
            // These constant terms are reused throughout the expression. Pi is the symbolic π
            // term, so SMath supplies its numeric value at evaluation.
            Term M0 = new Term("0",TermType.Number, 0);
            Term M1 = new Term("1",TermType.Number, 0);
            Term M2 = new Term("2",TermType.Number, 0);
            Term Pi = new Term("π", TermType.Number, 0);
            
            // scale checker
            if (SharedFunctions.getArrayOfVariables(scale, store).Length == 0 && Computation.NumericCalculation(scale, ref store).obj.ToDouble() <= 0) {throw new MathException(Errors.ArgumentDomainError);} // error: scale of Cauchy must be a positive Term
	        
	        // 1) matrix as input (check if it is a number or a matrix)
            values = SharedFunctions.sys2mat(values);
            // A size of 0 is treated as a scalar and range-checked numerically right away. A
            // negative size skips that check and relies only on the if built into the expression.
            int size = SharedFunctions.GetNumOfElements(values);
	        if (size <= 0){
		        // 1.1) scalar as input (m=0; check if it is a valid value)
		        if (size == 0){ // Scalar
			        double temp = Computation.NumericCalculation(values, ref store).obj.ToDouble();  // value to be checked
			        if (temp < 0 || temp > 1){ throw new MathException(Errors.Result_Argument); } // error: values must be ∈ [0;1]
		        }
		        // 1.2) matrix as input
		        words.AddRange(values);
		        // Builds if(p ≤ 1 & p ≥ 0, position + scale·tg(π·(p − 1/2)), 0) in postfix order,
		        // so p outside [0;1] yields 0. Example: p = 0.75 with the defaults gives π·0.25,
		        // whose tangent is 1, so the result is 1; p = 0.5 yields the position.
		        words.Add(M1);
		        words.Add(new Term("≤", TermType.Operation, 2));
		
		        words.AddRange(values);
		        words.Add(M0);
		        words.Add(new Term("≥", TermType.Operation, 2));
		
		        words.Add(new Term("&", TermType.Operation, 2));
		
		        words.AddRange(position);
		        words.AddRange(scale);
		
		        // Pi, then p − 1/2, then * form π·(p − 1/2). tg and the following * scale it, and
		        // + adds the position pushed first.
		        words.Add(Pi);
		
		        words.AddRange(values);
		        words.Add(M1);
		        words.Add(M2);
		        words.Add(new Term("/", TermType.Operation, 2));
		        words.Add(new Term("-", TermType.Operation, 2));
		        words.Add(new Term("*", TermType.Operation, 2));
		        words.Add(new Term(Functions.Tg, TermType.Function, 1));
		        words.Add(new Term("*", TermType.Operation, 2));
		        words.Add(new Term("+", TermType.Operation, 2));
		        words.Add(M0);
		        // If takes three operands: the condition, the quantile formula and the fallback 0.
		        words.Add(new Term(Functions.If, TermType.Function, 3));
	        }
	        else{
		        // The input matrix is pushed first, so it becomes the first operand of the Augment
		        // added after the loop.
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
			        // Each element is range-checked by evaluating el(values, i) ≤ 1 & el(values,
			        // i) ≥ 0, with indices starting at 1. A true result comes back as the term 1;
			        // any other result throws, so one bad element rejects the whole call.
			        if (Computation.Preprocessing(frn.ToArray(), ref store)[0].ToString() == "1"){
				        // Same formula as the scalar branch, with p replaced by el(values, i).
				        // Each pass adds one quantile's terms.
				        words.AddRange(position);
				        words.AddRange(scale);

				        words.Add(Pi);

				        words.AddRange(values);
				        words.AddRange(ipos);
				        words.Add(new Term(Functions.El, TermType.Function, 2));
				        words.Add(M1);
				        words.Add(M2);
				        words.Add(new Term("/", TermType.Operation, 2));
				        words.Add(new Term("-", TermType.Operation, 2));
				        words.Add(new Term("*", TermType.Operation, 2));
				        words.Add(new Term(Functions.Tg, TermType.Function, 1));
				        words.Add(new Term("*", TermType.Operation, 2));
				        words.Add(new Term("+", TermType.Operation, 2));
			        }else{
				        throw new MathException(Errors.Result_Argument);
			        }
		        }
		        // The n quantiles become an n-row, 1-column matrix. Augment then places that
		        // column beside the input matrix before Eval.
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
