/*
 * Runs one worksheet line per test through Worksheet, which parses it with TermsConverter,
 * preprocesses it and evaluates it numerically with the plug-in registered. AssertResult then
 * compares the result element by element with the expected text, within a relative 1e-9. Vector
 * inputs are three-element columns written as mat(…, 3, 1), so each expected value is a 3×2 table
 * with input and result side by side. One test instead calls getCDF directly, so that a bound can
 * stay symbolic until after the call, and the Random tests check only shape and range.
 */
using System.Linq;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;
using Xunit;

namespace StatisticalTools.Tests
{
    /// <summary>
    /// One worksheet call of each function, in its vector form where it has one, so that the
    /// n×2 table (input, result) is checked too, and the calls that once went wrong.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// With a scalar count, CDF.Binomial(2, 0.3) tabulates k = 0..2: 0.7² = 0.49, then 0.49 +
        /// 2·0.3·0.7 = 0.91, then 1. The scalar rows (Geometric at −1, GeometricShifted at 0.5,
        /// Poisson at −1) check that a point below the support gives a plain 0 rather than a
        /// matrix. UniformDiscrete at 3.4 over 1..6 counts 3 of the 6 values, which gives 0.5.
        /// </summary>
        [Theory]
        [InlineData("CDF.Binomial(2, 0.3)", "0 0.49; 1 0.91; 2 1")]
        [InlineData("CDF.Exponential(mat(0, 1, 2, 3, 1))", "0 0; 1 0.6321205588; 2 0.8646647168")]
        [InlineData("CDF.F(mat(0.5, 1, 2, 3, 1), 3, 7)", "0.5 0.3059636124; 1 0.5529203865; 2 0.7973063575")]
        [InlineData("CDF.Geometric(mat(0, 1, 2, 3, 1), 0.5)", "0 0.5; 1 0.75; 2 0.875")]
        [InlineData("CDF.Geometric(-1, 0.5)", "0")]
        [InlineData("CDF.GeometricShifted(mat(1, 2, 3, 3, 1), 0.5)", "1 0.5; 2 0.75; 3 0.875")]
        [InlineData("CDF.GeometricShifted(0.5, 0.3)", "0")]
        [InlineData("CDF.Normal(mat(-1, 0, 1, 3, 1))", "-1 0.1586552539; 0 0.5; 1 0.8413447461")]
        [InlineData("CDF.Poisson(mat(0, 1, 2, 3, 1), 2)", "0 0.1353352832; 1 0.4060058497; 2 0.6766764162")]
        [InlineData("CDF.Poisson(-1)", "0")]
        [InlineData("CDF.Rayleigh(mat(-1, 1, 2, 3, 1))", "-1 0; 1 0.3934693403; 2 0.8646647168")]
        [InlineData("CDF.t(mat(-1, 0, 2, 3, 1), 3)", "-1 0.1955011095; 0 0.5; 2 0.9303370157")]
        [InlineData("CDF.Uniform(mat(-1, 1, 2, 3, 1), 0, 4)", "-1 0; 1 0.25; 2 0.5")]
        [InlineData("CDF.UniformDiscrete(mat(0, 1, 3.4, 3, 1), 1, 6)", "0 0; 1 0.1666666667; 3.4 0.5")]
        [InlineData("CDF.Weibull(mat(-1, 0.5, 2, 3, 1), 1, 2)", "-1 0; 0.5 0.2211992169; 2 0.9816843611")]
        public void CDF(string line, string expected)
        {
            // AssertResult takes the shape from the expected text: three ';'-separated rows
            // holding six numbers must give a 3×2 result.
            Worksheet.AssertResult(line, expected);
        }

