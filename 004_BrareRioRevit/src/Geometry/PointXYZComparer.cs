using static BrareRio.Application;
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.Geometry {
    public class PointXYZComparer : IEqualityComparer<XYZ> {
        private readonly double m_tol;
        public PointXYZComparer(double tol) {
            this.m_tol = tol;
        }
        public bool Equals(XYZ a, XYZ b) {
            return a.DistanceTo(b) <= m_tol;
        }
        public int GetHashCode(XYZ val) {
            if (val == null) {
                return 0;
            }
            long x, y, z;
            try {
                // Hashes by rounding each coordinate to the nearest whole unit. Points within tol
                // that straddle a .5 boundary land in different buckets, so Distinct may keep
                // both.
                x = checked((long)Math.Round(val.X, 0));
                y = checked((long)Math.Round(val.Y, 0));
                z = checked((long)Math.Round(val.Z, 0));
            } catch (OverflowException e) {
                Instance.logError("CurveStationcomparer.mapToGrid() caued an overflow.", e);
                // Coordinates too large for a long all hash to the same value, so such points
                // still compare through Equals.
                x = long.MaxValue;
                y = long.MaxValue;
                z = long.MaxValue;
            }
            return (int)(x ^ (x >> 32) ^ y ^ (y >> 32) ^ z ^ (z >> 32));
        }
    }
}
