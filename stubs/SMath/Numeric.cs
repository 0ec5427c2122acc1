// Stand-in for the host program's numeric results (SMath.Math.Numeric): a complex number or a
// matrix of them, stored row by row.
using System.Collections.Generic;
using System.Globalization;
using System.Numerics;
using SMath.Manager;

namespace SMath.Math.Numeric
{
    public class TValue
    {
        public int Rows { get; }
        public int Cols { get; }
        public Complex[] Elements { get; }

        public bool IsMatrix => Rows > 0;

        public TValue(Complex number)
        {
            Elements = new[] { number };
        }

        public TValue(int rows, int cols, Complex[] elements)
        {
            Rows = rows;
            Cols = cols;
            Elements = elements;
        }

        // The real part of a number; NaN for a matrix.
        public double ToDouble()
        {
            return IsMatrix ? double.NaN : Elements[0].Real;
        }

        // A number as one term (a complex one as re + im*i); a matrix as its elements, rows, cols, mat.
        public Term[] ToTerms()
        {
            List<Term> terms = new List<Term>();
            foreach (Complex z in Elements)
            {
                terms.Add(new Term(Text(z.Real), TermType.Number, 0));
                if (z.Imaginary != 0)
                {
                    terms.Add(new Term(Text(z.Imaginary), TermType.Number, 0));
                    terms.Add(new Term("i", TermType.Constant, 0));
                    terms.Add(new Term("*", TermType.Operator, 2));
                    terms.Add(new Term("+", TermType.Operator, 2));
                }
            }
            if (IsMatrix)
            {
                terms.Add(new Term(Rows.ToString(), TermType.Number, 0));
                terms.Add(new Term(Cols.ToString(), TermType.Number, 0));
                terms.Add(new Term(Functions.Mat, TermType.Function, Elements.Length + 2));
            }
            return terms.ToArray();
        }

        // Invariant round-trip text; ∞ as "∞".
        public static string Text(double x)
        {
            if (double.IsInfinity(x))
            {
                return x > 0 ? "∞" : "-∞";
            }
            return (x == 0 ? 0.0 : x).ToString("R", CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            if (IsMatrix)
            {
                return TermsConverter.ToString(ToTerms());
            }
            Complex z = Elements[0];
            return z.Imaginary == 0 ? Text(z.Real) : Text(z.Real) + (z.Imaginary < 0 ? "" : "+") + Text(z.Imaginary) + "*i";
        }
    }

    public class TNumber
    {
        public TValue obj;

        public TNumber(double number) : this(new TValue(number))
        {
        }

        public TNumber(TValue value)
        {
            obj = value;
        }

        public static explicit operator TNumber(double number)
        {
            return new TNumber(number);
        }
    }
}
