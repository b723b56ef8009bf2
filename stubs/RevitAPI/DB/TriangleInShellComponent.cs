// Stand-in for the Revit API: one triangle of a shell component, by its vertex indices.
namespace Autodesk.Revit.DB
{
    public class TriangleInShellComponent
    {
        internal TriangleInShellComponent(int i0, int i1, int i2)
        {
            VertexIndex0 = i0;
            VertexIndex1 = i1;
            VertexIndex2 = i2;
        }

        public int VertexIndex0 { get; }
        public int VertexIndex1 { get; }
        public int VertexIndex2 { get; }
    }
}
