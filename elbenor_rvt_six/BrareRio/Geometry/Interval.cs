using System;

namespace BrareRio.Geometry
{
    /// <summary>
    /// A range of parameters from I0 to I1. The bounds keep the order they are given in, so
    /// minVal and maxVal sort them.
    /// </summary>
    public class Interval
    {
        public Interval(double i0, double i1)
        {
            I0 = i0;
            I1 = i1;
        }

        public double I0 { get; }
        public double I1 { get; }

        public double start() { return I0; }
        public double end() { return I1; }
        public double minVal() { return Math.Min(I0, I1); }
        public double maxVal() { return Math.Max(I0, I1); }
        public double mid() { return 0.5 * (I0 + I1); }
        public double length() { return maxVal() - minVal(); }

        /// <summary>
        /// The bounds belong to the interval, within the default tolerance of Utils.Math.
        /// </summary>
        public bool contains(double val)
        {
            return Utils.Math.isGreaterOrEqual(val, minVal()) && Utils.Math.isLessOrEqual(val, maxVal());
        }

        /// <summary>
        /// The interval widened by tol at both ends (narrowed for a negative tol) holds val.
        /// </summary>
        public bool contains(double val, double tol)
        {
            return val >= minVal() - tol && val <= maxVal() + tol;
        }
    }
}
