using System;
using System.Collections.Generic;

namespace BrareRio.Geometry
{
    /// <summary>
    /// A piece of a vertical profile from station Start to End: a grade, a parabola
    /// h = h0 + g0 u + c u² (u = station - Start) or a circular arc about (CenterStation,
    /// CenterHeight). Pvi is the index of the profile point whose rounding the piece belongs to,
    /// -1 for a grade.
    /// </summary>
    public class VtbCalculatedSegment
    {
        internal double Start;
        internal double End;
        internal double H0;
        internal double G0;
        internal double C;
        internal bool IsCircle;
        internal double CenterStation;
        internal double CenterHeight;
        internal double Radius;
        // +1 when the arc bends upward (a sag), -1 for a crest.
        internal int Sense;
        internal int Pvi = -1;

        public bool isCurved()
        {
            return IsCircle || C != 0;
        }

        internal double height(double s)
        {
            if (IsCircle)
            {
                var dx = s - CenterStation;
                return CenterHeight - Sense * Math.Sqrt(Math.Max(Radius * Radius - dx * dx, 0));
            }
            var u = s - Start;
            return H0 + G0 * u + C * u * u;
        }

        internal double slope(double s)
        {
            if (IsCircle)
            {
                var dx = s - CenterStation;
                return Sense * dx / Math.Sqrt(Math.Max(Radius * Radius - dx * dx, 1e-30));
            }
            return G0 + 2 * C * (s - Start);
        }

        /// <summary>
        /// n points (station, height) evenly spaced from Start to End.
        /// </summary>
        public List<Point2d> getPolygonalApproximation(int n)
        {
            n = Math.Max(n, 2);
            var res = new List<Point2d>();
            for (int i = 0; i < n; ++i)
            {
                var s = Start + (End - Start) * i / (n - 1);
                res.Add(new Point2d(s, height(s)));
            }
            return res;
        }
    }
}
