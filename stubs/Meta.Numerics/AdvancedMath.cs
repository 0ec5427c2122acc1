// Stand-in for Meta.Numerics.Functions.AdvancedMath: only the members the plug-in calls, each handed
// on to MathNet.Numerics.
using MathNet.Numerics;

namespace Meta.Numerics.Functions
{
    public static class AdvancedMath
    {
        public static double BesselY(double nu, double x)
        {
            return SpecialFunctions.BesselY(nu, x);
        }

        public static double LogGamma(double x)
        {
            return SpecialFunctions.GammaLn(x);
        }

        public static double Erf(double x)
        {
            return SpecialFunctions.Erf(x);
        }

        // ±1 gives ±∞.
        public static double InverseErf(double x)
        {
            return SpecialFunctions.ErfInv(x);
        }
    }
}
