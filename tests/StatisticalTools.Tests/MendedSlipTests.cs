using Xunit;

namespace StatisticalTools.Tests
{
    /// <summary>
    /// Calls that gave wrong results in the first commit.
    /// </summary>
    public class MendedSlipTests
    {
        // Each element's density already holds k/λ; the vector path multiplied it in once more.
        [Fact]
        public void WeibullDensityOfAVectorWithScaleAndShape()
        {
            Worksheet.AssertResult("pdf.Weibull(mat(0.5, 1.5, 2, 1), 2, 3)", "0.5 0.09229654097; 1.5 0.5533447595");
        }

        // floor(x) − a + 1 values are counted; trunc(x) − a + (x ≥ 0) was one short at negative integers.
        [Theory]
        [InlineData("CDF.UniformDiscrete(-2, -3, 3)", "0.2857142857")]
        [InlineData("CDF.UniformDiscrete(-3, -3, 3)", "0.1428571429")]
        [InlineData("CDF.UniformDiscrete(mat(-2, -2.5, 2, 1), -3, 3)", "-2 0.2857142857; -2.5 0.1428571429")]
        public void UniformDiscreteAtNegativeIntegers(string line, string expected)
        {
            Worksheet.AssertResult(line, expected);
        }

        // The incomplete beta was computed at x = d1·v/(d1·v + d2) outside [0;1] before the sign of v was tested.
        [Fact]
        public void FisherBelowZero()
        {
            Worksheet.AssertResult("CDF.F(-0.5)", "0");
        }
    }
}
