/*
 * Computes the Student's t quantile for a probability or for each vector element, using
 * Meta.Numerics' StudentDistribution with ν = 1 or a given ν. The host reads both call forms from
 * GetTermInfos_1 and GetTermInfos_2 and matches calls through IsSupport. LowLevelEvaluation then
 * returns either one number or the input vector augmented with a column of quantiles.
 */
using Meta.Numerics.Statistics.Distributions;
using System.Collections.Generic;
using SMath.Manager;
using SMath.Math;

namespace StatisticalTools.QF
{
	public class Student_s_t
	{
		/// <summary>
		/// Shared by both descriptors and IsSupport, so the registered and matched names are the
		/// same.
		/// </summary>
		public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("ICDF.t");

		public static SMath.Manager.TermInfo GetTermInfos_1()
		{
			return new SMath.Manager.TermInfo(
					SMathPrimitiveName,
					TermType.Function,
					"Returns the Standard Student's t quantile function (ν = 1) evaluated for \"1:variable\" probability values ∈[0;1].",
					FunctionSections.Advanced,
					true,
					new ArgumentInfo[] {
						new ArgumentInfo(ArgumentSections.Any),
					}
			);
		}

		/// <summary>
		/// Two-argument form; ν must be numeric, while the probability may be scalar or vector.
		/// </summary>
		public static TermInfo GetTermInfos_2()
		{
			return new TermInfo(
					SMathPrimitiveName,
					TermType.Function,
					"Returns the Student's t quantile function evaluated for \"1:variable\" probability values ∈[0;1], using assigned \"2:number\" degrees of freedom (ν).",
					FunctionSections.Advanced,
					true,
					new ArgumentInfo[] {
						new ArgumentInfo(ArgumentSections.Any),
						new ArgumentInfo(ArgumentSections.Numeric),
					}
			);
		}

		/// <summary>
		/// Claims only 1 or 2 arguments, one per descriptor.
		/// </summary>
		public static bool IsSupport(Term root)
		{
			if (root.Text == SMathPrimitiveName)
				if((root.ArgsCount == 1) || (root.ArgsCount == 2))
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
			// ν is passed as a double, so 1.5 stays 1.5; with one argument ν = 1.
			StudentDistribution Distrib = new StudentDistribution((root.ArgsCount == 2) ? Computation.NumericCalculation(args[1], ref store).obj.ToDouble() : 1);

			Term[] vec = SharedFunctions.sys2mat(values);
			int NumOfElements = SharedFunctions.GetNumOfElements(vec);

			// Zero or fewer elements means a single probability, which here must lie strictly
			// inside (0;1).
			if (NumOfElements <= 0)
			{
				double p = Computation.NumericCalculation(args[0], ref store).obj.ToDouble();
				if ((p <= 0) | (p >= 1)) throw new SMath.Manager.MathException(Errors.PValueMustBeInRange);

				SMath.Math.Numeric.TNumber num = (SMath.Math.Numeric.TNumber)Distrib.InverseLeftProbability(p);
				result = num.obj.ToTerms();
			}
			else
			{
				List<Term> terms = new List<Term>();
				List<Term> res = new List<Term>();
				res.AddRange(vec);
				// Vector elements outside [0;1] give the scalar's error; the ends 0 and 1 reach
				// InverseLeftProbability.
				for (int i = 1; i <= NumOfElements; i++)
				{
					terms.Clear();
					// Postfix vec, i, el, eval computes eval(el(vec, i)) with a 1-based index i.
					terms.AddRange(vec);
					terms.Add(new Term(i.ToString(), TermType.Operand, 0));
					terms.Add(new Term(Functions.El, TermType.Function, 2));
					terms.Add(new Term(Functions.Eval, TermType.Function, 1));
					double p = Computation.NumericCalculation(terms.ToArray(), ref store).obj.ToDouble();
					if ((p < 0) | (p > 1)) throw new SMath.Manager.MathException(Errors.PValueMustBeInRange);
					SMath.Math.Numeric.TNumber num = (SMath.Math.Numeric.TNumber)Distrib.InverseLeftProbability(p);
					res.AddRange(num.obj.ToTerms());
				}

				// n quantiles plus n and 1 make mat's n+2 arguments, an n×1 column; augment places
				// it beside the input vector, so 4 probabilities in a column give a 4×2 result.
				res.Add(new Term(NumOfElements.ToString(), TermType.Operand, 0));
				res.Add(new Term("1", TermType.Operand, 0));
				res.Add(new Term(Functions.Mat, TermType.Function, NumOfElements + 2));
				res.Add(new Term(Functions.Augment, TermType.Function, 2));
				res.Add(new Term(Functions.Eval, TermType.Function, 1));
				result = Computation.Preprocessing(res.ToArray(), ref store);
			}

			return true;
		}
	}
}
