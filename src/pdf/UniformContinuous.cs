/*
 * Registers a continuous uniform probability density function that takes an input and two bounds,
 * and evaluates it through the host math engine. LowLevelEvaluation evaluates all three arguments
 * and passes them to getPdf. getPdf swaps numeric bounds given in descending order, then builds a
 * postfix expression. A single value yields the density directly. An input with elements yields an
 * n-by-2 matrix of each element beside its density, with each in-range test decided while the
 * expression is built.
 */
using System;
using System.Collections.Generic;

using SMath.Math;
using SMath.Manager;

using Meta.Numerics;
using Meta.Numerics.Functions;
using Meta.Numerics.Statistics;

using static StatisticalTools.SharedFunctions;

namespace StatisticalTools.pdf
{
    public class UniformContinuous
    {

	public static string SMathPrimitiveName = setPrimitiveName("pdf.Uniform");


        public static TermInfo GetTermInfos()
        {
            return new TermInfo(
            SMathPrimitiveName,
            TermType.Function,
            "Returns the Uniform Continuous pdf evaluated in \"1:variable\" points, inside the [\"2:number\",\"3:number\"] interval of values.",
            FunctionSections.Statistics,
            true,
            new ArgumentInfo(ArgumentSections.Variable),
	    new ArgumentInfo(ArgumentSections.Number),
	    new ArgumentInfo(ArgumentSections.Number));
        }



	public static Boolean IsSupport(Term root)
	{
	// Only the three-argument form is claimed, matching the single registered description.
	if( root.Text == SMathPrimitiveName && root.ArgsCount == 3) {
				return true;
	    }
	return false;
	}



	public static Boolean LowLevelEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
            {
            // All three arguments are evaluated in the current context before use.
            Term[] _pdfVar      = Computation.Preprocessing(args[0], ref context);
	    Term[] _lowerBound  = Computation.Preprocessing(args[1], ref context);
	    Term[] _upperBound  = Computation.Preprocessing(args[2], ref context);

	    result              = getPdf(_pdfVar, _lowerBound, _upperBound, context);

	    return true;
	    }



        #region Calculation of the probability density function

        /// <summary>
        /// Returns a Term[] array representing the evaluation of the UniformContinuous pdf for each element within the given input.
        /// </summary>
        public static Term[] getPdf(Term[] values, Term[] lowerBound, Term[] upperBound, Store store)
	{
	    List<Term> form             = new List<Term>();
	    // form holds small test expressions evaluated on the spot, while vec accumulates the
	    // expression that is returned.
	    List<Term> vec              = new List<Term>();
	    Term _zero                  = new Term("0", TermType.Number);
	    Term _one                   = new Term("1", TermType.Number);

	    values                      = sys2mat(values);

	    Int32 n                     = GetNumOfElements(values);

	    Int32 lowerBoundVariables   = getArrayOfVariables(lowerBound, store).Length;
	    Int32 upperBoundVariables   = getArrayOfVariables(upperBound, store).Length;

	    form.Clear();
	    form.AddRange(lowerBound);
	    form.AddRange(upperBound);
	    form.Add(new Term(">", TermType.Operator, 2));
	    form.Add(new Term(Functions.Eval, TermType.Function, 1));
		
	    // Bounds are swapped only when neither contains unresolved variables and lower > upper
	    // evaluates to 1; symbolic bounds keep the order given. For example, bounds 4 and 2 become
	    // 2 and 4.
	    if( lowerBoundVariables == 0 && upperBoundVariables == 0 && Computation.Preprocessing(form.ToArray(), ref store)[0].ToString() == "1" )
		{
		Term[] temp             = lowerBound;
		lowerBound              = upperBound;
		upperBound              = temp;
		}

	    if (n <= 0)
	    {
	    // Postfix form of (x ≥ a & x ≤ b)·1/(b − a), where the combined comparison gives 1 inside
	    // the interval and 0 outside.
	    vec.AddRange(values);
	    vec.AddRange(lowerBound);
	    vec.Add(new Term("≥", TermType.Operator, 2));

	    vec.AddRange(values);
	    vec.AddRange(upperBound);
	    vec.Add(new Term("≤", TermType.Operator, 2));

	    vec.Add(new Term("&", TermType.Operator, 2));
	    vec.Add(_one);
	    vec.AddRange(upperBound);
	    vec.AddRange(lowerBound);
	    vec.Add(new Term("-", TermType.Operator, 2));
	    vec.Add(new Term("/", TermType.Operator, 2));
	    vec.Add(new Term("*", TermType.Operator, 2));

	    }
	    else
	    {
	    // The input goes first as the left column for Augment, followed by the shared factor 1/(b
	    // − a) that later multiplies the indicator column.
	    vec.AddRange(values);
	    vec.Add(_one);
	    vec.AddRange(upperBound);
	    vec.AddRange(lowerBound);
	    vec.Add(new Term("-", TermType.Operator, 2));
	    vec.Add(new Term("/", TermType.Operator, 2));
	    for (int j = 1; j <= n; j++)
	    {
		Term[] element_Of_X     = TermsConverter.ToTerms(j.ToString());

	    	form.Clear();
	    	form.AddRange(values);
	    	form.AddRange(element_Of_X);
	    	form.Add(new Term(Functions.El, TermType.Function, 2));
	    	form.AddRange(lowerBound);
	    	form.Add(new Term("≥", TermType.Operator, 2));

	    	form.AddRange(values);
	    	form.AddRange(element_Of_X);
	    	form.Add(new Term(Functions.El, TermType.Function, 2));
	    	form.AddRange(upperBound);
	    	form.Add(new Term("≤", TermType.Operator, 2));

	    	form.Add(new Term("&", TermType.Operator, 2));

	    	form.Add(new Term(Functions.Eval, TermType.Function, 1));
	    
		// Each element's range test is evaluated now and stored as a literal 1 or 0; any other
		// result, including a symbolic one, counts as 0. With bounds 2 and 4, inputs 3 and 5 give
		// 1 and 0.
		if(Computation.Preprocessing(form.ToArray(), ref store)[0].ToString() == "1")
		    {vec.Add(_one);}
		else
		    {vec.Add(_zero);}

	    }

		// The indicators become an n-by-1 column, which is scaled by 1/(b − a) and augmented with
		// the input. The example above yields densities 0.5 and 0.
		vec.Add(new Term(n.ToString(), TermType.Number));
		vec.Add(_one);
		vec.Add(new Term(Functions.Mat, TermType.Function, n + 2));
		vec.Add(new Term("*", TermType.Operator, 2));
		vec.Add(new Term(Functions.Augment, TermType.Function, 2));
		vec.Add(new Term(Functions.Eval, TermType.Function, 1));

	    }

            return Computation.Preprocessing(vec.ToArray(), ref store);
	}


        #endregion
    }
}
