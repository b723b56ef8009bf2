using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.Geometry
{
    /// <summary>
    /// A surface taken as the triangles of its mesh: a face approximated by planar triangles, or a
    /// mesh (such as a topography's) that lines are intersected with.
    /// </summary>
    public class SubdividedSurface
    {
        private const double c_tol = 1e-9;

        private readonly List<XYZ[]> m_triangles = new List<XYZ[]>();

        /// <param name="levelOfDetail">From 0 (coarse) to 1 (fine), as Face.Triangulate takes it.</param>
        public SubdividedSurface(Face face, double levelOfDetail)
            : this(face.Triangulate(levelOfDetail))
        {
        }

        public SubdividedSurface(Mesh mesh)
        {
            for (int i = 0; i < mesh.NumTriangles; i++)
            {
                var tri = mesh.get_Triangle(i);
                m_triangles.Add(new[] { tri.get_Vertex(0), tri.get_Vertex(1), tri.get_Vertex(2) });
            }
        }

        /// <summary>
        /// A planar face for each triangle that spans an area.
        /// </summary>
        public List<Face> approximateRevitFaces()
        {
            var faces = new List<Face>();
            foreach (var t in m_triangles)
            {
                if ((t[1] - t[0]).CrossProduct(t[2] - t[0]).GetLength() <= c_tol)
                    continue;
                var edges = new List<Curve> { Line.CreateBound(t[0], t[1]), Line.CreateBound(t[1], t[2]), Line.CreateBound(t[2], t[0]) };
                var face = GeomFunc.createFaceUsingBRep(edges, Plane.CreateByThreePoints(t[0], t[1], t[2]));
                if (face != null)
                    faces.Add(face);
            }
            return faces;
        }

        /// <summary>
        /// The point of the surface on the line through origin along direction (either way) that
        /// lies nearest to origin; null when the line misses the surface.
        /// </summary>
        public XYZ intersection(XYZ origin, XYZ direction)
        {
            XYZ best = null;
            double bestDist = double.MaxValue;
            foreach (var t in m_triangles)
            {
                var hit = intersect(t, origin, direction);
                if (hit != null && hit.DistanceTo(origin) < bestDist)
                {
                    best = hit;
                    bestDist = hit.DistanceTo(origin);
                }
            }
            return best;
        }

        /// <summary>
        /// Moeller-Trumbore: the point where the line meets the triangle, or null.
        /// </summary>
        private static XYZ intersect(XYZ[] t, XYZ origin, XYZ dir)
        {
            var e1 = t[1] - t[0];
            var e2 = t[2] - t[0];
            var p = dir.CrossProduct(e2);
            double det = e1.DotProduct(p);
            if (System.Math.Abs(det) <= c_tol)
                return null;
            var s = origin - t[0];
            double u = s.DotProduct(p) / det;
            if (u < -c_tol || u > 1 + c_tol)
                return null;
            var q = s.CrossProduct(e1);
            double v = dir.DotProduct(q) / det;
            if (v < -c_tol || u + v > 1 + c_tol)
                return null;
            double along = e2.DotProduct(q) / det;
            return origin + dir * along;
        }
    }
}
