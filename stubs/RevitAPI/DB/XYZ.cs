// Stand-in for the Revit API: a point or vector in model space.
using System;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        internal const double c_tol = 1e-9;

        public XYZ() : this(0, 0, 0) { }

        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        /// <summary>The coordinate by index: 0 is X, 1 is Y, 2 is Z.</summary>
        public double this[int index] => index == 0 ? X : index == 1 ? Y : index == 2 ? Z : throw new ArgumentOutOfRangeException(nameof(index));

        public static XYZ Zero => new XYZ(0, 0, 0);
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);

        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator -(XYZ a) => new XYZ(-a.X, -a.Y, -a.Z);
        public static XYZ operator *(XYZ a, double s) => new XYZ(a.X * s, a.Y * s, a.Z * s);
        public static XYZ operator *(double s, XYZ a) => a * s;
        public static XYZ operator /(XYZ a, double s) => new XYZ(a.X / s, a.Y / s, a.Z / s);

        public XYZ Negate() => -this;

        /// <summary>The coordinates in parentheses, as Revit writes them.</summary>
        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F9}, {1:F9}, {2:F9})", X, Y, Z);

        /// <summary>True when every coordinate is within the stand-in's model extent, 1e5 feet from the origin.</summary>
        public static bool IsWithinLengthLimits(XYZ point) =>
            Math.Abs(point.X) <= 1e5 && Math.Abs(point.Y) <= 1e5 && Math.Abs(point.Z) <= 1e5;

        public double DotProduct(XYZ o) => X * o.X + Y * o.Y + Z * o.Z;

        public XYZ CrossProduct(XYZ o) => new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);

        public double GetLength() => Math.Sqrt(DotProduct(this));

        public bool IsZeroLength() => GetLength() <= c_tol;

        /// <summary>A zero vector stays zero.</summary>
        public XYZ Normalize() => IsZeroLength() ? Zero : this / GetLength();

        public double DistanceTo(XYZ o) => (this - o).GetLength();

        public bool IsAlmostEqualTo(XYZ o) => IsAlmostEqualTo(o, c_tol);

        public bool IsAlmostEqualTo(XYZ o, double tol) => DistanceTo(o) <= tol;

        /// <summary>Angle in [0, pi].</summary>
        public double AngleTo(XYZ o)
        {
            var c = Normalize().DotProduct(o.Normalize());
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, c)));
        }

        /// <summary>Counter-clockwise angle about normal, in [0, 2 pi), from this to right, both
        /// taken in the plane normal to normal.</summary>
        public double AngleOnPlaneTo(XYZ right, XYZ normal)
        {
            var n = normal.Normalize();
            var a = (this - n * DotProduct(n)).Normalize();
            var b = (right - n * right.DotProduct(n)).Normalize();
            var angle = Math.Atan2(a.CrossProduct(b).DotProduct(n), a.DotProduct(b));
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }
    }
}
