// Stand-in for the Revit API: a plane region bounded by loops of curves; U and V run along the plane's axes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class PlanarFace : Face
    {
        private readonly Plane m_plane;
        private readonly List<List<Curve>> m_loops;
        private readonly EdgeArrayArray m_edgeLoops = new EdgeArrayArray();
        private readonly List<List<UV>> m_polygons;

        internal PlanarFace(Plane plane, IEnumerable<IList<Curve>> loops)
        {
            m_plane = plane;
            m_loops = loops.Select(l => l.ToList()).ToList();
            foreach (var loop in m_loops)
            {
                var edges = new EdgeArray();
                foreach (var cv in loop)
                    edges.add(new Edge(cv, this));
                m_edgeLoops.add(edges);
            }
            m_polygons = loopPoints.Select(pts => pts.Select(toUV).ToList()).ToList();
        }

        /// <summary>A face through the points (repeats dropped), null for fewer than three.</summary>
        internal static PlanarFace create(IList<XYZ> points)
        {
            var pts = new List<XYZ>();
            foreach (var p in points)
                if (!pts.Any() || !pts.Last().IsAlmostEqualTo(p))
                    pts.Add(p);
            if (pts.Count > 1 && pts.First().IsAlmostEqualTo(pts.Last()))
                pts.RemoveAt(pts.Count - 1);
            if (pts.Count < 3)
                return null;
            var normal = polygonNormal(pts);
            if (normal.IsZeroLength())
                return null;
            var x = (pts[1] - pts[0]).Normalize();
            var plane = Plane.CreateByOriginAndBasis(pts[0], x, normal.Normalize().CrossProduct(x));
            var curves = pts.Select((p, i) => (Curve)Line.CreateBound(p, pts[(i + 1) % pts.Count])).ToList();
            return new PlanarFace(plane, new[] { curves });
        }

        /// <summary>The sum of the cross products of successive points, the last with the first:
        /// normal to the polygon they close, zero when they span no plane.</summary>
        internal static XYZ polygonNormal(List<XYZ> pts)
        {
            var normal = XYZ.Zero;
            for (var i = 0; i < pts.Count; ++i)
                normal = normal + pts[i].CrossProduct(pts[(i + 1) % pts.Count]);
            return normal;
        }

        internal Plane plane => m_plane;

        internal List<List<Curve>> loops => m_loops;

        /// <summary>The points of each loop, tessellated when asked for: each curve's points without
        /// its start, where the curve before it ends.</summary>
        internal IEnumerable<List<XYZ>> loopPoints => m_loops.Select(l => l.SelectMany(cv => cv.Tessellate().Skip(1)).ToList());

        public XYZ FaceNormal => m_plane.Normal;

        public XYZ Origin => m_plane.Origin;

        private UV toUV(XYZ p) => new UV((p - m_plane.Origin).DotProduct(m_plane.XVec), (p - m_plane.Origin).DotProduct(m_plane.YVec));

        private static double signedArea(List<UV> poly) =>
            0.5 * poly.Select((p, i) => p.U * poly[(i + 1) % poly.Count].V - poly[(i + 1) % poly.Count].U * p.V).Sum();

        /// <summary>The largest loop bounds the face; the others are holes.</summary>
        public override double Area
        {
            get
            {
                var areas = m_polygons.Select(p => Math.Abs(signedArea(p))).OrderByDescending(a => a).ToList();
                return areas.First() - areas.Skip(1).Sum();
            }
        }

        public override EdgeArrayArray EdgeLoops => m_edgeLoops;

        public override BoundingBoxUV GetBoundingBox()
        {
            var all = m_polygons.SelectMany(p => p).ToList();
            return new BoundingBoxUV(all.Min(p => p.U), all.Min(p => p.V), all.Max(p => p.U), all.Max(p => p.V));
        }

        public override bool IsInside(UV point)
        {
            var inside = false;
            foreach (var poly in m_polygons)
            {
                for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
                {
                    UV a = poly[j], b = poly[i], ab = b - a;
                    var s = Math.Max(0, Math.Min(1, (point - a).DotProduct(ab) / ab.DotProduct(ab)));
                    if ((a + ab * s).DistanceTo(point) <= XYZ.c_tol)
                        return true;
                    if ((a.V > point.V) != (b.V > point.V) && point.U < a.U + (point.V - a.V) / (b.V - a.V) * (b.U - a.U))
                        inside = !inside;
                }
            }
            return inside;
        }

        public override XYZ Evaluate(UV point) => m_plane.Origin + m_plane.XVec * point.U + m_plane.YVec * point.V;

        public override XYZ ComputeNormal(UV point) => FaceNormal;

        public override Transform ComputeDerivatives(UV point)
        {
            var xf = Transform.Identity;
            xf.Origin = Evaluate(point);
            xf.BasisX = m_plane.XVec;
            xf.BasisY = m_plane.YVec;
            xf.BasisZ = m_plane.Normal;
            return xf;
        }

        public override IntersectionResult Project(XYZ point)
        {
            var uv = toUV(point);
            if (!IsInside(uv))
                return null;
            var p = Evaluate(uv);
            return new IntersectionResult(p, 0, p.DistanceTo(point)) { UVPoint = uv };
        }

        public override Surface GetSurface() => m_plane;

        private double side(XYZ p) => (p - m_plane.Origin).DotProduct(m_plane.Normal);

        public override SetComparisonResult Intersect(Curve curve, out IntersectionResultArray results)
        {
            results = null;
            // Revit intersects curves exactly, but this stub checks a line only at its two ends
            // and any other curve at 256 even steps of its parameter. It then bisects each step
            // whose ends lie on opposite sides of the plane, so two crossings inside one step, or
            // a touch without crossing, are not found.
            var n = curve is Line ? 1 : 256;
            var ts = Enumerable.Range(0, n + 1).Select(i => curve.GetEndParameter(0) + (curve.GetEndParameter(1) - curve.GetEndParameter(0)) * i / n).ToList();
            if (ts.All(t => Math.Abs(side(curve.evaluate(t))) <= XYZ.c_tol))
            {
                var inside = ts.Count(t => IsInside(toUV(curve.evaluate(t))));
                return inside == ts.Count ? SetComparisonResult.Subset : inside > 0 ? SetComparisonResult.Overlap : SetComparisonResult.Disjoint;
            }
            var hits = new IntersectionResultArray();
            for (var i = 0; i < n; ++i)
            {
                double a = ts[i], b = ts[i + 1], sa = side(curve.evaluate(a)), sb = side(curve.evaluate(b));
                if (sa * sb > 0 || (sa == 0 && i > 0))
                    continue;
                for (var k = 0; k < 60 && sa != 0 && sb != 0; ++k)
                {
                    var m = (a + b) / 2;
                    var sm = side(curve.evaluate(m));
                    if (sa * sm <= 0) { b = m; sb = sm; } else { a = m; sa = sm; }
                }
                var t = sa == 0 ? a : sb == 0 ? b : (a + b) / 2;
                var p = curve.evaluate(t);
                var uv = toUV(p);
                if (IsInside(uv))
                    hits.add(new IntersectionResult(p, t, 0) { UVPoint = uv });
            }
            if (hits.Size == 0)
                return SetComparisonResult.Disjoint;
            results = hits;
            return SetComparisonResult.Overlap;
        }

        /// <summary>Planar faces only; where their planes meet, the first stretch inside both faces.</summary>
        public override FaceIntersectionFaceResult Intersect(Face face, out Curve result)
        {
            result = null;
            // Revit also intersects curved faces, but here any face that is not planar gives
            // Failure.
            if (!(face is PlanarFace other))
                return FaceIntersectionFaceResult.Failure;
            XYZ n1 = FaceNormal, n2 = other.FaceNormal, dir = n1.CrossProduct(n2);
            if (dir.GetLength() <= 1e-9)
                return FaceIntersectionFaceResult.NonIntersecting;
            double d1 = n1.DotProduct(Origin), d2 = n2.DotProduct(other.Origin);
            var origin = (n2.CrossProduct(dir) * d1 + dir.CrossProduct(n1) * d2) / dir.DotProduct(dir);
            dir = dir.Normalize();
            var a = insideStretches(origin, dir);
            var b = other.insideStretches(origin, dir);
            foreach (var s in a)
                foreach (var t in b)
                {
                    double lo = Math.Max(s.Item1, t.Item1), hi = Math.Min(s.Item2, t.Item2);
                    if (hi - lo > Line.c_shortCurveTolerance)
                    {
                        result = Line.CreateBound(origin + dir * lo, origin + dir * hi);
                        return FaceIntersectionFaceResult.Intersecting;
                    }
                }
            return FaceIntersectionFaceResult.NonIntersecting;
        }

        /// <summary>The parameter stretches of the line (in the face's plane) that lie inside the face.</summary>
        private List<Tuple<double, double>> insideStretches(XYZ origin, XYZ dir)
        {
            UV o = toUV(origin), d = toUV(origin + dir) - o;
            var cuts = new List<double>();
            foreach (var poly in m_polygons)
                for (var i = 0; i < poly.Count; ++i)
                {
                    UV a = poly[i], e = poly[(i + 1) % poly.Count] - a;
                    var den = d.U * e.V - d.V * e.U;
                    if (Math.Abs(den) <= 1e-12)
                        continue;
                    UV w = a - o;
                    double t = (w.U * e.V - w.V * e.U) / den, s = (w.U * d.V - w.V * d.U) / den;
                    if (s >= -1e-12 && s <= 1 + 1e-12)
                        cuts.Add(t);
                }
            cuts.Sort();
            var res = new List<Tuple<double, double>>();
            for (var i = 0; i + 1 < cuts.Count; ++i)
                if (cuts[i + 1] - cuts[i] > XYZ.c_tol && IsInside(o + d * ((cuts[i] + cuts[i + 1]) / 2)))
                    res.Add(Tuple.Create(cuts[i], cuts[i + 1]));
            return res;
        }

        /// <summary>
        /// Cuts the face into strips between the U values of its vertices; inside a strip the loops'
        /// edges bound trapezoids of the face (holes left out), each split into two triangles.
        /// </summary>
        public override Mesh Triangulate()
        {
            var vertices = new List<XYZ>();
            var triangles = new List<MeshTriangle>();
            var edges = m_polygons.SelectMany(poly => poly.Select((a, i) => (a, b: poly[(i + 1) % poly.Count])))
                .Where(e => Math.Abs(e.a.U - e.b.U) > XYZ.c_tol).ToList();
            var us = m_polygons.SelectMany(poly => poly.Select(p => p.U)).Distinct().OrderBy(u => u).ToList();
            double vAt((UV a, UV b) e, double u) => e.a.V + (u - e.a.U) / (e.b.U - e.a.U) * (e.b.V - e.a.V);
            uint add(double u, double v)
            {
                vertices.Add(Evaluate(new UV(u, v)));
                return (uint)(vertices.Count - 1);
            }
            for (var i = 0; i + 1 < us.Count; ++i)
            {
                double u0 = us[i], u1 = us[i + 1], um = 0.5 * (u0 + u1);
                if (u1 - u0 <= XYZ.c_tol)
                    continue;
                var crossing = edges.Where(e => Math.Min(e.a.U, e.b.U) < um && Math.Max(e.a.U, e.b.U) > um).OrderBy(e => vAt(e, um)).ToList();
                for (var k = 0; k + 1 < crossing.Count; k += 2)
                {
                    uint p0 = add(u0, vAt(crossing[k], u0)), p1 = add(u1, vAt(crossing[k], u1));
                    uint p2 = add(u1, vAt(crossing[k + 1], u1)), p3 = add(u0, vAt(crossing[k + 1], u0));
                    triangles.Add(new MeshTriangle(p0, p1, p2));
                    triangles.Add(new MeshTriangle(p0, p2, p3));
                }
            }
            return new Mesh(vertices, triangles);
        }

        internal override Face transformed(Transform transform) =>
            new PlanarFace(Plane.CreateByOriginAndBasis(transform.OfPoint(m_plane.Origin), transform.OfVector(m_plane.XVec), transform.OfVector(m_plane.YVec)),
                m_loops.Select(l => (IList<Curve>)l.Select(cv => cv.CreateTransformed(transform)).ToList())) { MaterialElementId = MaterialElementId };
    }
}
