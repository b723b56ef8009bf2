using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Revit.Geometry;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Helpers on chains of curves.
    /// </summary>
    public static class CurveGeometryHelper
    {
        private const double c_tol = 1e-9;

        /// <summary>
        /// The polyline thinned by Ramer-Douglas-Peucker: the points that deviate more than tol
        /// from the chord of their stretch are kept, the ends always.
        /// </summary>
        public static List<XYZ> RamerDouglasPeukerReduction(IList<XYZ> points, double tol)
        {
            if (points.Count < 3)
                return points.ToList();
            int index = -1;
            double maxDistance = 0;
            var first = points.First();
            var last = points.Last();
            var dir = last - first;
            for (int i = 1; i < points.Count - 1; ++i)
            {
                var d = dir.IsZeroLength() ? points[i].DistanceTo(first) : (points[i] - first).CrossProduct(dir).GetLength() / dir.GetLength();
                if (d > maxDistance)
                {
                    maxDistance = d;
                    index = i;
                }
            }
            if (maxDistance <= tol)
                return new List<XYZ> { first, last };
            var head = RamerDouglasPeukerReduction(points.Take(index + 1).ToList(), tol);
            var tail = RamerDouglasPeukerReduction(points.Skip(index).ToList(), tol);
            return head.Take(head.Count - 1).Concat(tail).ToList();
        }

        /// <summary>
        /// The tessellation points of the curves in turn; a start point that repeats the last point
        /// is taken once.
        /// </summary>
        public static List<XYZ> toPolyline(this IEnumerable<Curve> curves)
        {
            var res = new List<XYZ>();
            foreach (var cv in curves)
            {
                foreach (var pt in cv.Tessellate())
                {
                    if (!res.Any() || !res.Last().IsAlmostEqualTo(pt))
                    {
                        res.Add(pt);
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// The polyline of a closed chain without the closing point.
        /// </summary>
        public static IList<XYZ> toPolygon(this IEnumerable<Curve> curves)
        {
            var res = toPolyline(curves);
            if (res.Count > 1 && res.First().IsAlmostEqualTo(res.Last()))
            {
                res.RemoveAt(res.Count - 1);
            }
            return res;
        }

        /// <summary>
        /// Lines from each point to the next; closed adds the line back to the first point when the
        /// last point differs from it.
        /// </summary>
        public static List<Curve> toCurveSet(IList<XYZ> pts, bool closed)
        {
            var res = new List<Curve>();
            for (int i = 1; i < pts.Count; ++i)
            {
                res.Add(Line.CreateBound(pts[i - 1], pts[i]));
            }
            if (closed && pts.Count > 2 && !pts.First().IsAlmostEqualTo(pts.Last()))
            {
                res.Add(Line.CreateBound(pts.Last(), pts.First()));
            }
            return res;
        }

        public static Curve reverseCurve(Curve cv)
        {
            return cv.CreateReversed();
        }

        public static bool isContiguous(IEnumerable<Curve> curves)
        {
            var list = curves.ToList();
            for (int i = 1; i < list.Count; ++i)
            {
                if (!list[i].GetEndPoint(0).IsAlmostEqualTo(list[i - 1].GetEndPoint(1)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Orders the curves, reversing some, so that each starts where the one before ends within
        /// tol. Null when they do not form one chain.
        /// </summary>
        public static List<Curve> makeContiguous(this IEnumerable<Curve> curves, double tol = c_tol)
        {
            var rest = curves.ToList();
            var res = new List<Curve>();
            if (!rest.Any())
            {
                return res;
            }
            res.Add(rest[0]);
            rest.RemoveAt(0);
            while (rest.Any())
            {
                XYZ start = res.First().GetEndPoint(0), end = res.Last().GetEndPoint(1);
                int idx;
                if ((idx = rest.FindIndex(cv => cv.GetEndPoint(0).IsAlmostEqualTo(end, tol))) >= 0)
                {
                    res.Add(rest[idx]);
                }
                else if ((idx = rest.FindIndex(cv => cv.GetEndPoint(1).IsAlmostEqualTo(end, tol))) >= 0)
                {
                    res.Add(rest[idx].CreateReversed());
                }
                else if ((idx = rest.FindIndex(cv => cv.GetEndPoint(1).IsAlmostEqualTo(start, tol))) >= 0)
                {
                    res.Insert(0, rest[idx]);
                }
                else if ((idx = rest.FindIndex(cv => cv.GetEndPoint(0).IsAlmostEqualTo(start, tol))) >= 0)
                {
                    res.Insert(0, rest[idx].CreateReversed());
                }
                else
                {
                    return null;
                }
                rest.RemoveAt(idx);
            }
            return res;
        }

        /// <summary>
        /// Even-odd test in the polygon's plane; a point on the border (within tol) counts as inside.
        /// </summary>
        public static bool isPointInPlanarRegion(this XYZ pt, IList<XYZ> polygon, XYZ normal = null, double tol = c_tol)
        {
            var plane = Plane.CreateByNormalAndOrigin(normal ?? GeometryHelper.calculateSurfaceNormal(polygon), polygon.First());
            var uvs = polygon.Select(p => new UV((p - plane.Origin).DotProduct(plane.XVec), (p - plane.Origin).DotProduct(plane.YVec))).ToList();
            var q = new UV((pt - plane.Origin).DotProduct(plane.XVec), (pt - plane.Origin).DotProduct(plane.YVec));
            var inside = false;
            for (int i = 0, j = uvs.Count - 1; i < uvs.Count; j = i++)
            {
                UV a = uvs[j], b = uvs[i], ab = b - a;
                if (!ab.IsZeroLength())
                {
                    var s = System.Math.Max(0, System.Math.Min(1, (q - a).DotProduct(ab) / ab.DotProduct(ab)));
                    if ((a + ab * s).DistanceTo(q) <= tol)
                    {
                        return true;
                    }
                }
                if ((a.V > q.V) != (b.V > q.V) && q.U < a.U + (q.V - a.V) / (b.V - a.V) * (b.U - a.U))
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>
        /// True when the curve has points on both sides of the plane.
        /// </summary>
        public static bool intersectsPlane(this Curve cv, Plane plane)
        {
            var sides = cv.Tessellate().Select(p => (p - plane.Origin).DotProduct(plane.Normal)).ToList();
            return sides.Any(s => s > c_tol) && sides.Any(s => s < -c_tol);
        }

        /// <summary>
        /// Shows the curves in the document as one direct shape of lines.
        /// </summary>
        public static DirectShape drawCurves(this IList<Curve> curves, Document doc)
        {
            var ds = DirectShape.CreateElement(doc, new ElementId(BuiltInCategory.OST_Lines));
            ds.SetShape(curves.Cast<GeometryObject>().ToList());
            return ds;
        }
        /// <summary>
        /// The points where the curve meets the plane: the crossings of its tessellation, and its
        /// points that lie within tol of the plane.
        /// </summary>
        public static List<XYZ> findAllplaneIntersection(Curve cv, Plane plane, double tol)
        {
            var pts = cv.Tessellate();
            var sides = pts.Select(p => (p - plane.Origin).DotProduct(plane.Normal)).ToList();
            var res = new List<XYZ>();
            for (int i = 0; i < pts.Count; ++i)
            {
                XYZ hit = null;
                if (System.Math.Abs(sides[i]) <= tol)
                {
                    hit = pts[i];
                }
                else if (i + 1 < pts.Count && System.Math.Abs(sides[i + 1]) > tol && (sides[i] > 0) != (sides[i + 1] > 0))
                {
                    // The crossing of the chord, moved onto the curve.
                    var q = pts[i] + (pts[i + 1] - pts[i]) * (sides[i] / (sides[i] - sides[i + 1]));
                    for (int k = 0; k < 20; ++k)
                    {
                        q = cv.Project(GeometryHelper.orthoProjectIntoPlane(plane, q)).XYZPoint;
                    }
                    hit = q;
                }
                if (hit != null && !res.Any(p => p.IsAlmostEqualTo(hit, System.Math.Max(tol, c_tol))))
                {
                    res.Add(hit);
                }
            }
            return res;
        }

        /// <summary>
        /// Three of the points that span a plane: the first, the farthest from it and the farthest
        /// from the line through both; null when the points lie on one line.
        /// </summary>
        public static List<XYZ> findPointsDefiningPlane(IList<XYZ> pts)
        {
            if (pts.Count < 3)
            {
                return null;
            }
            var p0 = pts.First();
            var p1 = pts.OrderByDescending(p => p.DistanceTo(p0)).First();
            var dir = (p1 - p0).Normalize();
            var p2 = pts.OrderByDescending(p => (p - p0).CrossProduct(dir).GetLength()).First();
            if (dir.IsZeroLength() || (p2 - p0).CrossProduct(dir).GetLength() <= c_tol)
            {
                return null;
            }
            return new List<XYZ>() { p0, p1, p2 };
        }

        /// <summary>
        /// For each curve the parameters at which the other curves meet it.
        /// </summary>
        public static Dictionary<Curve, List<double>> calculateAllIntersections(IList<Curve> curves)
        {
            var res = curves.ToDictionary(cv => cv, cv => new List<double>());
            for (int i = 0; i < curves.Count; ++i)
            {
                for (int j = 0; j < curves.Count; ++j)
                {
                    IntersectionResultArray hits;
                    if (i == j || curves[i].Intersect(curves[j], out hits) != SetComparisonResult.Overlap || hits == null)
                    {
                        continue;
                    }
                    foreach (IntersectionResult hit in hits)
                    {
                        res[curves[i]].Add(curves[i].Project(hit.XYZPoint).Parameter);
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// The curves with each run of neighbouring lines on one straight line joined.
        /// </summary>
        public static IList<Curve> Simplify(IList<Curve> curves, double tol)
        {
            return curves.ToList().removeCollinerarCurves(tol);
        }

        /// <summary>
        /// The point lies in the region the closed curves bound (see the polygon overload).
        /// </summary>
        public static bool isPointInPlanarRegion(this XYZ pt, IList<Curve> curves, XYZ normal = null, double tol = c_tol)
        {
            return isPointInPlanarRegion(pt, toPolygon(curves), normal, tol);
        }
        /// <summary>
        /// A model curve in the document for each curve, on a sketch plane through the curve
        /// (normal to normal when given), in the line style when one is given.
        /// </summary>
        public static List<ModelCurve> createAndGetModelCurves(this IList<Curve> curves, Document doc, XYZ normal = null, GraphicsStyle graphStyle = null)
        {
            var res = new List<ModelCurve>();
            foreach (var cv in curves)
            {
                var plane = sketchPlaneOf(cv, normal);
                var mc = doc.Create.NewModelCurve(cv, SketchPlane.Create(doc, plane));
                if (graphStyle != null)
                {
                    mc.LineStyle = graphStyle;
                }
                res.Add(mc);
            }
            return res;
        }

        public static void createModelCurves(this IList<Curve> curves, Document doc, XYZ normal = null, GraphicsStyle graphStyle = null)
        {
            createAndGetModelCurves(curves, doc, normal, graphStyle);
        }

        /// <summary>
        /// A plane that holds the curve: normal to normal when given, else the plane of an arc, or
        /// of a line and a direction across it.
        /// </summary>
        private static Plane sketchPlaneOf(Curve cv, XYZ normal)
        {
            var start = cv.GetEndPoint(0);
            if (normal != null && !normal.IsZeroLength())
            {
                return Plane.CreateByNormalAndOrigin(normal, start);
            }
            var n = GeometryHelper.calculateSurfaceNormal(cv.Tessellate().Concat(new[] { start }).ToList());
            if (n.IsZeroLength())
            {
                var dir = (cv.GetEndPoint(1) - start).Normalize();
                n = dir.CrossProduct(System.Math.Abs(dir.Z) < 0.9 ? XYZ.BasisZ : XYZ.BasisX).Normalize();
            }
            return Plane.CreateByNormalAndOrigin(n, start);
        }
    }
}
