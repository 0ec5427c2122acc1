/*
 * Evaluates the Weibull density (k/λ)·(x/λ)^(k-1)·e^(-(x/λ)^k) for x ≥ 0, and 0 for x below 0.
 * LowLevelEvaluation uses 1 for scale λ and shape k in the one-argument form and calls the public
 * getPdf. That method checks both parameters and converts the points with sys2mat; a single point
 * goes straight to the private overload. For a vector it calls the private overload once per
 * element and assembles a two-column table of points and densities. The private overload writes
 * the density as a postfix if(...) expression and evaluates it against SharedFunctions.EmptyStore.
 */
using System;
using System.Collections.Generic;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;

namespace StatisticalTools.pdf
{
    public class Weibull
    {
        /// <summary>
        /// The name is shared by both TermInfo signatures and matched in IsSupport.
        /// </summary>
        public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("pdf.Weibull");

        /// <summary>
        /// One-argument signature: the points only, with scale and shape both taken as 1.
        /// </summary>
        public static TermInfo GetTermInfos_1()
        {
            return new TermInfo(Weibull.SMathPrimitiveName, TermType.Function, "Returns the Standard Weibull pdf (λ = 1 and k = 1) evaluated in \"1:variable\" points.",
                FunctionSections.Math, true,
                new ArgumentInfo(ArgumentSections.Text));
        }

        /// <summary>
        /// Three-argument signature: the points, then scale, then shape, matching the order
        /// LowLevelEvaluation reads them.
        /// </summary>
        public static TermInfo GetTermInfos_3()
        {
            return new TermInfo(Weibull.SMathPrimitiveName, TermType.Function, "Returns the Weibull pdf evaluated in \"1:variable\" points, using assigned \"2:number\" scale parameter and the \"3:number\" shape parameter.",
                FunctionSections.Math, true,
                new ArgumentInfo(ArgumentSections.Text),
                new ArgumentInfo(ArgumentSections.Numeric),
                new ArgumentInfo(ArgumentSections.Numeric));
        }

        /// <summary>
        /// Only one or three arguments are accepted; a two-argument call is not handled.
        /// </summary>
        public static bool IsSupport(Term root)
        {
            if ((root.Text == Weibull.SMathPrimitiveName) &&
                ((root.ArgsCount == 1) || (root.ArgsCount == 3)))
                return true;
            else
                return false;
        }

        public static bool LowLevelEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
        {
            Term[] values = Computation.Preprocessing(args[0], ref context);
            // With one argument, scale and shape each become the single number term 1. With three
            // arguments they are args[1] and args[2], preprocessed in the caller's context.
            Term[] scale = (root.ArgsCount == 3) ? Computation.Preprocessing(args[1], ref context) : new Term[] { new Term("1", TermType.Number, 0) };
            Term[] shape = (root.ArgsCount == 3) ? Computation.Preprocessing(args[2], ref context) : new Term[] { new Term("1", TermType.Number, 0) };
            result = getPdf(values, scale, shape, context);
            return true;
        }

        /// <summary>
        /// Returns a single density for a scalar, or a matrix pairing each point with its density
        /// for a vector.
        /// </summary>
        public static Term[] getPdf(Term[] values, Term[] scale, Term[] shape, Store store)
        {
            //sanatize
            Term one = new Term("1", TermType.Number, 0);
            // Scale and shape are evaluated numerically with no variable check. Zero or negative
            // values, such as λ = 0 or k = -1, raise NewInDomain before any terms are built.
            if (Computation.NumericCalculation(scale, ref store).obj.ToDouble() <= 0) //scale can be only positive
                throw new MathException(Errors.NewInDomain);
            if (Computation.NumericCalculation(shape, ref store).obj.ToDouble() <= 0) //shape can be only positive
                throw new MathException(Errors.NewInDomain);
            //
            values = SharedFunctions.sys2mat(values);
            // A count of 0 means a single value, a negative count raises BadArguments, and a
            // positive count is the vector length.
            int numel = SharedFunctions.GetNumOfElements(values);
            if (numel < 0)
                throw new MathException(Errors.BadArguments);
            else if (numel == 0) //just a single value
                return getPdf(values, scale, shape);
            // get a vector recursivly
            List<Term> terms = new List<Term>();
            // augment
            terms.AddRange(values);
            // Each element is passed as the unevaluated expression el(values, i), and the private
            // overload evaluates it and returns the density. The results become mat(d1, …, dn, n,
            // 1), which augment places beside values. For values [0;1] with λ = k = 1 the rows are
            // (0, 1) and (1, e^-1 ≈ 0.368).
            for (int i = 1; i <= numel; i++)
            {
                // get element
                Term[] ii = TermsConverter.ToTerms(i.ToString());
                // create a list of term array and add an el()- function
                List<Term> parsedTerms = new List<Term>();
                // augment
                parsedTerms.AddRange(values);
                // i
                parsedTerms.AddRange(ii);
                // el(
                parsedTerms.Add(new Term(Functions.El, TermType.Function, 2));
                //
                terms.AddRange(getPdf(parsedTerms.ToArray(), scale, shape)); // recurse the vector case
            }
            // append numel
            terms.Add(new Term(numel.ToString(), TermType.Number, 0));
            // append 1
            terms.Add(one);
            // append mat
            terms.Add(new Term(Functions.Mat, TermType.Function, numel + 2));
            // append augment
            terms.Add(new Term(Functions.Augment, TermType.Function, 2));
            // append eval
            terms.Add(new Term(Functions.Eval, TermType.Function, 1));

            // pre-process disassembles all calls and executes the innermost
            return Computation.Preprocessing(terms.ToArray(), ref store);

        }

