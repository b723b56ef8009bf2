// Stand-in for the Revit API: the elements selected in a document; the host example or a test
// fills it.
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        private List<ElementId> m_ids = new List<ElementId>();

        public ICollection<ElementId> GetElementIds() => new List<ElementId>(m_ids);

        public void SetElementIds(ICollection<ElementId> elementIds) => m_ids = new List<ElementId>(elementIds);
    }
}
