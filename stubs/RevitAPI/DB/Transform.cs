// Stand-in for the Revit API: an affine map held as origin and three basis vectors.
using System;

namespace Autodesk.Revit.DB
{
    public class Transform
    {
        private Transform(XYZ origin, XYZ x, XYZ y, XYZ z) { Origin = origin; BasisX = x; BasisY = y; BasisZ = z; }

        public Transform(Transform source) : this(source.Origin, source.BasisX, source.BasisY, source.BasisZ) { }

        public XYZ Origin { get; set; }
        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }

        /// <summary>A new identity each time, so callers may change it.</summary>
        public static Transform Identity => new Transform(XYZ.Zero, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);

        public bool IsIdentity =>
            Origin.IsAlmostEqualTo(XYZ.Zero) && BasisX.IsAlmostEqualTo(XYZ.BasisX) &&
            BasisY.IsAlmostEqualTo(XYZ.BasisY) && BasisZ.IsAlmostEqualTo(XYZ.BasisZ);

        public static Transform CreateTranslation(XYZ v) => new Transform(v, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);

        /// <summary>Right-handed rotation by angle about axis through the origin.</summary>
        public static Transform CreateRotation(XYZ axis, double angle)
        {
            var k = axis.Normalize();
            Func<XYZ, XYZ> rot = v => v * Math.Cos(angle) + k.CrossProduct(v) * Math.Sin(angle) + k * (k.DotProduct(v) * (1 - Math.Cos(angle)));
            return new Transform(XYZ.Zero, rot(XYZ.BasisX), rot(XYZ.BasisY), rot(XYZ.BasisZ));
        }

        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ point)
        {
            var r = CreateRotation(axis, angle);
            r.Origin = point - r.OfVector(point);
            return r;
        }

        public double Determinant => BasisX.DotProduct(BasisY.CrossProduct(BasisZ));

        /// <summary>True when the basis vectors are orthogonal and of one non-zero length.</summary>
        public bool IsConformal
        {
            get
            {
                var length = BasisX.GetLength();
                return length > XYZ.c_tol && Math.Abs(BasisY.GetLength() - length) <= 1e-9 * Math.Max(1, length) &&
                    Math.Abs(BasisZ.GetLength() - length) <= 1e-9 * Math.Max(1, length) &&
                    Math.Abs(BasisX.DotProduct(BasisY)) <= 1e-9 * length * length && Math.Abs(BasisY.DotProduct(BasisZ)) <= 1e-9 * length * length &&
                    Math.Abs(BasisZ.DotProduct(BasisX)) <= 1e-9 * length * length;
            }
        }

        /// <summary>The same map with its basis vectors scaled; the origin stays.</summary>
        public Transform ScaleBasis(double scale) => new Transform(Origin, BasisX * scale, BasisY * scale, BasisZ * scale);

        /// <summary>The mirror image in the plane.</summary>
        public static Transform CreateReflection(Plane plane)
        {
            var n = plane.Normal.Normalize();
            Func<XYZ, XYZ> mirror = v => v - n * (2 * v.DotProduct(n));
            var r = new Transform(XYZ.Zero, mirror(XYZ.BasisX), mirror(XYZ.BasisY), mirror(XYZ.BasisZ));
            r.Origin = n * (2 * plane.Origin.DotProduct(n));
            return r;
        }

        public static Transform operator *(Transform left, Transform right) => left.Multiply(right);

        public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;

        public XYZ OfPoint(XYZ p) => Origin + OfVector(p);

        /// <summary>This after right: the result applies right first.</summary>
        public Transform Multiply(Transform right) =>
            new Transform(OfPoint(right.Origin), OfVector(right.BasisX), OfVector(right.BasisY), OfVector(right.BasisZ));

        public Transform Inverse
        {
            get
            {
                // Rows of the inverse of the matrix with columns X, Y, Z are the cross products of
                // the columns divided by the determinant.
                var det = Determinant;
                var r0 = BasisY.CrossProduct(BasisZ) / det;
                var r1 = BasisZ.CrossProduct(BasisX) / det;
                var r2 = BasisX.CrossProduct(BasisY) / det;
                var x = new XYZ(r0.X, r1.X, r2.X);
                var y = new XYZ(r0.Y, r1.Y, r2.Y);
                var z = new XYZ(r0.Z, r1.Z, r2.Z);
                var inv = new Transform(XYZ.Zero, x, y, z);
                inv.Origin = -inv.OfVector(Origin);
                return inv;
            }
        }
    }
}
