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
            // Points within tol can lie on both sides of any grid line, so every point hashes
            // alike and Equals decides.
            return 0;
        }
    }
}
