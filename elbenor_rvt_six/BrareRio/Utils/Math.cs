namespace BrareRio.Utils
{
    /// <summary>
    /// Comparisons of doubles within a tolerance; without one, c_defaultTol applies.
    /// </summary>
    public static class Math
    {
        private const double c_defaultTol = 1e-9;

        public const double PI = System.Math.PI;

        public static bool isEqual(this double a, double b, double tol = c_defaultTol)
        {
            return System.Math.Abs(a - b) <= tol;
        }

        public static bool isAlmostEqualTo(this double a, double b, double tol = c_defaultTol)
        {
            return isEqual(a, b, tol);
        }

        public static bool isZero(this double a, double tol = c_defaultTol)
        {
            return isEqual(a, 0.0, tol);
        }

        /// <summary>
        /// Greater by more than tol.
        /// </summary>
        public static bool isGreater(this double a, double b, double tol = c_defaultTol)
        {
            return a > b + tol;
        }

        /// <summary>
        /// Less by more than tol.
        /// </summary>
        public static bool isLess(double a, double b, double tol = c_defaultTol)
        {
            return a < b - tol;
        }

        public static bool isGreaterOrEqual(double a, double b, double tol = c_defaultTol)
        {
            return !isLess(a, b, tol);
        }

        public static bool isLessOrEqual(double a, double b, double tol = c_defaultTol)
        {
            return !isGreater(a, b, tol);
        }
    }
}
