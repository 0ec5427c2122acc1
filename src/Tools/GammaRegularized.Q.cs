/*
 * Registers a two-argument SMath function that returns the regularized upper incomplete gamma
 * Q(a,x) = Γ(a,x)/Γ(a). For a scalar x it returns a single value; when the second argument has
 * elements, it returns a two-column matrix pairing each input with its result. LowLevelEvaluation
 * evaluates both arguments and, for an input with elements, applies getGammaRegularized to each
 * element with the same a, then augments the input with the column of results. getGammaRegularized
 * rejects unresolved or negative inputs and answers x = 0 and x = ∞ directly. Otherwise it uses a
 * power series when x < a+1 and a continued fraction in every other case, each capped at 1000
 * iterations. Every expression is assembled as a postfix list of SMath terms and evaluated through
 * Computation.Preprocessing with the shared Store.
 */
using System.Collections.Generic;

using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;
using Meta.Numerics.Functions;

namespace StatisticalTools.Tools
{
    /// <summary>
    /// All members are static, and the only shared state is SMathPrimitiveName, which is set once
    /// from SharedFunctions.setPrimitiveName.
    /// </summary>
    public class GammaRegularized_Q
    {
// PRIVATE ====================================================================
// ============================================================================
        // text of function name (its SMath identifier)
        public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("GammaRegularized.Q");

// INTERFACE ==================================================================
// ============================================================================
        public static TermInfo GetTermInfos()
        {
            // Declares two arguments, each accepting a variable, item, matrix or matrix range;
            // their order matches args[0] as a and args[1] as x in LowLevelEvaluation.
            return new TermInfo(
                SMathPrimitiveName,
                TermType.Function,
                "Regularized Gamma function Q(a,x):Γ(a,x)/Γ(a).",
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

            // The term is supported only when its name matches and it has exactly two arguments; a
            // call with any other argument count is not claimed here.
            if (root.Text == SMathPrimitiveName && root.ArgsCount == 2)
                supported = true;

            return supported;
        }

        // Low level function for this domain
        public static bool LowLevelEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
        {
            // Both arguments are evaluated once up front; the evaluated a is reused unchanged for
            // every element of x.
            Term[] var_a = Computation.Preprocessing(args[0], ref context);
            Term[] values = Computation.Preprocessing(args[1], ref context);
            // x is converted with sys2mat before its elements are counted, so the count and the
            // el() lookups below work on the same form.
            values = SharedFunctions.sys2mat(values);

            int num_of_elements = SharedFunctions.GetNumOfElements(values);

            // A count of zero or less is treated as a single scalar x and passed straight to
            // getGammaRegularized.
            if (num_of_elements <= 0)
                result = getGammaRegularized(var_a, values, context);
            else
            {
                // terms_oud is rebuilt for each el(x, i) lookup. terms_new starts with x itself,
                // so the final augment places the inputs in the first column.
                List<Term> terms_oud = new List<Term>();
                List<Term> terms_new = new List<Term>();

                terms_new.AddRange(values);
                for (int i = 1; i <= num_of_elements; i++)
                {
                    // The index is turned into terms so it can sit in the postfix el(x, i)
                    // expression built below.
                    Term[] index = TermsConverter.ToTerms(i.ToString());

                    terms_oud.Clear();
                    terms_oud.AddRange(values);
                    terms_oud.AddRange(index);
                    terms_oud.Add(new Term(Functions.El, TermType.Function, 2));

                    // Evaluating el(x, i) yields the scalar element, which getGammaRegularized
                    // checks on its own; an exception for any one element aborts the whole call.
                    Term[] value_i = Computation.Preprocessing(terms_oud.ToArray(), ref context);
                    terms_new.AddRange(getGammaRegularized(var_a, value_i, context));
                }

                // The n results plus the operands n and 1 give mat its n+2 arguments, producing an
                // n×1 column that augment joins to x. For x = [1; 2] the result is a 2×2 matrix
                // whose rows are each x and its Q(a,x).
                terms_new.Add(new Term(num_of_elements.ToString(), TermType.Operand, 0));
                terms_new.Add(new Term("1", TermType.Operand, 0));
                terms_new.Add(new Term(Functions.Mat, TermType.Function, num_of_elements+2));
                terms_new.Add(new Term(Functions.Augment, TermType.Function, 2));
                terms_new.Add(new Term(Functions.Eval, TermType.Function, 1));

                result = Computation.Preprocessing(terms_new.ToArray(), ref context);
            }

            // Always reports success; failures surface as a MathException thrown from
            // getGammaRegularized.
            return true;
        }

        /// <summary>
        /// Computes Q(a,x) for scalar terms a and x and returns the evaluated terms. All
        /// intermediate values stay as SMath terms, except ln Γ(a), which is computed as a double.
        /// </summary>
        public static Term[] getGammaRegularized(Term[] var_a, Term[] values, Store store)
        {
            List<Term> terms_oud = new List<Term>();
            List<Term> terms_new = new List<Term>();

            // These constants are shared by every expression built below; t_two is used only for
            // the continued-fraction step of b.
            Term t_zero = new Term("0", TermType.Operand, 0);
            Term t_one = new Term("1", TermType.Operand, 0);
            Term t_two = new Term("2", TermType.Operand, 0);

            // epsilon1 is the relative convergence tolerance for both loops. epsilon2 is the tiny
            // floor the continued fraction uses to avoid dividing by zero.
            Term[] epsilon1 = TermsConverter.ToTerms("10^-15");
            Term[] epsilon2 = TermsConverter.ToTerms("10^-30");

            // x must evaluate completely. A remaining unknown variable or a negative value raises
            // ValueError, and a is then given the same two checks.
            if (SharedFunctions.getArrayOfVariables(values, store).Length != 0)
                throw new MathException(Errors.ValueError);

            if (Computation.NumericCalculation(values, ref store).obj.ToDouble() < 0)
                throw new MathException(Errors.ValueError);

            if (SharedFunctions.getArrayOfVariables(var_a, store).Length != 0)
                throw new MathException(Errors.ValueError);

            if (Computation.NumericCalculation(var_a, ref store).obj.ToDouble() < 0)
                throw new MathException(Errors.ValueError);

            // Each test is built as a postfix comparison and evaluated, and a first term of "1"
            // means true. The first test covers x ≡ 0, for which Q(a,0) = 1 is returned at once.
            terms_oud.Clear();
            terms_oud.AddRange(values);
            terms_oud.Add(t_zero);
            terms_oud.Add(new Term("≡", TermType.Operator, 2));
            terms_oud.Add(new Term(Functions.Eval, TermType.Function, 1));
            if (Computation.Preprocessing(terms_oud.ToArray(), ref store)[0].ToString() == "1")
                return new Term[] { t_one };

            // For x ≡ ∞, Q(a,∞) = 0 is returned without iterating.
            terms_oud.Clear();
            terms_oud.AddRange(values);
            terms_oud.Add(new Term("∞", TermType.Operand, 0));
            terms_oud.Add(new Term("≡", TermType.Operator, 2));
            terms_oud.Add(new Term(Functions.Eval, TermType.Function, 1));
            if (Computation.Preprocessing(terms_oud.ToArray(), ref store)[0].ToString() == "1")
                return new Term[] { t_zero };

            // x < a+1 selects the series for the lower function, whose result is subtracted from
            // 1; otherwise the continued fraction gives Q directly. For a = 2, x = 1 the test 1 <
            // 3 picks the series, and for a = 1, x = 5 the test 5 < 2 picks the continued
            // fraction.
            terms_oud.Clear();
            terms_oud.AddRange(values);
            terms_oud.AddRange(var_a);
            terms_oud.Add(t_one);
            terms_oud.Add(new Term("+", TermType.Operator, 2));
            terms_oud.Add(new Term("<", TermType.Operator, 2));
            terms_oud.Add(new Term(Functions.Eval, TermType.Function, 1));
            if (Computation.Preprocessing(terms_oud.ToArray(), ref store)[0].ToString() == "1")
            {
                // t_denominator holds the running denominator a+i, starting at a so that the first
                // step gives a+1.
                Term[] t_denominator = var_a;

                terms_oud.Clear();
                terms_oud.Add(t_one);
                terms_oud.AddRange(var_a);
                terms_oud.Add(new Term("/", TermType.Operator, 2));
                // The series starts at its first term 1/a; t_sum is the running sum and t_term
                // the current term.
                Term[] t_sum = Computation.Preprocessing(terms_oud.ToArray(), ref store);
                Term[] t_term = t_sum;

                // Each pass multiplies the term by x/(a+i). For a = 2, x = 1 the terms run 1/2,
                // 1/6, 1/24, ..., and the sum approaches e − 2 ≈ 0.718.
                int n = 1000;
                for (int i = 1; i <= n; i++)
                {
                    // The denominator is advanced before the term is updated, so step i divides by
                    // a+i.
                    terms_oud.Clear();
                    terms_oud.AddRange(t_denominator);
                    terms_oud.Add(t_one);
                    terms_oud.Add(new Term("+", TermType.Operator, 2));
                    terms_oud.Add(new Term(Functions.Eval, TermType.Function, 1));
                    t_denominator = Computation.Preprocessing(terms_oud.ToArray(), ref store);

                    terms_oud.Clear();
                    terms_oud.AddRange(t_term);
                    terms_oud.AddRange(values);
                    terms_oud.Add(new Term("*", TermType.Operator, 2));
                    terms_oud.AddRange(t_denominator);
                    terms_oud.Add(new Term("/", TermType.Operator, 2));
                    terms_oud.Add(new Term(Functions.Eval, TermType.Function, 1));
                    t_term = Computation.Preprocessing(terms_oud.ToArray(), ref store);

                    terms_oud.Clear();
                    terms_oud.AddRange(t_sum);
                    terms_oud.AddRange(t_term);
                    terms_oud.Add(new Term("+", TermType.Operator, 2));
                    terms_oud.Add(new Term(Functions.Eval, TermType.Function, 1));
                    t_sum = Computation.Preprocessing(terms_oud.ToArray(), ref store);

                    // The loop stops once |term| < |sum|·1e-15, which is a relative test. If that
                    // has not happened by the 1000th pass, Errors.Invalid is raised instead of
                    // returning a partial sum.
                    terms_oud.Clear();
                    terms_oud.AddRange(t_term);
                    terms_oud.Add(new Term(Functions.Abs, TermType.Function, 1));
                    terms_oud.AddRange(t_sum);
                    terms_oud.Add(new Term(Functions.Abs, TermType.Function, 1));
                    terms_oud.AddRange(epsilon1);
                    terms_oud.Add(new Term("*", TermType.Operator, 2));
                    terms_oud.Add(new Term("<", TermType.Operator, 2));
                    terms_oud.Add(new Term(Functions.Eval, TermType.Function, 1));
                    if (Computation.Preprocessing(terms_oud.ToArray(), ref store)[0].ToString() == "1")
                        break;
                    else
                        if (i == n)
                            throw new MathException(Errors.Invalid);
                }

                // Builds 1 - sum·exp(a·ln x - ln Γ(a) - x); working in logarithms, with ln Γ(a)
                // taken directly, keeps x^a and Γ(a) from overflowing for large a.
                terms_new.Add(t_one);
                terms_new.AddRange(t_sum);
                terms_new.AddRange(var_a);
                terms_new.AddRange(values);
                terms_new.Add(new Term(Functions.Ln, TermType.Function, 1));
                terms_new.Add(new Term("*", TermType.Operator, 2));
                // ln Γ(a) comes from Meta.Numerics in double precision and is converted back into
                // terms so it can sit inside the SMath expression. For a = 2, x = 1 the prefactor
                // is exp(0 − 0 − 1) ≈ 0.368, so Q ≈ 1 − 0.718·0.368 ≈ 0.736.
                terms_new.AddRange(((TNumber)AdvancedMath.LogGamma(Computation.NumericCalculation(var_a, ref store).obj.ToDouble())).obj.ToTerms());
                terms_new.Add(new Term("-", TermType.Operator, 2));
                terms_new.AddRange(values);
                terms_new.Add(new Term("-", TermType.Operator, 2));
                terms_new.Add(new Term(Functions.Exp, TermType.Function, 1));
                terms_new.Add(new Term("*", TermType.Operator, 2));
                terms_new.Add(new Term("-", TermType.Operator, 2));
            }
            else
            {
                // b starts at x+1−a, the first partial denominator; for a = 1, x = 5 that is 5.
                terms_oud.Clear();
                terms_oud.AddRange(values);
                terms_oud.Add(t_one);
                terms_oud.Add(new Term("+", TermType.Operator, 2));
                terms_oud.AddRange(var_a);
                terms_oud.Add(new Term("-", TermType.Operator, 2));
                Term[] b = Computation.Preprocessing(terms_oud.ToArray(), ref store);

                terms_oud.Clear();
                terms_oud.Add(t_one);
                terms_oud.AddRange(epsilon2);
                terms_oud.Add(new Term("/", TermType.Operator, 2));
                // numerator_ratio starts at 1/1e-30, a very large value, and c and d start at 1/b.
                Term[] numerator_ratio = Computation.Preprocessing(terms_oud.ToArray(), ref store);

                terms_oud.Clear();
                terms_oud.Add(t_one);
                terms_oud.AddRange(b);
                terms_oud.Add(new Term("/", TermType.Operator, 2));
                // c and d both start at 1/b, so for a = 1, x = 5 the starting value of the
                // fraction is 1/5.
                Term[] c = Computation.Preprocessing(terms_oud.ToArray(), ref store);
                Term[] d = c;

                int n = 1000;
                for (int i = 1; i <= n; i++)
                {
                    Term t_i = new Term(i.ToString(), TermType.Operand, 0);

                    // a_i = −i·(i−a), built with a unary minus on i. For a = 2, i = 1 this is
                    // −1·(1−2) = 1; for a = 1, i = 1 it is 0.
                    terms_oud.Clear();
                    terms_oud.Add(t_i);
                    terms_oud.Add(new Term("-", TermType.Operator, 1));
                    terms_oud.Add(t_i);
                    terms_oud.AddRange(var_a);
                    terms_oud.Add(new Term("-", TermType.Operator, 2));
                    terms_oud.Add(new Term("*", TermType.Operator, 2));
                    terms_oud.Add(new Term(Functions.Eval, TermType.Function, 1));
                    Term[] a_i = Computation.Preprocessing(terms_oud.ToArray(), ref store);

                    // b grows by 2 on every pass, giving x+3−a, x+5−a and so on.
                    terms_oud.Clear();
                    terms_oud.AddRange(b);
                    terms_oud.Add(t_two);
                    terms_oud.Add(new Term("+", TermType.Operator, 2));
                    terms_oud.Add(new Term(Functions.Eval, TermType.Function, 1));
                    b = Computation.Preprocessing(terms_oud.ToArray(), ref store);

                    // d is updated as a_i·d + b here and inverted a few steps later.
                    terms_oud.Clear();
                    terms_oud.AddRange(a_i);
                    terms_oud.AddRange(d);
                    terms_oud.Add(new Term("*", TermType.Operator, 2));
                    terms_oud.AddRange(b);
                    terms_oud.Add(new Term("+", TermType.Operator, 2));
                    terms_oud.Add(new Term(Functions.Eval, TermType.Function, 1));
                    d = Computation.Preprocessing(terms_oud.ToArray(), ref store);

                    // If |d| falls below 1e-30 it is replaced by 1e-30, so the later 1/d cannot
                    // divide by zero.
                    terms_oud.Clear();
                    terms_oud.AddRange(d);
                    terms_oud.Add(new Term(Functions.Abs, TermType.Function, 1));
                    terms_oud.AddRange(epsilon2);
                    terms_oud.Add(new Term("<", TermType.Operator, 2));
                    terms_oud.Add(new Term(Functions.Eval, TermType.Function, 1));
                    if (Computation.Preprocessing(terms_oud.ToArray(), ref store)[0].ToString() == "1")
                        d = epsilon2;

                    // numerator_ratio becomes b + a_i/numerator_ratio. Its very large starting
                    // value makes the first update come out very close to b.
                    terms_oud.Clear();
                    terms_oud.AddRange(b);
                    terms_oud.AddRange(a_i);
                    terms_oud.AddRange(numerator_ratio);
                    terms_oud.Add(new Term("/", TermType.Operator, 2));
                    terms_oud.Add(new Term("+", TermType.Operator, 2));
                    terms_oud.Add(new Term(Functions.Eval, TermType.Function, 1));
                    numerator_ratio = Computation.Preprocessing(terms_oud.ToArray(), ref store);

                    terms_oud.Clear();
                    terms_oud.AddRange(numerator_ratio);
                    terms_oud.Add(new Term(Functions.Abs, TermType.Function, 1));
                    terms_oud.AddRange(epsilon2);
                    terms_oud.Add(new Term("<", TermType.Operator, 2));
                    terms_oud.Add(new Term(Functions.Eval, TermType.Function, 1));
                    // numerator_ratio gets the same floor, for the same reason.
                    if (Computation.Preprocessing(terms_oud.ToArray(), ref store)[0].ToString() == "1")
                        numerator_ratio = epsilon2;

                    // The inverted d, multiplied by numerator_ratio, gives this pass's
                    // step_factor. For a = 1, x = 5 the first pass has a_1 = 0, so d = 1/7 and
                    // numerator_ratio = 7, making step_factor exactly 1.
                    terms_oud.Clear();
                    terms_oud.Add(t_one);
                    terms_oud.AddRange(d);
                    terms_oud.Add(new Term("/", TermType.Operator, 2));
                    terms_oud.Add(new Term(Functions.Eval, TermType.Function, 1));
                    d = Computation.Preprocessing(terms_oud.ToArray(), ref store);

                    terms_oud.Clear();
                    terms_oud.AddRange(d);
                    terms_oud.AddRange(numerator_ratio);
                    terms_oud.Add(new Term("*", TermType.Operator, 2));
                    terms_oud.Add(new Term(Functions.Eval, TermType.Function, 1));
                    Term[] step_factor = Computation.Preprocessing(terms_oud.ToArray(), ref store);

                    terms_oud.Clear();
                    terms_oud.AddRange(c);
                    terms_oud.AddRange(step_factor);
                    terms_oud.Add(new Term("*", TermType.Operator, 2));
                    terms_oud.Add(new Term(Functions.Eval, TermType.Function, 1));
                    // c accumulates the product of the per-step factors step_factor and is the
                    // value of the continued fraction.
                    c = Computation.Preprocessing(terms_oud.ToArray(), ref store);

                    terms_oud.Clear();
                    terms_oud.AddRange(step_factor);
                    terms_oud.Add(t_one);
                    terms_oud.Add(new Term("-", TermType.Operator, 2));
                    terms_oud.Add(new Term(Functions.Abs, TermType.Function, 1));
                    terms_oud.AddRange(epsilon1);
                    terms_oud.Add(new Term("<", TermType.Operator, 2));
                    terms_oud.Add(new Term(Functions.Eval, TermType.Function, 1));
                    // The loop has converged once the factor step_factor is within 1e-15 of 1; as
                    // in the series, running out of iterations reports the result as invalid.
                    if (Computation.Preprocessing(terms_oud.ToArray(), ref store)[0].ToString() == "1")
                        break;
                    else
                        if (i == n)
                            throw new MathException(Errors.Invalid);
                }

                // Q is the continued-fraction value c times exp(a·ln x − ln Γ(a) − x), the same
                // logarithmic prefactor as the series branch but without subtracting from 1. For a
                // = 1, x = 5 this is (1/5)·exp(ln 5 − 0 − 5) = e^−5 ≈ 0.0067.
                terms_new.AddRange(c);
                terms_new.AddRange(var_a);
                terms_new.AddRange(values);
                terms_new.Add(new Term(Functions.Ln, TermType.Function, 1));
                terms_new.Add(new Term("*", TermType.Operator, 2));
                terms_new.AddRange(((TNumber)AdvancedMath.LogGamma(Computation.NumericCalculation(var_a, ref store).obj.ToDouble())).obj.ToTerms());
                terms_new.Add(new Term("-", TermType.Operator, 2));
                terms_new.AddRange(values);
                terms_new.Add(new Term("-", TermType.Operator, 2));
                terms_new.Add(new Term(Functions.Exp, TermType.Function, 1));
                terms_new.Add(new Term("*", TermType.Operator, 2));
            }

            // Whichever branch ran has left a complete postfix expression, and it is evaluated
            // once here.
            return Computation.Preprocessing(terms_new.ToArray(), ref store);
        }
    }
}
