// Stand-in for the Revit API: a triangle of a polymesh, by the indices of its three points.
namespace Autodesk.Revit.DB
{
    public class PolymeshFacet
    {
        internal readonly uint m_v1, m_v2, m_v3;

        public PolymeshFacet(int v1, int v2, int v3)
        {
            m_v1 = (uint)v1;
            m_v2 = (uint)v2;
            m_v3 = (uint)v3;
        }
    }
}
