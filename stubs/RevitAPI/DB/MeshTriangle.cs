// Stand-in for the Revit API: one triangle of a mesh, by its vertex indices.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class MeshTriangle
    {
        private readonly uint[] m_indices;

        internal MeshTriangle(uint i0, uint i1, uint i2) { m_indices = new[] { i0, i1, i2 }; }

        /// <summary>The vertices of the mesh the triangle belongs to.</summary>
        internal IList<XYZ> m_vertices;

        public uint get_Index(int index) => m_indices[index];

        public XYZ get_Vertex(int index) => m_vertices[(int)m_indices[index]];
    }
}
