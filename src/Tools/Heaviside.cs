/*
 * Registers a Heaviside step function with one or two arguments: the values to evaluate and an
 * optional shift point, which defaults to 0. LowLevelEvaluation resolves the arguments and hands
 * them to getHeaviside. For a scalar, getHeaviside returns (1 + sign(x − p))/2, which is 0 below
 * the point, 1/2 at it and 1 above it. For an input with elements, each element is tested against
 * p and the results are stacked in a column that is augmented onto the input, giving a two-column
 * matrix.
 */
using System.Collections.Generic;
using SMath.Manager;
using SMath.Math;

namespace StatisticalTools.Tools
    {
    /// <summary>
    /// Heaviside
    /// </summary>
    public class Heaviside
        {
        // PRIVATE ====================================================================
        // ============================================================================
        // text of function name (its SMath identifier)
        public static string SMathPrimitiveName = "Heaviside";

        // INTERFACE ==================================================================
        // ============================================================================
        // general term information
        public static TermInfo GetTermInfos_1()
            {
            return new TermInfo(
                 SMathPrimitiveName,
                 TermType.Function,
                 "Heaviside step function, evaluated in \"1:variable\" points.",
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

        /// <summary>
        /// The two-argument form differs only by its second argument, which is restricted to a
        /// number and serves as the shift point.
        /// </summary>
        public static TermInfo GetTermInfos_2()
            {
            return new TermInfo(
                 SMathPrimitiveName,
                 TermType.Function,
                 "Heaviside step function, evaluated in \"1:variable\" points and shifted in the \"2:number\" point.",
                 FunctionSections.Other,
                 true,

            // place for variables (if they are necessary)
            new ArgumentInfo[]
                {
                new ArgumentInfo(
                 ArgumentSections.Variable |
                 ArgumentSections.Item |
                 ArgumentSections.Matrix |
                 ArgumentSections.MatrixRange),
                new ArgumentInfo(ArgumentSections.Number

                    )
                });
            }

        /// <summary>
        /// Both registered forms share one name, so this check accepts either one or two arguments;
        /// LowLevelEvaluation tells them apart by ArgsCount.
        /// </summary>
        public static bool IsSupport(Term root)
            {
            if (root.Text == SMathPrimitiveName)
                {
                if (root.ArgsCount == 1 || root.ArgsCount == 2)
                    return true;
                }
            return false;
            }

        // Low level function for this domain
        public static bool LowLevelEvaluation(
            Term root,
            Term[][] args,
            ref Store context,
            ref Term[] result)
            {
            Term[] values = Computation.Preprocessing(args[0], ref context);
            // Without a second argument the point is the operand 0, so Heaviside(x) behaves like
            // Heaviside(x, 0).
            Term[] point = root.ArgsCount == 2 ? Computation.Preprocessing(args[1], ref context) : new Term[] { new Term("0", TermType.Operand, 0) };

            result = getHeaviside(values, point, context);

            return true;
            }


        public static Term[] getHeaviside(Term[] values, Term[] point, Store store)
            {
            List<Term> terms_new = new List<Term>();
            List<Term> terms_oud = new List<Term>();

            Term t_zero = new Term("0", TermType.Operand, 0);
            Term t_one = new Term("1", TermType.Operand, 0);
            Term t_two = new Term("2", TermType.Operand, 0);

            values = SharedFunctions.sys2mat(values);

            // The count is taken after sys2mat, and it decides between the scalar formula and the
            // per-element loop.
            int num_of_elements = SharedFunctions.GetNumOfElements(values);

            // On the scalar path the postfix expression (1 + sign(x − p))/2 is left for the final
            // Preprocessing. For x = 3, p = 1 it gives (1 + 1)/2 = 1, and x = p gives 1/2.
            if (num_of_elements <= 0)
                {
                terms_new.Add(t_one);
                terms_new.AddRange(values);
                terms_new.AddRange(point);
                terms_new.Add(new Term("-", TermType.Operator, 2));
                terms_new.Add(new Term(Functions.Sign, TermType.Function, 1));
                terms_new.Add(new Term("+", TermType.Operator, 2));
                terms_new.Add(t_two);
                terms_new.Add(new Term("/", TermType.Operator, 2));
                }
            else
                {
                // terms_new starts with the input, so augment later places it in the first column.
                terms_new.AddRange(values);
                for (int i = 1; i <= num_of_elements; i++)
                    {
                    // Each element is first compared with the point; when el(x, i) < p the result
                    // is the literal 0.
                    terms_oud.Clear();
                    terms_oud.AddRange(values);
                    terms_oud.AddRange(TermsConverter.ToTerms(i.ToString()));
                    terms_oud.Add(new Term(Functions.El, TermType.Function, 2));
                    terms_oud.AddRange(point);
                    terms_oud.Add(new Term("<", TermType.Operator, 2));
                    terms_oud.Add(new Term(Functions.Eval, TermType.Function, 1));

                    if (Computation.Preprocessing(terms_oud.ToArray(), ref store)[0].ToString() == "1")
                        terms_new.Add(t_zero);
                    else
                        {
                        // Otherwise the sign formula is emitted with el(x, i) left unevaluated,
                        // giving 1 above p and 1/2 at p once the final eval runs.
                        terms_new.Add(t_one);
                        terms_new.AddRange(values);
                        terms_new.AddRange(TermsConverter.ToTerms(i.ToString()));
                        terms_new.Add(new Term(Functions.El, TermType.Function, 2));
                        terms_new.AddRange(point);
                        terms_new.Add(new Term("-", TermType.Operator, 2));
                        terms_new.Add(new Term(Functions.Sign, TermType.Function, 1));
                        terms_new.Add(new Term("+", TermType.Operator, 2));
                        terms_new.Add(t_two);
                        terms_new.Add(new Term("/", TermType.Operator, 2));
                        }
                    }

                // mat receives the n per-element results plus n and 1, hence n+2 arguments, and
                // forms an n×1 column that augment joins to the input. For input [−1; 0; 2] with p
                // = 0 the result column is [0; 1/2; 1].
                terms_new.Add(new Term(num_of_elements.ToString(), TermType.Operand, 0));
                terms_new.Add(t_one);
                terms_new.Add(new Term(Functions.Mat, TermType.Function, num_of_elements + 2));
                terms_new.Add(new Term(Functions.Augment, TermType.Function, 2));
                terms_new.Add(new Term(Functions.Eval, TermType.Function, 1));

                }

            return Computation.Preprocessing(terms_new.ToArray(), ref store);
            }

        }
    }
