/*
 * Pins the rules that each worksheet function keeps, with one xUnit row per case. These cover
 * every argument count on a scalar, the Errors id thrown for each bad argument, the quantile ends
 * p = 0 and p = 1, swapped bounds, points on the edge of a support, and the shapes of the Random
 * results. Values go through Worksheet.AssertResult, and errors through Worksheet.Error, which
 * requires a MathException and returns its ErrorId. The last two tests check that preprocessing
 * leaves a call with an unknown argument as written, and that the plug-in's help list names each
 * function and gives each entry a description.
 */
using System.Linq;
using SMath.Manager;
using SMath.Math.Numeric;
using Xunit;

namespace StatisticalTools.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the worksheet functions rest on.
    /// </summary>
    public class RuleTests
    {
        // Each argument count of each function, on a scalar (the job tests take vectors).
        [Theory]
        [InlineData("CDF.Binomial(1, 2, 0.5)", "0.75")]
        [InlineData("CDF.Exponential(1)", "0.6321205588")]
        [InlineData("CDF.Exponential(3, 0.25)", "0.5276334473")]
        [InlineData("CDF.F(2, 4, 8)", "0.8125")]
        [InlineData("CDF.Geometric(2, 0.5)", "0.875")]
        [InlineData("CDF.GeometricShifted(2, 0.5)", "0.75")]
        [InlineData("CDF.Normal(1)", "0.8413447461")]
        [InlineData("CDF.Normal(1, 2)", "0.1586552539")]
        [InlineData("CDF.Normal(2.5, 1, 0.5)", "0.9986501020")]
        [InlineData("CDF.Poisson(1.7)", "0.7357588823")]
        [InlineData("CDF.Poisson(3, 2.5)", "0.7575761331")]
        [InlineData("CDF.Rayleigh(1)", "0.3934693403")]
        [InlineData("CDF.Rayleigh(3, 2)", "0.6753475326")]
        [InlineData("CDF.t(1)", "0.75")]
        [InlineData("CDF.t(2, 5)", "0.9490302606")]
        [InlineData("CDF.Uniform(1, 0, 4)", "0.25")]
        [InlineData("CDF.UniformDiscrete(3.4, 1, 6)", "0.5")]
        [InlineData("CDF.Weibull(1)", "0.6321205588")]
        [InlineData("CDF.Weibull(2, 1.5, 3)", "0.9065538898")]
        public void CDFScalarForms(string line, string expected)
        {
            // Worked values: Binomial(1, 2, 0.5) = 0.25 + 0.5 = 0.75. Normal(1, 2) with mean 2 is
            // Φ(−1) = 0.1587. CDF.t(1) = 0.75 and CDF.Weibull(1) = 1 − e⁻¹ match one degree of
            // freedom and the exponential, so the shorter forms fall back to those defaults.
            // UniformDiscrete(3.4, 1, 6) counts 3 of 6 values, giving 0.5.
            Worksheet.AssertResult(line, expected);
        }

        /// <summary>
        /// Defaults show in the one-argument forms: ICDF.t(0.975) = 12.706 and ICDF.ChiSquare(0.95)
        /// = 3.841 are the one-degree-of-freedom quantiles, and ICDF.Weibull(0.5) = ln 2, the same
        /// as ICDF.Exponential(0.5). Location and scale act linearly: Normal(0.975, 10, 2) = 10 +
        /// 2·1.96 = 13.92, and Rayleigh(0.5, 2) is twice Rayleigh(0.5).
        /// </summary>
        [Theory]
        [InlineData("ICDF.Binomial(0.5, 10, 0.3)", "3")]
        [InlineData("ICDF.Cauchy(0.75)", "1")]
        [InlineData("ICDF.Cauchy(0.975, 0, 2)", "25.41240947")]
        [InlineData("ICDF.ChiSquare(0.95)", "3.841458821")]
        [InlineData("ICDF.ChiSquare(0.95, 10)", "18.30703805")]
        [InlineData("ICDF.Exponential(0.5)", "0.6931471806")]
        [InlineData("ICDF.Exponential(0.95, 0.5)", "5.991464547")]
        [InlineData("ICDF.F(0.5)", "1")]
        [InlineData("ICDF.F(0.95, 5, 10)", "3.325834530")]
        [InlineData("ICDF.Geometric(0.9, 0.5)", "3")]
        [InlineData("ICDF.GeometricShifted(0.9, 0.5)", "4")]
        [InlineData("ICDF.Normal(0.975)", "1.959963985")]
        [InlineData("ICDF.Normal(0.975, 10, 2)", "13.91992797")]
        [InlineData("ICDF.Poisson(0.5)", "1")]
        [InlineData("ICDF.Poisson(0.9, 3.5)", "6")]
        [InlineData("ICDF.Rayleigh(0.5)", "1.177410023")]
        [InlineData("ICDF.Rayleigh(0.5, 2)", "2.354820045")]
        [InlineData("ICDF.t(0.975)", "12.70620474")]
        [InlineData("ICDF.t(0.975, 10)", "2.228138852")]
        [InlineData("ICDF.Uniform(0.25, 2, 10)", "4")]
        [InlineData("ICDF.UniformDiscrete(0.5, 1, 6)", "3")]
        [InlineData("ICDF.Weibull(0.5)", "0.6931471806")]
        [InlineData("ICDF.Weibull(0.5, 2, 3)", "1.769994089")]
        public void ICDFScalarForms(string line, string expected)
        {
            Worksheet.AssertResult(line, expected);
        }

        /// <summary>
        /// pdf.t(0) = 1/π, the Cauchy peak. pdf.Rayleigh(1, 2) = (1/4)·e^(−1/8) = 0.2206.
        /// pdf.Weibull(1, 1, 2) = 2/e. pdf.Binomial(2, 5, 0.3) = 10·0.09·0.343 = 0.3087.
        /// </summary>
        [Theory]
        [InlineData("pdf.Binomial(2, 5, 0.3)", "0.3087")]
        [InlineData("pdf.Geometric(2, 0.5)", "0.125")]
        [InlineData("pdf.GeometricShifted(1, 0.5)", "0.5")]
        [InlineData("pdf.Rayleigh(1)", "0.6065306597")]
        [InlineData("pdf.Rayleigh(1, 2)", "0.2206242256")]
        [InlineData("pdf.t(0)", "0.3183098862")]
        [InlineData("pdf.t(1.5, 3)", "0.1200171745")]
        [InlineData("pdf.Uniform(3, 2, 6)", "0.25")]
        [InlineData("pdf.Weibull(1)", "0.3678794412")]
        [InlineData("pdf.Weibull(1, 1, 2)", "0.7357588823")]
        public void pdfScalarForms(string line, string expected)
        {
            Worksheet.AssertResult(line, expected);
        }

        /// <summary>
        /// Heaviside(−1) is 0, and with the step moved to 2, Heaviside(3, 2) is 1.
        /// GammaRegularized.Q(2, 1) = 2/e = 0.7358.
        /// </summary>
        [Theory]
        [InlineData("erfinv(0.5)", "0.4769362762")]
        [InlineData("Heaviside(-1)", "0")]
        [InlineData("Heaviside(3, 2)", "1")]
        [InlineData("BesselY(0, 1)", "0.08825696422")]
        [InlineData("BetaRegularized(0.3, 2, 3)", "0.3483")]
        [InlineData("GammaRegularized.Q(2, 1)", "0.7357588823")]
        public void ToolsScalarForms(string line, string expected)
        {
            Worksheet.AssertResult(line, expected);
        }

        // Bad arguments give their Errors member.
        [Theory]
        [InlineData("CDF.Binomial(1, 2, 1.5)", Errors.Cross)]
        [InlineData("CDF.Exponential(1, 0)", Errors.InvalidParameter)]
        [InlineData("CDF.F(1, 0, 3)", Errors.InvalidParameter)]
        [InlineData("CDF.Geometric(2, 0)", Errors.Cross)]
        [InlineData("CDF.GeometricShifted(2, 1.5)", Errors.Cross)]
        [InlineData("CDF.Normal(1, 0, -1)", Errors.InvalidParameter)]
        [InlineData("CDF.Poisson(1, 0)", Errors.ArgumentOutOfBounds)]
        [InlineData("CDF.Rayleigh(1, 0)", Errors.InvalidArgValue)]
        [InlineData("CDF.t(1, -2)", Errors.InvalidArgValue)]
        [InlineData("CDF.Weibull(1, 0, 2)", Errors.ArgumentOutOfRange)]
        public void CDFBadArguments(string line, Errors expected)
        {
            // Each function throws its own Errors id, even for the same kind of fault. For
            // example, a zero rate gives InvalidParameter in CDF.Exponential but
            // ArgumentOutOfBounds in CDF.Poisson, so each row pins the id of exactly one function.
            Assert.Equal(expected, Worksheet.Error(line));
        }

        /// <summary>
        /// For ICDF.F and ICDF.t, p = 1 throws PValueMustBeInRange. By contrast, QuantileEnds
        /// expects ∞ for p = 1 in Exponential, Geometric, Rayleigh and Weibull, so which functions
        /// accept the end point differs from one function to another.
        /// </summary>
        [Theory]
        [InlineData("ICDF.Binomial(0.5, 10, 1.2)", Errors.InvalidValue2)]
        [InlineData("ICDF.Cauchy(0.5, 0, -1)", Errors.ArgumentDomainError)]
        [InlineData("ICDF.ChiSquare(1.5)", Errors.PValueMustBeInRange)]
        [InlineData("ICDF.Exponential(0.5, 0)", Errors.ArgumentDomainError)]
        [InlineData("ICDF.F(1, 5, 10)", Errors.PValueMustBeInRange)]
        [InlineData("ICDF.Geometric(0.5, 0)", Errors.InvalidValue2)]
        [InlineData("ICDF.GeometricShifted(1.5, 0.5)", Errors.ArgumentNotInRange)]
        [InlineData("ICDF.Normal(0.5, 0, -1)", Errors.BadValue)]
        [InlineData("ICDF.Poisson(0.5, 0)", Errors.ExpectingPositiveIntegerNumber)]
        [InlineData("ICDF.Rayleigh(0.5, 0)", Errors.BadValue)]
        [InlineData("ICDF.t(1, 5)", Errors.PValueMustBeInRange)]
        [InlineData("ICDF.Uniform(1.2, 0, 1)", Errors.OutOfRange)]
        [InlineData("ICDF.UniformDiscrete(-0.1, 1, 6)", Errors.ArgumentNotInRange)]
        [InlineData("ICDF.Weibull(0.5, 0, 1)", Errors.BadArguments)]
        public void ICDFBadArguments(string line, Errors expected)
        {
            Assert.Equal(expected, Worksheet.Error(line));
        }

        /// <summary>
        /// pdf.GeometricShifted(0, 0.5) throws for a point below the shifted support, whereas
        /// CDF.GeometricShifted(0.5, 0.3) in the job tests returns 0 there.
        /// </summary>
        [Theory]
        [InlineData("pdf.Binomial(2, 5, 1.5)", Errors.BadArguments)]
        [InlineData("pdf.Geometric(2, 0)", Errors.BadArguments)]
        [InlineData("pdf.GeometricShifted(0, 0.5)", Errors.NewInDomain)]
        [InlineData("pdf.Rayleigh(1, 0)", Errors.InvalidTypes)]
        [InlineData("pdf.t(1, 0)", Errors.InvalidTypes)]
        [InlineData("pdf.Weibull(1, 0, 2)", Errors.NewInDomain)]
        public void pdfBadArguments(string line, Errors expected)
        {
            Assert.Equal(expected, Worksheet.Error(line));
        }

        /// <summary>
        /// BetaRegularized is given x = 1.5, outside [0;1], and GammaRegularized.Q a negative x;
        /// each throws its own id.
        /// </summary>
        [Theory]
        [InlineData("BetaRegularized(1.5, 2, 3)", Errors.Dimension)]
        [InlineData("GammaRegularized.Q(2, -1)", Errors.ValueError)]
        public void ToolsBadArguments(string line, Errors expected)
        {
            Assert.Equal(expected, Worksheet.Error(line));
        }

        /// <summary>
        /// A negative size throws ArgumentDomainError in both Random forms.
        /// </summary>
        [Theory]
        [InlineData("Random(-1)", Errors.ArgumentDomainError)]
        [InlineData("Random.N(-1, 1, 6)", Errors.ArgumentDomainError)]
        public void RandomBadArguments(string line, Errors expected)
        {
            Assert.Equal(expected, Worksheet.Error(line));
        }
        // The ends p = 0 and p = 1 of the quantile functions, scalar and vector.
        [Theory]
        [InlineData("ICDF.Normal(mat(0, 1, 2, 1))", "0 -∞; 1 ∞")]
        [InlineData("ICDF.Exponential(1, 2)", "∞")]
        [InlineData("ICDF.Geometric(1, 0.5)", "∞")]
        [InlineData("ICDF.GeometricShifted(1, 0.5)", "∞")]
        [InlineData("ICDF.Rayleigh(1)", "∞")]
        [InlineData("ICDF.Weibull(1)", "∞")]
        [InlineData("ICDF.Uniform(0, 2, 10)", "2")]
        [InlineData("ICDF.UniformDiscrete(1, 1, 6)", "6")]
        [InlineData("ICDF.Binomial(0, 10, 0.3)", "0")]
        public void QuantileEnds(string line, string expected)
        {
            // AssertResult turns "∞" and "−∞" into infinities. Its actual == expected test is what
            // lets them pass, because their difference is NaN and would fail the tolerance check.
            // For Normal, p = 0 and p = 1 give −∞ and ∞; for Uniform and UniformDiscrete they give
            // the finite bounds 2 and 6.
            Worksheet.AssertResult(line, expected);
        }

        // Bounds given as (b, a) are swapped.
        [Theory]
        [InlineData("CDF.Uniform(3, 4, 0)", "0.75")]
        [InlineData("CDF.UniformDiscrete(2, 6, 1)", "0.3333333333")]
        [InlineData("ICDF.Uniform(0.25, 10, 2)", "4")]
        [InlineData("pdf.Uniform(3, 6, 2)", "0.25")]
        public void BoundsInEitherOrder(string line, string expected)
        {
            // CDF.Uniform(3, 4, 0) is read as [0;4], giving 3/4. CDF.UniformDiscrete(2, 6, 1)
            // counts 2 of the values 1..6, giving 1/3.
            Worksheet.AssertResult(line, expected);
        }

        // Points outside the support, steps and poles.
        [Theory]
        [InlineData("CDF.Exponential(-1)", "0")]
        [InlineData("CDF.Weibull(-1, 1, 1.5)", "0")]
        [InlineData("CDF.Normal(mat(0.5, 1, 2, 1), 1, 0)", "0.5 0; 1 1")]
        [InlineData("CDF.Binomial(12, 10, 0.3)", "1")]
        [InlineData("pdf.Uniform(7, 2, 6)", "0")]
        [InlineData("pdf.Weibull(0, 1, 0.5)", "∞")]
        [InlineData("GammaRegularized.Q(2, 0)", "1")]
        public void EdgesOfTheSupport(string line, string expected)
        {
            // A Normal with standard deviation 0 becomes a step: 0 below the mean 1, and 1 at the
            // mean itself. CDF.Binomial(12, 10, 0.3) gives 1 past n = 10. With 0.5 as the last
            // Weibull argument, the density at 0 is infinite.
            Worksheet.AssertResult(line, expected);
        }

        [Theory]
        [InlineData("Random(0)", 0, 0, 0, 0.999999999999)]
        [InlineData("Random(3)", 3, 1, 0, 0.999999999999)]
        [InlineData("Random.N(3, 5)", 0, 0, 3, 5)]
        [InlineData("Random.N(4, 1, 6)", 4, 1, 1, 6)]
        public void RandomForms(string line, int rows, int cols, double min, double max)
        {
            // Random(3) must give a 3×1 column. Random(0) and Random.N(3, 5) are expected to
            // report 0 rows and 0 columns.
            TValue result = Worksheet.Evaluate(line);
            Assert.Equal((rows, cols), (result.Rows, result.Cols));
            // Assert.InRange includes both ends, so min and max themselves pass.
            Assert.All(result.Elements, z => Assert.InRange(z.Real, min, max));
        }

        [Fact]
        public void SymbolicArgumentStaysSymbolic()
        {
            // Because t has no value, preprocessing leaves the call in place.
            // TermsConverter.ToString writes a call as its name and its arguments joined by ", ",
            // so the text must come back exactly as typed.
            Assert.Equal("CDF.Normal(t, 0, 1)", TermsConverter.ToString(Worksheet.Preprocess("CDF.Normal(t, 0, 1)")));
        }

        [Fact]
        public void HelpListHoldsEveryFunction()
        {
            string[] names =
            {
                "CDF.Binomial", "CDF.Exponential", "CDF.F", "CDF.Geometric", "CDF.GeometricShifted", "CDF.Normal", "CDF.Poisson",
                "CDF.Rayleigh", "CDF.t", "CDF.Uniform", "CDF.UniformDiscrete", "CDF.Weibull", "ICDF.Binomial", "ICDF.Cauchy",
                "ICDF.ChiSquare", "ICDF.Exponential", "ICDF.F", "ICDF.Geometric", "ICDF.GeometricShifted", "ICDF.Normal",
                "ICDF.Poisson", "ICDF.Rayleigh", "ICDF.t", "ICDF.Uniform", "ICDF.UniformDiscrete", "ICDF.Weibull", "pdf.Binomial",
                "pdf.Geometric", "pdf.GeometricShifted", "pdf.Rayleigh", "pdf.t", "pdf.Uniform", "pdf.Weibull", "BesselY",
                "BetaRegularized", "GammaRegularized.Q", "Heaviside", "erfinv", "Random", "Random.N"
            };
            // A fresh Plugin is built here, separate from the one registered by Worksheet; only
            // its TermInfos list is read.
            TermInfo[] infos = new Plugin().TermInfos;
            // Distinct makes this compare sets of names: a missing or extra function fails, but a
            // name that appears in several entries does not.
            Assert.Equal(names.OrderBy(name => name), infos.Select(info => info.Text).Distinct().OrderBy(name => name));
            // Every entry, including repeats of a name, must carry a non-empty description.
            Assert.All(infos, info => Assert.False(string.IsNullOrEmpty(info.Description)));
        }
    }
}
