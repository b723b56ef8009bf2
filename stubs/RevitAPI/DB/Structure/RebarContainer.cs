// Stand-in for the Revit API: an element holding rebar container items.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Structure
{
    public class RebarContainer : Element, IEnumerable<RebarContainerItem>
    {
        internal List<RebarContainerItem> m_items = new List<RebarContainerItem>();

        public RebarContainerItem GetItem(int itemIndex) => m_items[itemIndex];

        public IEnumerator<RebarContainerItem> GetEnumerator() => m_items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
