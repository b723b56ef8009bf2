using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.Revit.Geometry;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Vector, plane and polygon helpers.
    /// </summary>
    public static class GeometryHelper
    {
        private const double c_tol = 1e-9;

        /// <summary>
        /// The point lies within tol of the plane.
        /// </summary>
        public static bool liesInPlane(this Plane plane, XYZ pt, double tol = c_tol)
        {
            return System.Math.Abs(plane.Normal.DotProduct(pt - plane.Origin)) <= tol;
        }

        /// <summary>
        /// The curve's points lie within tol of the plane.
        /// </summary>
        public static bool liesInPlane(this Plane plane, Curve curve, double tol = c_tol)
        {
            return curve.Tessellate().All(pt => liesInPlane(plane, pt, tol));
        }

        /// <summary>
        /// The vectors point the same way: the angle between them is at most tol.
        /// </summary>
        public static bool isCodirectional(this UV a, UV b, double tol = c_tol)
        {
            if (a.IsZeroLength() || b.IsZeroLength())
                return false;
            var na = a.Normalize();
            var nb = b.Normalize();
            return na.DotProduct(nb) > 0 && System.Math.Abs(na.U * nb.V - na.V * nb.U) <= tol;
        }

        /// <summary>
        /// The centre of the box, in model coordinates.
        /// </summary>
        public static XYZ calculateBboxCG(this BoundingBoxXYZ box)
        {
            return box.Transform.OfPoint((box.Min + box.Max) * 0.5);
        }

        public static XYZ orthoProjectIntoPlane(this Plane plane, XYZ pt)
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
        public static XYZ calculateSurfaceNormal(this IList<XYZ> pts)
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
        public static XYZ calculateCenterOfGravityOfPolygon(this IList<XYZ> pts)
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
        /// <summary>
        /// The signed distance of the point from the plane, positive on the side its normal points
        /// to.
        /// </summary>
        public static double distanceToPlane(this Plane plane, XYZ pt)
        {
            return (pt - plane.Origin).DotProduct(plane.Normal.Normalize());
        }

        /// <summary>
        /// Orthogonal: the cosine of the angle between them is at most tol.
        /// </summary>
        public static bool isOrthogonal(this XYZ a, XYZ b, double tol = c_tol)
        {
            return System.Math.Abs(a.Normalize().DotProduct(b.Normalize())) <= tol;
        }

        /// <summary>
        /// The tessellation points of the curve moved into the plane.
        /// </summary>
        public static List<XYZ> orthoProjectIntoPlane(Plane plane, Curve cv)
        {
            return cv.Tessellate().Select(pt => orthoProjectIntoPlane(plane, pt)).ToList();
        }

        /// <summary>
        /// The face bounded by the surface's outer loops; null when it has none.
        /// </summary>
        public static Face getAnalyticalModelFace(AnalyticalModelSurface surface)
        {
            var loops = surface.GetLoops(AnalyticalLoopType.External);
            return loops.Any() ? GeomFunc.createFace(loops) : null;
        }

        /// <summary>
        /// The model curves of the floor's boundary: the model curves that go with the floor when
        /// it is deleted, in a subtransaction that is rolled back.
        /// </summary>
        public static List<ModelCurve> getFloorBoundaryModelCurves(Floor floor)
        {
            var doc = floor.Document;
            ICollection<ElementId> ids;
            using (var t = new SubTransaction(doc))
            {
                t.Start();
                ids = doc.Delete(floor.Id);
                t.RollBack();
            }
            return ids.Select(id => doc.getElement<ModelCurve>(id)).Where(mc => mc != null).ToList();
        }

        /// <summary>
        /// A divided surface on the face (by its reference, or the given one), with nU and nV
        /// divisions.
        /// </summary>
        public static DividedSurface creatDividedSurfaceFromFace(Document doc, Face face, int nU, int nV, Reference faceRef = null)
        {
            var surface = DividedSurface.Create(doc, faceRef ?? face.Reference);
            surface.USpacingRule.SetLayoutFixedNumber(nU, SpacingRuleJustification.Center, 0.0, 0.0);
            surface.VSpacingRule.SetLayoutFixedNumber(nV, SpacingRuleJustification.Center, 0.0, 0.0);
            return surface;
        }
        /// <summary>
        /// The points without the inner ones that lie within tol of the line through their
        /// neighbours.
        /// </summary>
        public static List<XYZ> removeCollinerarPoints(this List<XYZ> pts, double tol = c_tol)
        {
            return GeomFunc.removeCollinerarPoints(pts, tol);
        }
    }
}
