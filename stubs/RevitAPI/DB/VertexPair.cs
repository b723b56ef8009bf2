// Stand-in for the Revit API: which vertices of two blended profiles correspond.
namespace Autodesk.Revit.DB
{
    public class VertexPair
    {
        public VertexPair(int vertexIndexInFirstProfile, int vertexIndexInSecondProfile) { }
    }
}
