using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Revit.ExtensionMethods;

namespace BrareRio.Revit.Geometry
{
    public static partial class GeomFunc
    {
        #region Vectors and frames as the commands read them

        /// <summary>
        /// The points (or vectors) lie within tol of each other.
        /// </summary>
        public static bool IsEqual(this XYZ a, XYZ b, double tol = 1e-09)
        {
            return a.IsAlmostEqualTo(b, tol);
        }

        /// <summary>
        /// The vector in the XY plane: its Z dropped.
        /// </summary>
        public static XYZ XY(this XYZ v)
        {
            return new XYZ(v.X, v.Y, 0);
        }

        /// <summary>
        /// The vector in the YZ plane: its X dropped.
        /// </summary>
        public static XYZ YZ(this XYZ v)
        {
            return new XYZ(0, v.Y, v.Z);
        }

        /// <summary>
        /// The unit vector of v scaled by factor first, which keeps tiny vectors from counting as
        /// zero length.
        /// </summary>
        public static XYZ normalizeVector(this XYZ v, double factor)
        {
            return (v * factor).Normalize();
        }

        /// <summary>
        /// The frame with an orthonormal basis: BasisX's direction is kept, BasisY is made normal
        /// to it in their plane, BasisZ normal to both on the side of the old one. The origin stays.
        /// </summary>
        public static Transform makeConformal(this Transform t)
        {
            var x = t.BasisX.Normalize();
            var y = (t.BasisY - x * x.DotProduct(t.BasisY)).Normalize();
            var z = x.CrossProduct(y);
            var res = Transform.Identity;
            res.Origin = t.Origin;
            res.BasisX = x;
            res.BasisY = y;
            res.BasisZ = z.DotProduct(t.BasisZ) < 0 ? -z : z;
            return res;
        }

        /// <summary>
        /// The turning part of the frame: its basis about the origin of the model.
        /// </summary>
        /// <summary>
        /// The frame turned about its origin by the least rotation that takes its X to the direction
        /// given; null stays null.
        /// </summary>
        public static Transform orientTransformationWrtX(this Transform t, XYZ x)
        {
            if (t == null)
                return null;
            var from = t.BasisX.Normalize();
            var to = x.Normalize();
            var axis = from.CrossProduct(to);
            var rotation = axis.GetLength() < 1e-9
                ? (from.DotProduct(to) > 0 ? Transform.Identity : Transform.CreateRotation(t.BasisZ, System.Math.PI))
                : Transform.CreateRotation(axis.Normalize(), from.AngleTo(to));
            var res = rotation.Multiply(t.asRotation());
            res.Origin = t.Origin;
            return res;
        }

        public static Transform asRotation(this Transform t)
        {
            var res = Transform.Identity;
            res.BasisX = t.BasisX;
            res.BasisY = t.BasisY;
            res.BasisZ = t.BasisZ;
            return res;
        }

        /// <summary>
        /// The point lies in the solid. With onBoundary a point on one of its faces counts as
        /// inside; without, only a point inside its faces does.
        /// </summary>
        public static bool contains(this Solid solid, XYZ pt, bool onBoundary)
        {
            if (!GeometryExtensions.contains(solid, pt))
                return false;
            return onBoundary || !solid.Faces.Cast<Face>().Any(fc => { var ir = fc.Project(pt); return ir != null && ir.Distance <= 1e-09; });
        }

        #endregion
    }
}
