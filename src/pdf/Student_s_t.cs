/*
 * Registers a Student's t probability density function with the host math engine and evaluates it
 * by building a postfix term expression that the engine computes. IsSupport matches a call by name
 * and by having one or two arguments. LowLevelEvaluation evaluates those arguments, uses 1 degree
 * of freedom when only one is given, and passes them to getPdf. For a single value, getPdf returns
 * the density. For an input with elements, it returns an n-by-2 matrix of each element beside its
 * density, applying the gamma and square-root factors once to the whole column.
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
    public class Student_s_t
    {

	/// <summary>
	/// Shared by both term descriptions and by IsSupport, so both arities resolve to one function
	/// name.
	/// </summary>
	public static string SMathPrimitiveName = setPrimitiveName("pdf.t");


        public static TermInfo GetTermInfos_1()
        {
            return new TermInfo(
            SMathPrimitiveName,
            TermType.Function,
            "Returns the Student's t single degree of freedom pdf evaluated in \"1:variable\" points.",
            FunctionSections.Statistics,
            true,
            new ArgumentInfo(ArgumentSections.Variable));
        }



	public static TermInfo GetTermInfos_2()
        {
            return new TermInfo(
            SMathPrimitiveName,
            TermType.Function,
            "Returns the Student's t pdf evaluated in \"1:variable\" points, using assigned \"2:number\" degrees of freedom.",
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
            // Arguments are evaluated in the current context first, so getPdf sees resolved terms.
            Term[] _pdfVar  = Computation.Preprocessing(args[0], ref context);
	    // With a single argument the degrees of freedom default to ν = 1.
	    Term[] _nDoF    = (root.ArgsCount == 2) ? Computation.Preprocessing(args[1], ref context): new Term[]{new Term("1", TermType.Number)};

	    result          = getPdf(_pdfVar, _nDoF, context);

	    // Always reports success; a non-positive numeric ν surfaces as the MathException thrown by
	    // getPdf.
	    return true;
	    }



        #region Calculation of the probability density function

        /// <summary>
        /// Returns a Term[] array representing the evaluation of the student t pdf for each element within the given input.
        /// </summary>
        public static Term[] getPdf(Term[] values, Term[] nDoF, Store store)
        {
            List<Term> form = new List<Term>();
            Term _one  = new Term("1", TermType.Number);
            Term _two  = new Term("2", TermType.Number);
            // Used only inside the normalising factor sqrt(ν·_Pi).
            Term _Pi   = new Term(char.ConvertFromUtf32(960), TermType.Number );

            // Only a fully numeric ν that evaluates to zero or less is rejected; a ν with
            // unresolved variables is passed on as it is.
            if (getArrayOfVariables(nDoF, store).Length <= 0
                    && Computation.NumericCalculation(nDoF, ref store).obj.ToDouble() <= 0)
            {
                throw new MathException(Errors.InvalidTypes);
            }

            values = sys2mat(values);

            int n = GetNumOfElements(values);

            // A count of zero or less means the input is treated as one value rather than a
            // collection.
            if (n <= 0)
            {
                // Postfix form of Γ((ν+1)/2)/Γ(ν/2)·(1 + x²/ν)^(−(ν+1)/2)/sqrt(ν·_Pi). For ν = 1
                // and x = 0 this gives Γ(1)/Γ(0.5)·1/sqrt(π) = 1/π ≈ 0.318.
                form.AddRange(nDoF);
                form.Add(_one);
                form.Add(new Term("+", TermType.Operator, 2));
                form.Add(_two);
                form.Add(new Term("/", TermType.Operator, 2));
                form.Add(new Term(Functions.Gamma, TermType.Function, 1));

                form.AddRange(nDoF);
                form.Add(_two);
                form.Add(new Term("/", TermType.Operator, 2));
                form.Add(new Term(Functions.Gamma, TermType.Function, 1));
                form.Add(new Term("/", TermType.Operator, 2));
                form.Add(_one);

                form.AddRange(values);
                form.Add(_two);
                form.Add(new Term("^", TermType.Operator, 2));
                form.AddRange(nDoF);
                form.Add(new Term("/", TermType.Operator, 2));
                form.Add(new Term("+", TermType.Operator, 2));

                form.AddRange(nDoF);
                form.Add(_one);
                form.Add(new Term("+", TermType.Operator, 2));
                form.Add(_two);
                form.Add(new Term("/", TermType.Operator, 2));
                // The unary minus negates (ν+1)/2, so the power below shrinks the density as |x|
                // grows.
                form.Add(new Term("-", TermType.Operator, 1));
                form.Add(new Term("^", TermType.Operator, 2));
                form.Add(new Term("*", TermType.Operator, 2));

                form.AddRange(nDoF);
                form.Add(_Pi);
                form.Add(new Term("*", TermType.Operator, 2));
                form.Add(new Term(Functions.Sqrt, TermType.Function, 1));
                form.Add(new Term("/", TermType.Operator, 2));
            }
            else
            {
                // The input is pushed first to become the left column of the final Augment.
                form.AddRange(values);
                for (int i = 1; i <= n; i++)
                {
		    Term[] element_Of_X = TermsConverter.ToTerms(i.ToString());

                    // Each element contributes only (1 + x_i²/ν)^(−(ν+1)/2); the factors that do
                    // not depend on x are applied after the column is built.
                    form.Add(_one);
                    form.AddRange(values);
                    form.AddRange(element_Of_X);
                    form.Add(new Term(Functions.El, TermType.Function, 2));
                    form.Add(_two);
                    form.Add(new Term("^", TermType.Operator, 2));
                    form.AddRange(nDoF);
                    form.Add(new Term("/", TermType.Operator, 2));
                    form.Add(new Term("+", TermType.Operator, 2));

                    form.AddRange(nDoF);
                    form.Add(_one);
                    form.Add(new Term("+", TermType.Operator, 2));
                    form.Add(_two);
                    form.Add(new Term("/", TermType.Operator, 2));
                    form.Add(new Term("-", TermType.Operator, 1));
                    form.Add(new Term("^", TermType.Operator, 2));
                }
                // The n per-element terms followed by n and 1 fill Mat's n + 2 arguments, forming
                // an n-by-1 column.
                form.Add(new Term(n.ToString(), TermType.Number));
                form.Add(_one);
                form.Add(new Term(Functions.Mat, TermType.Function, n + 2));

                // Multiplies the whole column by Γ((ν+1)/2)/Γ(ν/2), computed once instead of per
                // element.
                form.AddRange(nDoF);
                form.Add(_one);
                form.Add(new Term("+", TermType.Operator, 2));
                form.Add(_two);
                form.Add(new Term("/", TermType.Operator, 2));
                form.Add(new Term(Functions.Gamma, TermType.Function, 1));

                form.AddRange(nDoF);
                form.Add(_two);
                form.Add(new Term("/", TermType.Operator, 2));
                form.Add(new Term(Functions.Gamma, TermType.Function, 1));
                form.Add(new Term("/", TermType.Operator, 2));
                form.Add(new Term("*", TermType.Operator, 2));

                // Dividing by sqrt(ν·_Pi) completes each density; Augment then pairs it with the
                // input and Eval computes the n-by-2 matrix.
                form.AddRange(nDoF);
                form.Add(_Pi);
                form.Add(new Term("*", TermType.Operator, 2));
                form.Add(new Term(Functions.Sqrt, TermType.Function, 1));
                form.Add(new Term("/", TermType.Operator, 2));
                form.Add(new Term(Functions.Augment, TermType.Function, 2));
                form.Add(new Term(Functions.Eval, TermType.Function, 1));
            }

            return Computation.Preprocessing(form.ToArray(), ref store);
        }


        #endregion
    }
}
