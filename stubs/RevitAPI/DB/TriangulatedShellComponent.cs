// Stand-in for the Revit API: one connected part of a triangulated solid or shell.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class TriangulatedShellComponent
    {
        private readonly List<XYZ> m_vertices;
        private readonly List<TriangleInShellComponent> m_triangles;

        internal TriangulatedShellComponent(List<XYZ> vertices, List<TriangleInShellComponent> triangles)
        {
            m_vertices = vertices;
            m_triangles = triangles;
        }

        public int VertexCount => m_vertices.Count;

        public int TriangleCount => m_triangles.Count;

        public XYZ GetVertex(int index) => m_vertices[index];

        public TriangleInShellComponent GetTriangle(int index) => m_triangles[index];
    }
}
