// Stand-in for the Revit API: a triangulated surface.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class Mesh : GeometryObject
    {
        private readonly List<XYZ> m_vertices;
        private readonly List<MeshTriangle> m_triangles;

        internal Mesh(List<XYZ> vertices, List<MeshTriangle> triangles)
        {
            m_vertices = vertices;
            m_triangles = triangles;
            m_triangles.ForEach(t => t.m_vertices = vertices);
        }

        public IList<XYZ> Vertices => m_vertices;

        public int NumTriangles => m_triangles.Count;

        public MeshTriangle get_Triangle(int index) => m_triangles[index];
    }
}
