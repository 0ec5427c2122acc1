/*
 * Registers a Rayleigh probability density function with the host math engine and evaluates it by
 * building a postfix term expression that the engine then computes. IsSupport matches a call by
 * name and by having one or two arguments. LowLevelEvaluation evaluates those arguments, supplies
 * a scale of 1 when only one is given, and hands them to getPdf. For a single value, getPdf
 * returns the density. For an input with elements, it returns an n-by-2 matrix pairing each
 * element with its density.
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
    public class Rayleigh
    {

	/// <summary>
	/// Shared by both term descriptions and by IsSupport, so the one- and two-argument forms
	/// resolve to the same function name.
	/// </summary>
	public static string SMathPrimitiveName = setPrimitiveName("pdf.Rayleigh");


        public static TermInfo GetTermInfos_1()
        {
            return new TermInfo(
            SMathPrimitiveName,
            TermType.Function,
            "Returns the Standard Rayleigh pdf (σ = 1) evaluated in \"1:variable\" points.",
            FunctionSections.Statistics,
            true,
            new ArgumentInfo(ArgumentSections.Variable));
        }



	public static TermInfo GetTermInfos_2()
        {
            return new TermInfo(
            SMathPrimitiveName,
            TermType.Function,
            "Returns the Rayleigh pdf evaluated in \"1:variable\" points, using assigned \"2:number\" as standard deviation.",
            FunctionSections.Statistics,
            true,
            new ArgumentInfo(ArgumentSections.Variable),
            new ArgumentInfo(ArgumentSections.Number));
        }



	public static Boolean IsSupport(Term root)
	{
	if( root.Text == SMathPrimitiveName ){
		// Only these two arities are claimed, matching the two registered descriptions.
		if( root.ArgsCount == 1 || root.ArgsCount == 2 ) {
				return true;
			}
		}
	return false;
	}



	public static Boolean LowLevelEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
            {
            // Arguments are evaluated in the current context first, so getPdf works on resolved
            // terms rather than the raw input.
            Term[] _pdfVar  = Computation.Preprocessing(args[0], ref context);
	    // Without a second argument the scale is the number 1, giving the standard form σ = 1.
	    Term[] _stDev   = (root.ArgsCount == 2) ? Computation.Preprocessing(args[1], ref context) : new Term[]{new Term("1", TermType.Number)};

	    result          = getPdf(_pdfVar, _stDev, context);

	    // Always reports success; a bad scale surfaces as the MathException thrown by getPdf.
	    return true;
            }



        #region Calculation of the probability density function

        /// <summary>
        /// Returns a Term[] array representing the evaluation of the Rayleigh pdf for each element within the given input.
        /// </summary>
        public static Term[] getPdf(Term[] values, Term[] stdDev, Store store)
        {
            List<Term> form = new List<Term>();
            Term _zero = new Term("0", TermType.Number);
            Term _one  = new Term("1", TermType.Number);
            Term _two  = new Term("2", TermType.Number);

            // Rejects the scale only when it holds no unresolved variables and evaluates to zero
            // or less; a symbolic scale passes through unchecked.
            if (getArrayOfVariables(stdDev, store).Length <= 0
	                    && Computation.NumericCalculation(stdDev, ref store).obj.ToDouble() <= 0)
            {
                throw new MathException(Errors.InvalidTypes);
            }

            values = sys2mat(values);

            // A count of zero or less sends the input down the single-value branch.
            int n = GetNumOfElements(values);

            if (n <= 0)
            {
                // Postfix form of (x ≥ 0)·(x/σ²)·exp(−x²/(2σ²)); the comparison yields 0 for
                // negative x, zeroing the density there. For x = 1, σ = 1 this gives 1·1·exp(−0.5)
                // ≈ 0.6065.
                form.AddRange(values);
                form.Add(_zero);
                form.Add(new Term("≥", TermType.Operator, 2));

                form.AddRange(values);
                form.AddRange(stdDev);
                form.Add(_two);
                form.Add(new Term("^", TermType.Operator, 2));
                form.Add(new Term("/", TermType.Operator, 2));
                form.AddRange(values);
                form.Add(_two);
                form.Add(new Term("^", TermType.Operator, 2));
                form.Add(_two);
                form.AddRange(stdDev);
                form.Add(_two);
                form.Add(new Term("^", TermType.Operator, 2));
                form.Add(new Term("*", TermType.Operator, 2));
                form.Add(new Term("/", TermType.Operator, 2));
                form.Add(new Term("-", TermType.Operator, 1));
                form.Add(new Term(Functions.Exp, TermType.Function, 1));
                form.Add(new Term("*", TermType.Operator, 2));
                form.Add(new Term("*", TermType.Operator, 2));
            }
            else
            {
                // The input is pushed first so the final Augment places it as the left column
                // beside the densities.
                form.AddRange(values);
                for (int i = 1; i <= n; i++)
                {
                    Term[] element_Of_X = TermsConverter.ToTerms(i.ToString());

                    // Each element becomes if(x_i ≥ 0, x_i·exp(−x_i²/(2σ²)), 0); the division by
                    // σ² is left out here and applied once to the whole column.
                    form.AddRange(values);
                    form.AddRange(element_Of_X);
                    form.Add(new Term(Functions.El, TermType.Function, 2));
                    form.Add(_zero);
                    form.Add(new Term("≥", TermType.Operator, 2));
                    form.AddRange(values);
                    form.AddRange(element_Of_X);
                    form.Add(new Term(Functions.El, TermType.Function, 2));
                    form.AddRange(values);
                    form.AddRange(element_Of_X);
                    form.Add(new Term(Functions.El, TermType.Function, 2));
                    form.Add(_two);
                    form.Add(new Term("^", TermType.Operator, 2));
                    form.Add(_two);
                    form.AddRange(stdDev);
                    form.Add(_two);
                    form.Add(new Term("^", TermType.Operator, 2));
                    form.Add(new Term("*", TermType.Operator, 2));
                    form.Add(new Term("/", TermType.Operator, 2));
                    form.Add(new Term("-", TermType.Operator, 1));
                    form.Add(new Term(Functions.Exp, TermType.Function, 1));
                    form.Add(new Term("*", TermType.Operator, 2));
                    form.Add(_zero);
                    form.Add(new Term(Functions.If, TermType.Function, 3));
                }
                // The n per-element terms followed by n and 1 fill Mat's n + 2 arguments, forming
                // an n-by-1 column.
                form.Add(new Term(n.ToString(), TermType.Number));
                form.Add(_one);
                form.Add(new Term(Functions.Mat, TermType.Function, n + 2));
                // Dividing the column by σ² completes each density, then Augment joins input and
                // densities into an n-by-2 matrix and Eval computes it.
                form.AddRange(stdDev);
                form.Add(_two);
                form.Add(new Term("^", TermType.Operator, 2));
                form.Add(new Term("/", TermType.Operator, 2));
                form.Add(new Term(Functions.Augment, TermType.Function, 2));
                form.Add(new Term(Functions.Eval, TermType.Function, 1));
            }

            return Computation.Preprocessing(form.ToArray(), ref store);
        }


        #endregion
    }
}