        // A bound still unknown leaves the element's comparisons to the end; once it is known,
        // a point below it gives 0, not a negative ratio.
        [Fact]
        public void CDFWithAnUnknownBound()
        {
            // The worksheet is bypassed so that the lower bound can be passed as the bare name a,
            // which has no value yet; the last argument is given as null.
            Term[] cdf = StatisticalTools.CDF.UniformDiscrete.getCDF(TermsConverter.ToTerms("mat(0, 3, 7, 3, 1)"), TermsConverter.ToTerms("a"), TermsConverter.ToTerms("6"), null);
            // Replacing every term named a with the number 2 acts as a later assignment a = 2, so
            // the deferred comparisons can now be evaluated numerically.
            Term[] known = cdf.Select(term => term.Text == "a" ? new Term("2", TermType.Number, 0) : term).ToArray();
            Store store = null;
            // With a = 2 and b = 6, the five values 2..6 are counted. x = 0 lies below a and gives
            // 0; x = 3 covers 2 and 3, giving 2/5 = 0.4; x = 7 lies past b and gives 1. Elements
            // are read row by row and rounded to 10 decimals, because Assert.Equal compares
            // doubles exactly.
            Assert.Equal(new double[] { 0, 0, 3, 0.4, 7, 1 }, Computation.NumericCalculation(known, ref store).obj.Elements.Select(z => System.Math.Round(z.Real, 10)));
        }

        /// <summary>
        /// For the discrete quantiles, each expected value is the smallest k whose CDF reaches p.
        /// Geometric(0.5) has CDF 0.5, 0.75, 0.875, 0.9375 at k = 0..3, so p = 0.3, 0.6, 0.9 give
        /// 0, 1, 3, and the shifted form adds 1. For UniformDiscrete over 1..6, p = 0.51 passes 3/6
        /// and stops at 4. For Poisson(0.9999, 0.001), CDF(0) ≈ 0.9990 falls short, so the result
        /// is 1; p = 1 gives ∞.
        /// </summary>
        [Theory]
        [InlineData("ICDF.Binomial(mat(0.1, 0.5, 0.95, 3, 1), 10, 0.3)", "0.1 1; 0.5 3; 0.95 5")]
        [InlineData("ICDF.Cauchy(mat(0.1, 0.5, 0.9, 3, 1), 1, 2)", "0.1 -5.155367074; 0.5 1; 0.9 7.155367074")]
        [InlineData("ICDF.ChiSquare(mat(0.05, 0.5, 0.95, 3, 1), 10)", "0.05 3.940299136; 0.5 9.341817766; 0.95 18.30703805")]
        [InlineData("ICDF.Exponential(mat(0.1, 0.5, 0.9, 3, 1), 2)", "0.1 0.05268025783; 0.5 0.3465735903; 0.9 1.151292546")]
        [InlineData("ICDF.F(mat(0.05, 0.5, 0.95, 3, 1), 5, 10)", "0.05 0.2111904288; 0.5 0.9319331609; 0.95 3.325834530")]
        [InlineData("ICDF.Geometric(mat(0.3, 0.6, 0.9, 3, 1), 0.5)", "0.3 0; 0.6 1; 0.9 3")]
        [InlineData("ICDF.GeometricShifted(mat(0.3, 0.6, 0.9, 3, 1), 0.5)", "0.3 1; 0.6 2; 0.9 4")]
        [InlineData("ICDF.Normal(mat(0.1, 0.5, 0.975, 3, 1))", "0.1 -1.281551566; 0.5 0; 0.975 1.959963985")]
        [InlineData("ICDF.Poisson(mat(0.2, 0.5, 0.9, 3, 1))", "0.2 0; 0.5 1; 0.9 2")]
        [InlineData("ICDF.Poisson(0.9999, 0.001)", "1")]
        [InlineData("ICDF.Poisson(1, 0.5)", "∞")]
        [InlineData("ICDF.Poisson(mat(0.5, 1, 2, 1), 0.5)", "0.5 0; 1 ∞")]
        [InlineData("ICDF.Rayleigh(mat(0.1, 0.5, 0.9, 3, 1))", "0.1 0.4590436050; 0.5 1.177410023; 0.9 2.145966026")]
        [InlineData("ICDF.t(mat(0.05, 0.9, 0.975, 3, 1), 10)", "0.05 -1.812461123; 0.9 1.372183641; 0.975 2.228138852")]
        [InlineData("ICDF.Uniform(mat(0.1, 0.25, 0.9, 3, 1), 2, 10)", "0.1 2.8; 0.25 4; 0.9 9.2")]
        [InlineData("ICDF.UniformDiscrete(mat(0.2, 0.51, 1, 3, 1), 1, 6)", "0.2 2; 0.51 4; 1 6")]
        [InlineData("ICDF.Weibull(mat(0.1, 0.5, 0.9, 3, 1), 2, 3)", "0.1 0.9446174371; 0.5 1.769994089; 0.9 2.641000957")]
        public void ICDF(string line, string expected)
        {
            Worksheet.AssertResult(line, expected);
        }

