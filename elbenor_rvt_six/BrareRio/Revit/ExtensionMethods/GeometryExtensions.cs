using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.ExtensionMethods
{
    /// <summary>
    /// Extension methods on Revit geometry values.
    /// </summary>
    public static class GeometryExtensions
    {
        /// <summary>
        /// The box's lower corner; in world coordinates, or in the box's own when local.
        /// </summary>
        public static XYZ min(this BoundingBoxXYZ box, bool local = false)
        {
            return local ? box.Min : box.Transform.OfPoint(box.Min);
        }

        /// <summary>
        /// The point lies in the box grown by tol; a local point is in the box's own coordinates.
        /// </summary>
        public static bool contains(this BoundingBoxXYZ box, XYZ pt, bool local, double tol)
        {
            return box.contains(local ? box.Transform.OfPoint(pt) : pt, tol);
        }

        /// <summary>
        /// The box's extent along its own Y axis.
        /// </summary>
        public static double dimensionY(this BoundingBoxXYZ box)
        {
            return box.Max.Y - box.Min.Y;
        }

        /// <summary>
        /// The box's extent along its own Z axis.
        /// </summary>
        public static double dimensionZ(this BoundingBoxXYZ box)
        {
            return box.Max.Z - box.Min.Z;
        }

        /// <summary>
        /// The box's upper corner; in world coordinates, or in the box's own when local.
        /// </summary>
        public static XYZ max(this BoundingBoxXYZ box, bool local = false)
        {
            return local ? box.Max : box.Transform.OfPoint(box.Max);
        }

        /// <summary>
        /// Grows the box to hold pt. A point in world coordinates is first taken into the box's
        /// coordinates; isLocal says it is in them already.
        /// </summary>
        public static void insert(this BoundingBoxXYZ box, XYZ pt, bool isLocal = false)
        {
            var p = isLocal ? pt : box.Transform.Inverse.OfPoint(pt);
            box.Min = new XYZ(System.Math.Min(box.Min.X, p.X), System.Math.Min(box.Min.Y, p.Y), System.Math.Min(box.Min.Z, p.Z));
            box.Max = new XYZ(System.Math.Max(box.Max.X, p.X), System.Math.Max(box.Max.Y, p.Y), System.Math.Max(box.Max.Z, p.Z));
        }
        /// <summary>
        /// The vector with its coordinates rounded to digits decimals, then normalized.
        /// </summary>
        public static XYZ roundAndNormalize(this XYZ v, int digits = 8)
        {
            return new XYZ(System.Math.Round(v.X, digits), System.Math.Round(v.Y, digits), System.Math.Round(v.Z, digits)).Normalize();
        }

        /// <summary>
        /// The point, in world coordinates, lies in the box.
        /// </summary>
        public static bool contains(this BoundingBoxXYZ box, XYZ pt, double tol = 1e-09)
        {
            var p = box.Transform.Inverse.OfPoint(pt);
            return p.X >= box.Min.X - tol && p.Y >= box.Min.Y - tol && p.Z >= box.Min.Z - tol &&
                   p.X <= box.Max.X + tol && p.Y <= box.Max.Y + tol && p.Z <= box.Max.Z + tol;
        }

        /// <summary>
        /// Every corner of the other box lies in this one.
        /// </summary>
        public static bool contains(this BoundingBoxXYZ box, BoundingBoxXYZ other, double tol = 1e-09)
        {
            return corners(other).All(pt => box.contains(pt, tol));
        }

        /// <summary>
        /// The boxes overlap. Boxes of one orientation are compared side by side; otherwise each
        /// is tested against the other's corners.
        /// </summary>
        public static bool intersects(this BoundingBoxXYZ box, BoundingBoxXYZ other, double tol = 1e-09)
        {
            var toBox = box.Transform.Inverse.Multiply(other.Transform);
            if (toBox.BasisX.IsAlmostEqualTo(XYZ.BasisX) && toBox.BasisY.IsAlmostEqualTo(XYZ.BasisY) && toBox.BasisZ.IsAlmostEqualTo(XYZ.BasisZ))
            {
                XYZ min = toBox.OfPoint(other.Min), max = toBox.OfPoint(other.Max);
                return min.X <= box.Max.X + tol && max.X >= box.Min.X - tol && min.Y <= box.Max.Y + tol && max.Y >= box.Min.Y - tol &&
                       min.Z <= box.Max.Z + tol && max.Z >= box.Min.Z - tol;
            }
            return corners(other).Any(pt => box.contains(pt, tol)) || corners(box).Any(pt => other.contains(pt, tol));
        }

        /// <summary>
        /// The middle of the box in world coordinates.
        /// </summary>
        public static XYZ center(this BoundingBoxXYZ box)
        {
            return DBUtils.GeometryHelper.calculateBboxCG(box);
        }

        /// <summary>
        /// Half the box's diagonal; in world coordinates, or in the box's own when local.
        /// </summary>
        public static XYZ halfwidth(this BoundingBoxXYZ box, bool local)
        {
            var half = (box.Max - box.Min) * 0.5;
            return local ? half : box.Transform.OfVector(half);
        }

        private static IEnumerable<XYZ> corners(BoundingBoxXYZ box)
        {
            return new DBUtils.BoundingBox(box).getCornerPoints(true);
        }

        /// <summary>
        /// The point lies inside the solid or on its boundary: on a face, or with an odd number of
        /// face crossings on a ray from it.
        /// </summary>
        public static bool contains(this Solid solid, XYZ pt, double tol = 1e-09)
        {
            var faces = solid.Faces.Cast<Face>().ToList();
            if (faces.Any(fc => { var ir = fc.Project(pt); return ir != null && ir.Distance <= tol; }))
            {
                return true;
            }
            var ray = Line.CreateBound(pt, pt + new XYZ(0.5773, 0.5774, 0.5775) * 1e6);
            int crossings = 0;
            foreach (var fc in faces)
            {
                IntersectionResultArray hits;
                if (fc.Intersect(ray, out hits) == SetComparisonResult.Overlap && hits != null)
                {
                    crossings += hits.Size;
                }
            }
            return crossings % 2 == 1;
        }

        /// <summary>
        /// The transform with its axes normalized.
        /// </summary>
        public static Transform normalize(this Transform tr)
        {
            var res = Transform.Identity;
            res.Origin = tr.Origin;
            res.BasisX = tr.BasisX.Normalize();
            res.BasisY = tr.BasisY.Normalize();
            res.BasisZ = tr.BasisZ.Normalize();
            return res;
        }
        /// <summary>
        /// Grows the box to hold the other box.
        /// </summary>
        public static void insert(this BoundingBoxXYZ box, BoundingBoxXYZ other)
        {
            foreach (var pt in corners(other))
            {
                box.insert(pt);
            }
        }
    }
}
