namespace BrareRio.Revit
{
    /// <summary>
    /// A closed range of doubles.
    /// </summary>
    public class Interval
    {
        private readonly double m_min;
        private readonly double m_max;

        private Interval(double min, double max)
        {
            m_min = min;
            m_max = max;
        }

        /// <summary>
        /// The bounds may come in either order.
        /// </summary>
        public static Interval create(double a, double b)
        {
            return new Interval(System.Math.Min(a, b), System.Math.Max(a, b));
        }

        /// <summary>
        /// The bounds belong to the interval, within the default tolerance of Utils.Math.
        /// </summary>
        public bool contains(double val)
        {
            return BrareRio.Utils.Math.isGreaterOrEqual(val, m_min) && BrareRio.Utils.Math.isLessOrEqual(val, m_max);
        }
    }
}
