// Stand-in for the Revit API: a list of combinable elements.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class CombinableElementArray : IEnumerable<CombinableElement>
    {
        private readonly List<CombinableElement> m_items = new List<CombinableElement>();

        public int Size => m_items.Count;

        public void Append(CombinableElement item) => m_items.Add(item);

        public IEnumerator<CombinableElement> GetEnumerator() => m_items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
