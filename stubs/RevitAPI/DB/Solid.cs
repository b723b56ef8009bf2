// Stand-in for the Revit API: a shell of faces; its edges are those of its faces.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Solid : GeometryObject
    {
        private readonly List<Face> m_faces;

        internal Solid(IEnumerable<Face> faces)
        {
            m_faces = faces.ToList();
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
                foreach (var loops in m_faces.Select(f => f.EdgeLoops))
                    foreach (EdgeArray loop in loops)
                        foreach (Edge e in loop)
                            res.add(e);
                return res;
            }
        }

        /// <summary>The axis-aligned box around the solid's edges.</summary>
        public BoundingBoxXYZ GetBoundingBox()
        {
            var points = Edges.Cast<Edge>().SelectMany(e => e.AsCurve().Tessellate()).ToList();
            return new BoundingBoxXYZ
            {
                Min = new XYZ(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
                Max = new XYZ(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z))
            };
        }

        internal Solid transformed(Transform transform) => new Solid(m_faces.Select(f => f.transformed(transform)));
    }
}
