using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Vector, plane and polygon helpers.
    /// </summary>
    public static class GeometryHelper
    {
        private const double c_tol = 1e-9;

        /// <summary>
        /// The centre of the box, in model coordinates.
        /// </summary>
        public static XYZ calculateBboxCG(this BoundingBoxXYZ box)
        {
            return box.Transform.OfPoint((box.Min + box.Max) * 0.5);
        }

        public static XYZ orthoProjectIntoPlane(Plane plane, XYZ pt)
        {
            return pt - plane.Normal * (pt - plane.Origin).DotProduct(plane.Normal);
        }

        /// <summary>
        /// Positive when the points run counter-clockwise about normal; a closing point that
        /// repeats the first changes nothing.
        /// </summary>
        public static double calculateSignedAreaOf3DPlanarPolygon(this IList<XYZ> pts, XYZ normal)
        {
            var sum = XYZ.Zero;
            for (int i = 0; i < pts.Count; ++i)
            {
                sum = sum + pts[i].CrossProduct(pts[(i + 1) % pts.Count]);
            }
            return 0.5 * sum.DotProduct(normal.Normalize());
        }

        /// <summary>
        /// Newell's normal of the polygon, of unit length.
        /// </summary>
        public static XYZ calculateSurfaceNormal(IList<XYZ> pts)
        {
            var sum = XYZ.Zero;
            for (int i = 0; i < pts.Count; ++i)
            {
                sum = sum + pts[i].CrossProduct(pts[(i + 1) % pts.Count]);
            }
            return sum.Normalize();
        }

        /// <summary>
        /// Area centroid of a planar polygon; the mean of its points when it has no area.
        /// </summary>
        public static XYZ calculateCenterOfGravityOfPolygon(IList<XYZ> pts)
        {
            var normal = calculateSurfaceNormal(pts);
            double area = 0;
            var sum = XYZ.Zero;
            for (int i = 1; i + 1 < pts.Count; ++i)
            {
                var a = 0.5 * (pts[i] - pts[0]).CrossProduct(pts[i + 1] - pts[0]).DotProduct(normal);
                area += a;
                sum = sum + (pts[0] + pts[i] + pts[i + 1]) * (a / 3.0);
            }
            if (System.Math.Abs(area) <= c_tol)
            {
                return pts.Aggregate(XYZ.Zero, (s, p) => s + p) / pts.Count;
            }
            return sum / area;
        }

        /// <summary>
        /// False when any point does not project onto the face.
        /// </summary>
        public static bool project2face(Face face, IList<XYZ> pts, ref List<UV> uvs)
        {
            uvs = new List<UV>();
            foreach (var pt in pts)
            {
                var ir = face.Project(pt);
                if (ir == null)
                {
                    return false;
                }
                uvs.Add(ir.UVPoint);
            }
            return true;
        }

        /// <summary>
        /// Parallel in either sense: the sine of the angle between them is at most tol.
        /// </summary>
        public static bool isParallel(this XYZ a, XYZ b, double tol = c_tol)
        {
            return a.Normalize().CrossProduct(b.Normalize()).GetLength() <= tol;
        }

        public static bool isCodirectional(this XYZ a, XYZ b, double tol = c_tol)
        {
            return isParallel(a, b, tol) && a.DotProduct(b) > 0;
        }

        /// <summary>
        /// Scales by factor before normalizing, so that very short vectors keep their direction.
        /// </summary>
        public static UV normalizeVector(this UV v, double factor)
        {
            return (v * factor).Normalize();
        }
    }
}
