// Stand-in for the Revit API: one triangle of a mesh, by its vertex indices.
namespace Autodesk.Revit.DB
{
    public class MeshTriangle
    {
        private readonly uint[] m_indices;

        internal MeshTriangle(uint i0, uint i1, uint i2) { m_indices = new[] { i0, i1, i2 }; }

        public uint get_Index(int index) => m_indices[index];
    }
}