        /// <summary>
        /// pdf.Binomial(2, 0.3) lists every mass: 0.49, 0.42, 0.09. Geometric(0.25) is 0.25·0.75^k.
        /// For Uniform on [2;6], the density is 0 at 1 but 1/4 at the end point 6, so the upper
        /// bound counts as inside.
        /// </summary>
        [Theory]
        [InlineData("pdf.Binomial(2, 0.3)", "0 0.49; 1 0.42; 2 0.09")]
        [InlineData("pdf.Geometric(mat(0, 1, 2, 3, 1), 0.25)", "0 0.25; 1 0.1875; 2 0.140625")]
        [InlineData("pdf.GeometricShifted(mat(1, 2, 3, 3, 1), 0.2)", "1 0.2; 2 0.16; 3 0.128")]
        [InlineData("pdf.Rayleigh(mat(0.5, 1, 3, 3, 1), 2)", "0.5 0.1211541543; 1 0.2206242256; 3 0.2434893505")]
        [InlineData("pdf.t(mat(0, 1, -2, 3, 1), 5)", "0 0.3796066898; 1 0.2196797974; -2 0.06509031033")]
        [InlineData("pdf.Uniform(mat(1, 4, 6, 3, 1), 2, 6)", "1 0; 4 0.25; 6 0.25")]
        [InlineData("pdf.Weibull(mat(0.5, 1, 1.5, 3, 1))", "0.5 0.6065306597; 1 0.3678794412; 1.5 0.2231301601")]
        public void pdf(string line, string expected)
        {
            Worksheet.AssertResult(line, expected);
        }

        /// <summary>
        /// Heaviside(x, 2) moves the step to 2 and gives 0.5 exactly at it. The single
        /// BetaRegularized row with 100, 100 and the GammaRegularized.Q rows with 200 check large
        /// parameters. Q(3, 0) is 1.
        /// </summary>
        [Theory]
        [InlineData("erfinv(mat(0.1, 0.5, 0.9, 3, 1))", "0.1 0.08885599049; 0.5 0.4769362762; 0.9 1.163087154")]
        [InlineData("Heaviside(mat(1, 2, 3, 3, 1), 2)", "1 0; 2 0.5; 3 1")]
        [InlineData("BesselY(0, mat(1, 2, 3, 3, 1))", "1 0.08825696422; 2 0.5103756726; 3 0.3768500100")]
        [InlineData("BetaRegularized(mat(0.1, 0.5, 0.9, 3, 1), 2, 3)", "0.1 0.0523; 0.5 0.6875; 0.9 0.9963")]
        [InlineData("BetaRegularized(0.45, 100, 100)", "0.07838793271")]
        [InlineData("GammaRegularized.Q(3, mat(0, 1, 4, 3, 1))", "0 1; 1 0.9196986029; 4 0.2381033056")]
        [InlineData("GammaRegularized.Q(200, 200)", "0.4905965820")]
        [InlineData("GammaRegularized.Q(200, 250)", "0.0004822127596")]
        public void Tools(string line, string expected)
        {
            Worksheet.AssertResult(line, expected);
        }

        [Fact]
        public void Random()
        {
            // Random(r, c) gives an r×c matrix. The upper limit 0.999999999999 makes an element
            // equal to 1 fail the test.
            TValue matrix = Worksheet.Evaluate("Random(2, 3)");
            Assert.Equal((2, 3), (matrix.Rows, matrix.Cols));
            Assert.All(matrix.Elements, z => Assert.InRange(z.Real, 0, 0.999999999999));
        }

        [Fact]
        public void RandomN()
        {
            // Although the bounds are passed as 10 then 1, every element must be a whole number
            // from 1 to 10 inclusive. The message names the value that fails.
            TValue matrix = Worksheet.Evaluate("Random.N(2, 3, 10, 1)");
            Assert.Equal((2, 3), (matrix.Rows, matrix.Cols));
            Assert.All(matrix.Elements, z => Assert.True(z.Real >= 1 && z.Real <= 10 && z.Real == System.Math.Floor(z.Real), z.Real + " is not an integer in [1;10]"));
        }
    }
}
