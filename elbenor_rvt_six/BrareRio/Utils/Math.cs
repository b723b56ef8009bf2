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
        public static bool isLess(this double a, double b, double tol = c_defaultTol)
        {
            return a < b - tol;
        }

        public static bool isGreaterOrEqual(this double a, double b, double tol = c_defaultTol)
        {
            return !isLess(a, b, tol);
        }

        public static bool isLessOrEqual(this double a, double b, double tol = c_defaultTol)
        {
            return !isGreater(a, b, tol);
        }

        public static double abs(this double a)
        {
            return System.Math.Abs(a);
        }

        /// <summary>
        /// The mean of the two values.
        /// </summary>
        public static double avg(this double a, double b)
        {
            return (a + b) * 0.5;
        }

        public static double Round(this double a, int digits)
        {
            return System.Math.Round(a, digits);
        }

        /// <summary>
        /// The value's place in the range from min (0) to max (1); values outside it are taken
        /// as its ends.
        /// </summary>
        public static double normalize(this double a, double min, double max)
        {
            return (System.Math.Min(System.Math.Max(a, min), max) - min) / (max - min);
        }
    }
}