        /// <summary>
        /// Builds if(x ≥ 0, k/λ · (x/λ)^(k-1) · exp(-(x/λ)^k), 0) in postfix, with the minus as a
        /// one-operand operator. For λ = 1, k = 2 and x = 1 this gives 2·1·e^-1 ≈ 0.736; for x = -1
        /// it gives 0.
        /// </summary>
        private static Term[] getPdf(Term[] values, Term[] scale, Term[] shape)
        {
            Term zero = new Term("0", TermType.Number, 0);
            Term one = new Term("1", TermType.Number, 0);
            // building up the term array starting from the back
            List<Term> pdfTerms = new List<Term>();
            // append values
            pdfTerms.AddRange(values);
            // append 0
            pdfTerms.Add(zero);
            // append ≥
            pdfTerms.Add(new Term("≥", TermType.Operator, 2));
            // append shape
            pdfTerms.AddRange(shape);
            // append scale
            pdfTerms.AddRange(scale);
            // append /
            pdfTerms.Add(new Term("/", TermType.Operator, 2));
            // append values
            pdfTerms.AddRange(values);
            // append scale
            pdfTerms.AddRange(scale);
            // append /
            pdfTerms.Add(new Term("/", TermType.Operator, 2));
            // append shape
            pdfTerms.AddRange(shape);
            // append 1
            pdfTerms.Add(one);
            // append -
            pdfTerms.Add(new Term("-", TermType.Operator, 2));
            // append ^
            pdfTerms.Add(new Term("^", TermType.Operator, 2));
            // append values
            pdfTerms.AddRange(values);
            // append scale
            pdfTerms.AddRange(scale);
            // append /
            pdfTerms.Add(new Term("/", TermType.Operator, 2));
            // append shape
            pdfTerms.AddRange(shape);
            // append ^
            pdfTerms.Add(new Term("^", TermType.Operator, 2));
            // append -
            pdfTerms.Add(new Term("-", TermType.Operator, 1));
            // append exp(
            pdfTerms.Add(new Term(Functions.Exp, TermType.Function, 1));
            // append *
            pdfTerms.Add(new Term("*", TermType.Operator, 2));
            // append *
            pdfTerms.Add(new Term("*", TermType.Operator, 2));
            // append 0
            pdfTerms.Add(zero);
            // append if(
            pdfTerms.Add(new Term(Functions.If, TermType.Function, 3));
            // pre-process disassembles all calls and executes the innermost
            try
            { 
                // Evaluated against SharedFunctions.EmptyStore, not the store given to the public
                // overload.
                Term[] result = Computation.Preprocessing(pdfTerms.ToArray(), ref SharedFunctions.EmptyStore);
                return result;
            }
            catch (MathException me)
            {
                // A division-by-zero error is returned as a single ∞ term, typed as an operator.
                // Every other MathException is rethrown unchanged.
                if (me.ErrorId == Errors.NewDivisionByZero)
                    return new Term[] { new Term("∞", TermType.Operator, 0) };
                else throw;
            }
        }
    }
}
