using System;
using System.Globalization;
using System.Linq;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;
using StatisticalTools;
using Xunit;

namespace StatisticalTools.Tests
{
    /// <summary>
    /// Does what the host does with a typed worksheet line: the plug-in's entry class is
    /// registered once, the line is read, preprocessed and evaluated.
    /// </summary>
    public static class Worksheet
    {
        static Worksheet()
        {
            Computation.Register(new Plugin());
        }

        public static Term[] Preprocess(string line)
        {
            Store store = null;
            return Computation.Preprocessing(TermsConverter.ToTerms(line), ref store);
        }

        public static TValue Evaluate(string line)
        {
            Store store = null;
            return Computation.NumericCalculation(Preprocess(line), ref store).obj;
        }

        public static Errors Error(string line)
        {
            return Assert.Throws<MathException>(() => Evaluate(line)).ErrorId;
        }

        // expected: a number, or a matrix written row by row with rows separated by ';'
        // (values rounded to 10 significant digits, ∞ allowed).
        public static void AssertResult(string line, string expected)
        {
            string[] rows = expected.Split(';');
            double[] values = rows.SelectMany(row => row.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                .Select(text => text == "∞" ? double.PositiveInfinity : text == "-∞" ? double.NegativeInfinity : double.Parse(text, CultureInfo.InvariantCulture)).ToArray();
            TValue result = Evaluate(line);
            if (rows.Length > 1)
            {
                Assert.Equal((rows.Length, values.Length / rows.Length), (result.Rows, result.Cols));
            }
            else
            {
                Assert.False(result.IsMatrix, line + " gave a matrix");
            }
            for (int k = 0; k < values.Length; k++)
            {
                Assert.Equal(0, result.Elements[k].Imaginary);
                double actual = result.Elements[k].Real;
                Assert.True(actual == values[k] || Math.Abs(actual - values[k]) <= 1e-9 * Math.Max(1, Math.Abs(values[k])),
                    $"{line}: element {k + 1} is {actual}, expected {values[k]}");
            }
        }
    }
}
