using System;

namespace BrareRio.Geometry
{
    /// <summary>
    /// Numerical integration by the 8-point Gauss-Legendre rule, exact for polynomials up to
    /// degree 15.
    /// </summary>
    internal static class GaussLegendre
    {
        private static readonly double[] s_nodes = { -0.9602898564975363, -0.7966664774136267, -0.5255324099163290, -0.1834346424956498, 0.1834346424956498, 0.5255324099163290, 0.7966664774136267, 0.9602898564975363 };
        private static readonly double[] s_weights = { 0.1012285362903763, 0.2223810344533745, 0.3137066458778873, 0.3626837833783620, 0.3626837833783620, 0.3137066458778873, 0.2223810344533745, 0.1012285362903763 };

        /// <summary>
        /// The integral of f from a to b.
        /// </summary>
        public static double integrate(Func<double, double> f, double a, double b)
        {
            double half = 0.5 * (b - a), mid = 0.5 * (a + b), res = 0;
            for (int i = 0; i < s_nodes.Length; ++i)
            {
                res += s_weights[i] * f(mid + half * s_nodes[i]);
            }
            return res * half;
        }
    }
}
