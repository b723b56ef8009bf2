using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Helpers on chains of curves.
    /// </summary>
    public static class CurveGeometryHelper
    {
        private const double c_tol = 1e-9;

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
        public static IList<XYZ> toPolygon(IEnumerable<Curve> curves)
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
        public static List<Curve> makeContiguous(IEnumerable<Curve> curves, double tol = c_tol)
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
        /// Even-odd test in the polygon's plane; a point on the border counts as inside.
        /// </summary>
        public static bool isPointInPlanarRegion(XYZ pt, IList<XYZ> polygon, XYZ normal)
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
                    if ((a + ab * s).DistanceTo(q) <= c_tol)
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
    }
}
