// Stand-in for the Revit API: a handle of a bar that can be constrained; the stand-in's handles
// are the custom handles a rebar update server declares.
namespace Autodesk.Revit.DB.Structure
{
    public class RebarConstrainedHandle
    {
        private readonly int m_tag;

        internal RebarConstrainedHandle(int tag) { m_tag = tag; }

        public bool IsCustomHandle() => true;

        public int GetCustomHandleTag() => m_tag;

        public RebarHandleType GetHandleType() => RebarHandleType.CustomHandle;

        public string GetHandleName() => $"Handle {m_tag}";

        public int GetEdgeNumber() => -1;
    }
}
