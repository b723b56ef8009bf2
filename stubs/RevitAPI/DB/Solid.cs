// Stand-in for the Revit API: a shell of faces; its edges are those of its faces, each listed once and
// knowing the faces on its two sides. Volume, area, centroid and box are measured from the planar faces.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Solid : GeometryObject
    {
        private readonly List<Face> m_faces;

        /// <summary>The second edge of each pair that runs between two faces: the solid lists the first one.</summary>
        private readonly HashSet<Edge> m_twins = new HashSet<Edge>();

        internal Solid(IEnumerable<Face> faces)
        {
            m_faces = faces.ToList();
            // Each edge learns the face across it: the edge of another face with the same ends.
            var byEnds = new Dictionary<string, List<Edge>>();
            Func<XYZ, string> key = p => $"{Math.Round(p.X, 6)},{Math.Round(p.Y, 6)},{Math.Round(p.Z, 6)}";
            foreach (var edge in edges())
            {
                string a = key(edge.AsCurve().GetEndPoint(0)), b = key(edge.AsCurve().GetEndPoint(1));
                var k = string.CompareOrdinal(a, b) < 0 ? a + "|" + b : b + "|" + a;
                if (!byEnds.TryGetValue(k, out var list))
                    byEnds[k] = list = new List<Edge>();
                foreach (var twin in list.Where(t => t.GetFace(0) != edge.GetFace(0) && t.m_otherFace == null))
                {
                    twin.m_otherFace = edge.GetFace(0);
                    edge.m_otherFace = twin.GetFace(0);
                    m_twins.Add(edge);
                    break;
                }
                list.Add(edge);
            }
        }

        /// <summary>The edges of every face loop, so each edge between two faces twice.</summary>
        internal IEnumerable<Edge> edges() =>
            m_faces.SelectMany(f => f.EdgeLoops.Cast<EdgeArray>().SelectMany(loop => loop.Cast<Edge>()));

        /// <summary>The signed tetrahedra from the origin to the fan triangles of the face loops.</summary>
        private IEnumerable<Tuple<double, XYZ>> tetrahedra()
        {
            foreach (var face in m_faces.OfType<PlanarFace>())
                foreach (var pts in face.loopPoints)
                {
                    for (var i = 1; i + 1 < pts.Count; ++i)
                        yield return Tuple.Create(pts[0].DotProduct(pts[i].CrossProduct(pts[i + 1])) / 6, (pts[0] + pts[i] + pts[i + 1]) / 4);
                }
        }

        /// <summary>Positive when the faces' normals point outwards.</summary>
        public double Volume => tetrahedra().Sum(t => t.Item1);

        public double SurfaceArea => m_faces.Sum(f => f.Area);

        /// <summary>The origin for a solid without volume.</summary>
        public XYZ ComputeCentroid()
        {
            var tets = tetrahedra().ToList();
            var volume = tets.Sum(t => t.Item1);
            if (System.Math.Abs(volume) <= 1e-15)
                return XYZ.Zero;
            return tets.Aggregate(XYZ.Zero, (sum, t) => sum + t.Item2 * t.Item1) / volume;
        }

        public BoundingBoxXYZ GetBoundingBox()
        {
            var pts = edges().SelectMany(e => e.Tessellate()).ToList();
            return BoundingBoxXYZ.around(pts) ?? new BoundingBoxXYZ();
        }

        internal List<Face> faces => m_faces;

        public FaceArray Faces
        {
            get
            {
                var res = new FaceArray();
                m_faces.ForEach(res.add);
                return res;
            }
        }

        public EdgeArray Edges
        {
            get
            {
                var res = new EdgeArray();
                foreach (var e in edges().Where(e => !m_twins.Contains(e)))
                    res.add(e);
                return res;
            }
        }

        internal Solid transformed(Transform transform) => new Solid(m_faces.Select(f => f.transformed(transform)));
    }
}
