// Stand-in for the Revit API: the handles a rebar update server declares; the stand-in keeps the
// custom ones.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Structure
{
    public class RebarHandlesData
    {
        internal readonly List<RebarConstrainedHandle> m_handles = new List<RebarConstrainedHandle>();

        internal RebarHandlesData() { }

        public void SetStartHandle(int handleTag) { }

        public void SetEndHandle(int handleTag) { }

        public void AddCustomHandle(int handleTag) => m_handles.Add(new RebarConstrainedHandle(handleTag));
    }
}
