// Stand-in for the distributions of Meta.Numerics.Statistics.Distributions that the plug-in calls:
// each quantile is handed on to MathNet.Numerics.
using System;
using MathNet.Numerics;
using MathNet.Numerics.Distributions;

namespace Meta.Numerics.Statistics.Distributions
{
    public class StudentDistribution
    {
        private readonly double nu;

        public StudentDistribution(double nu)
        {
            this.nu = nu;
        }

        public double InverseLeftProbability(double p)
        {
            try
            {
                return StudentT.InvCDF(0, 1, nu, p);
            }
            catch (NonConvergenceException)
            {
                // MathNet searches only a bounded range; far tails are solved here instead.
                return Quantile.Bisect(x => StudentT.CDF(0, 1, nu, x), p, -1, 1);
            }
        }
    }

    public class ChiSquaredDistribution
    {
        private readonly int nu;

        public ChiSquaredDistribution(int nu)
        {
            this.nu = nu;
        }

        public double InverseLeftProbability(double p)
        {
            return ChiSquared.InvCDF(nu, p);
        }
    }

    public class FisherDistribution
    {
        private readonly double d1, d2;

        public FisherDistribution(double d1, double d2)
        {
            this.d1 = d1;
            this.d2 = d2;
        }

        public double InverseLeftProbability(double p)
        {
            try
            {
                return FisherSnedecor.InvCDF(d1, d2, p);
            }
            catch (NonConvergenceException)
            {
                return Quantile.Bisect(x => FisherSnedecor.CDF(d1, d2, x), p, 0, 1);
            }
        }
    }

    internal static class Quantile
    {
        // Widens [lo, hi] until it holds the quantile of the increasing cdf, then halves it. At p = 0
        // the lower end of the support (lo, or -∞ where lo < 0), at p = 1 +∞.
        public static double Bisect(Func<double, double> cdf, double p, double lo, double hi)
        {
            if (p <= 0 || p >= 1)
            {
                return p >= 1 ? double.PositiveInfinity : lo < 0 ? double.NegativeInfinity : lo;
            }
            while (cdf(hi) < p)
            {
                hi *= 2;
            }
            while (lo < 0 && cdf(lo) > p)
            {
                lo *= 2;
            }
            for (int i = 0; i < 2000 && lo < hi; i++)
            {
                double mid = (lo + hi) / 2;
                if (mid <= lo || mid >= hi)
                {
                    break;
                }
                if (cdf(mid) < p)
                {
                    lo = mid;
                }
                else
                {
                    hi = mid;
                }
            }
            return (lo + hi) / 2;
        }
    }
}
