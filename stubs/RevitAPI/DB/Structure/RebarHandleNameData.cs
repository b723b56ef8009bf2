// Stand-in for the Revit API: the data a rebar update server names a handle with.
namespace Autodesk.Revit.DB.Structure
{
    public class RebarHandleNameData
    {
        private readonly int m_tag;
        internal string m_name;

        internal RebarHandleNameData(int tag) { m_tag = tag; }

        public int GetCustomHandleTag() => m_tag;

        public void SetCustomHandleName(string name) => m_name = name;
    }
}
