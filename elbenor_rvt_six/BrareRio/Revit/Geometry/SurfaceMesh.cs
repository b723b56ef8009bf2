using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.Geometry
{
    /// <summary>
    /// A Delaunay triangulation of points in a plane (UV in the plane of the transform), whose
    /// outline can be drawn in so that it follows the points rather than their convex hull.
    /// </summary>
    public class SurfaceMesh
    {
        private readonly List<UV> m_points;
        private readonly Transform m_xForm;
        private List<int[]> m_triangles = new List<int[]>();

        /// <param name="points">The points, in the plane of xForm.</param>
        /// <param name="values">Values at the points, by point index; the outline does not use them.</param>
        /// <param name="xForm">Takes a point (u, v, 0) to model coordinates.</param>
        public SurfaceMesh(List<UV> points, Dictionary<int, List<double>> values, Transform xForm)
        {
            m_points = points;
            m_xForm = xForm;
        }

        /// <summary>
        /// Triangulates the points (Bowyer-Watson); false when they span no triangle.
        /// </summary>
        public bool triangulate()
        {
            m_triangles = new List<int[]>();
            int n = m_points.Count;
            if (n < 3)
                return false;
            double minU = m_points.Min(p => p.U), maxU = m_points.Max(p => p.U);
            double minV = m_points.Min(p => p.V), maxV = m_points.Max(p => p.V);
            double size = Math.Max(maxU - minU, maxV - minV);
            if (size <= 0)
                return false;
            // A triangle around every point; its corners are the indices n, n+1 and n+2.
            var pts = new List<UV>(m_points)
            {
                new UV(minU - 10 * size, minV - 10 * size),
                new UV(minU + 20 * size, minV - 10 * size),
                new UV(minU - 10 * size, minV + 20 * size)
            };
            var tris = new List<int[]> { new[] { n, n + 1, n + 2 } };
            for (int i = 0; i < n; i++)
            {
                var bad = tris.Where(t => inCircumcircle(pts, t, pts[i])).ToList();
                var edges = bad.SelectMany(t => new[] { new[] { t[0], t[1] }, new[] { t[1], t[2] }, new[] { t[2], t[0] } }).ToList();
                // The hole's outline: the edges of the removed triangles that only one of them has.
                var outline = edges.Where(e => edges.Count(o => sameEdge(o, e)) == 1).ToList();
                tris.RemoveAll(t => bad.Contains(t));
                tris.AddRange(outline.Select(e => new[] { e[0], e[1], i }));
            }
            m_triangles = tris.Where(t => t.All(k => k < n) && Math.Abs(area(pts, t)) > 1e-12).ToList();
            return m_triangles.Any();
        }

        /// <summary>
        /// Removes triangles from the outside inwards while their outer edge is longer than the
        /// mean edge length over alpha, so that the outline follows notches in the points. A
        /// triangle stays when it is the last one.
        /// </summary>
        public void matchNonConvexShape(double alpha)
        {
            if (!m_triangles.Any() || alpha <= 0)
                return;
            double mean = m_triangles.SelectMany(edgesOf).Average(e => length(e));
            double limit = mean / alpha;
            bool removed = true;
            while (removed && m_triangles.Count > 1)
            {
                removed = false;
                foreach (var edge in boundaryEdges().Where(e => length(e) > limit).ToList())
                {
                    var tri = m_triangles.FirstOrDefault(t => edgesOf(t).Any(e => sameEdge(e, edge)));
                    if (tri != null && m_triangles.Count > 1)
                    {
                        m_triangles.Remove(tri);
                        removed = true;
                    }
                }
            }
        }

        /// <summary>
        /// The outline of the triangulation as lines in model coordinates, loop by loop, each loop
        /// in order; none before triangulate.
        /// </summary>
        public List<Curve> computeConvexHull()
        {
            var res = new List<Curve>();
            var rest = boundaryEdges();
            while (rest.Any())
            {
                var edge = rest[0];
                rest.RemoveAt(0);
                while (true)
                {
                    var a = toModel(m_points[edge[0]]);
                    var b = toModel(m_points[edge[1]]);
                    if (a.DistanceTo(b) > 0)
                        res.Add(Line.CreateBound(a, b));
                    int next = rest.FindIndex(e => e[0] == edge[1]);
                    if (next < 0)
                        break;
                    edge = rest[next];
                    rest.RemoveAt(next);
                }
            }
            return res;
        }

        private XYZ toModel(UV pt)
        {
            var p = new XYZ(pt.U, pt.V, 0);
            return m_xForm == null ? p : m_xForm.OfPoint(p);
        }

        /// <summary>
        /// The edges that only one triangle has, each directed as its triangle turns.
        /// </summary>
        private List<int[]> boundaryEdges()
        {
            var all = m_triangles.SelectMany(edgesOf).ToList();
            return all.Where(e => all.Count(o => sameEdge(o, e)) == 1).ToList();
        }

        /// <summary>
        /// The edges of the triangle, counter-clockwise.
        /// </summary>
        private IEnumerable<int[]> edgesOf(int[] t)
        {
            var c = area(m_points, t) > 0 ? t : new[] { t[0], t[2], t[1] };
            return new[] { new[] { c[0], c[1] }, new[] { c[1], c[2] }, new[] { c[2], c[0] } };
        }

        private double length(int[] e)
        {
            return m_points[e[0]].DistanceTo(m_points[e[1]]);
        }

        private static bool sameEdge(int[] a, int[] b)
        {
            return (a[0] == b[0] && a[1] == b[1]) || (a[0] == b[1] && a[1] == b[0]);
        }

        private static double area(List<UV> pts, int[] t)
        {
            UV a = pts[t[0]], b = pts[t[1]], c = pts[t[2]];
            return 0.5 * ((b.U - a.U) * (c.V - a.V) - (c.U - a.U) * (b.V - a.V));
        }

        private static bool inCircumcircle(List<UV> pts, int[] t, UV p)
        {
            UV a = pts[t[0]], b = pts[t[1]], c = pts[t[2]];
            if (area(pts, t) < 0)
            {
                var tmp = b;
                b = c;
                c = tmp;
            }
            double ax = a.U - p.U, ay = a.V - p.V, bx = b.U - p.U, by = b.V - p.V, cx = c.U - p.U, cy = c.V - p.V;
            double det = (ax * ax + ay * ay) * (bx * cy - cx * by) - (bx * bx + by * by) * (ax * cy - cx * ay) + (cx * cx + cy * cy) * (ax * by - bx * ay);
            return det > 0;
        }
    }
}
