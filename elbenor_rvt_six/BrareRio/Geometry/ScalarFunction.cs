using System;
using System.Collections.Generic;

namespace BrareRio.Geometry
{
    /// <summary>
    /// A real function of one variable on a range of x.
    /// </summary>
    public abstract class ScalarFunction
    {
        public abstract Interval x_range();

        public abstract double eval(double x);

        /// <summary>
        /// n points (x, f(x)) evenly spaced over the range, both ends included.
        /// </summary>
        public List<Point2d> getPolygonalApproximation(int n)
        {
            var range = x_range();
            n = Math.Max(n, 2);
            var res = new List<Point2d>();
            for (int i = 0; i < n; ++i)
            {
                var x = range.minVal() + range.length() * i / (n - 1);
                res.Add(new Point2d(x, eval(x)));
            }
            return res;
        }
    }
}
