/*
 * Registers a one-argument function that evaluates the inverse error function numerically with
 * Meta.Numerics' AdvancedMath.InverseErf. LowLevelEvaluation evaluates the argument and passes it
 * to getInverseErrorFunction. A scalar is reduced to a double, inverted and wrapped back into
 * terms. An input with elements is processed element by element, and the results form a column
 * augmented onto the input, giving a two-column matrix of inputs and their inverse error function
 * values.
 */
using System.Collections.Generic;

using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;
using Meta.Numerics.Functions;

namespace StatisticalTools.Tools
{
    public class InverseErrorFunction
    {
        // PRIVATE ====================================================================
        // ============================================================================
        // text of function name (its SMath identifier)
        public static string SMathPrimitiveName = "erfinv";

        // INTERFACE ==================================================================
        // ============================================================================
        // general term information
        public static TermInfo GetTermInfos()
        {
            return new TermInfo(
                SMathPrimitiveName,
                TermType.Function,
                "Inverse error function, evaluated in \"1:variable\" points.",
                FunctionSections.Other,
                true,
            // place for variables (if they are necessary)
            new ArgumentInfo[] 
            {
                new ArgumentInfo( 
                    ArgumentSections.Variable | 
                    ArgumentSections.Item | 
                    ArgumentSections.Matrix | 
                    ArgumentSections.MatrixRange)
            });
        }
        // is this term correctly typed for this domain's function
        public static bool IsSupport(Term root)
        {
            bool supported = false;

            // Only the one-argument form is claimed.
            if (root.Text == SMathPrimitiveName && root.ArgsCount == 1)
                supported = true;

            return supported;
        }

        // Low level function for this domain
        public static bool LowLevelEvaluation(Term root, Term[][] args, ref Store store, ref Term[] result)
        {
            Term[] values = Computation.Preprocessing(args[0], ref store);

            result = getInverseErrorFunction(values, ref store);

            return true;
        }

        public static Term[] getInverseErrorFunction(Term[] values, ref Store store)
        {
            List<Term> terms_oud = new List<Term>();
            List<Term> terms_new = new List<Term>();
            // vec is the matrix form of the input; its element count picks either the scalar path
            // or the per-element path.
            Term[] vec = SharedFunctions.sys2mat(values);
            int num_of_elements = SharedFunctions.GetNumOfElements(vec);
            
            if (num_of_elements <= 0)
                return new TNumber(AdvancedMath.InverseErf(Computation.NumericCalculation(values, ref store).obj.ToDouble())).obj.ToTerms();

            terms_new.AddRange(vec);
            for (int i = 1; i <= num_of_elements; i++)
            {
                terms_oud.Clear();
                terms_oud.AddRange(vec);
                terms_oud.Add(new Term(i.ToString(), TermType.Operand, 0));
                terms_oud.Add(new Term(Functions.El, TermType.Function, 2));
                terms_oud.Add(new Term(Functions.Eval, TermType.Function, 1));
                // Each element is taken with el(vec, i) and evaluated to a double, so the result
                // column holds numbers rather than symbolic expressions.
                double element = Computation.NumericCalculation(terms_oud.ToArray(), ref store).obj.ToDouble();
                terms_new.AddRange(new TNumber(AdvancedMath.InverseErf(element)).obj.ToTerms());
            }

            // The n values plus n and 1 make the n+2 arguments to mat, which builds an n×1 column
            // that augment joins to vec.
            terms_new.Add(new Term(num_of_elements.ToString(), TermType.Operand, 0));
            terms_new.Add(new Term("1", TermType.Operand, 0));
            terms_new.Add(new Term(Functions.Mat, TermType.Function, num_of_elements+2));
            terms_new.Add(new Term(Functions.Augment, TermType.Function, 2));
            terms_new.Add(new Term(Functions.Eval, TermType.Function, 1));
         
            return Computation.Preprocessing(terms_new.ToArray(), ref store);
        }
    }
}
