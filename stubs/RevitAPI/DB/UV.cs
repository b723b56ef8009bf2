// Stand-in for the Revit API: a point or vector in a surface's parameter plane.
using System;

namespace Autodesk.Revit.DB
{
    public class UV
    {
        public UV() : this(0, 0) { }

        public UV(double u, double v) { U = u; V = v; }

        public double U { get; }
        public double V { get; }

        public static UV Zero => new UV(0, 0);
        public static UV BasisU => new UV(1, 0);
        public static UV BasisV => new UV(0, 1);

        public static UV operator +(UV a, UV b) => new UV(a.U + b.U, a.V + b.V);
        public static UV operator -(UV a, UV b) => new UV(a.U - b.U, a.V - b.V);
        public static UV operator -(UV a) => new UV(-a.U, -a.V);
        public static UV operator *(UV a, double s) => new UV(a.U * s, a.V * s);
        public static UV operator *(double s, UV a) => a * s;

        public double DotProduct(UV o) => U * o.U + V * o.V;

        public double GetLength() => Math.Sqrt(DotProduct(this));

        public bool IsZeroLength() => GetLength() <= XYZ.c_tol;

        /// <summary>A zero vector stays zero.</summary>
        public UV Normalize() => IsZeroLength() ? new UV(0, 0) : this * (1.0 / GetLength());

        public double DistanceTo(UV o) => (this - o).GetLength();

        public bool IsAlmostEqualTo(UV o, double tol) => DistanceTo(o) <= tol;
    }
}
