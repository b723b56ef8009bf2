// Stand-in for the Revit API: the results of an intersection.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class IntersectionResultArray : IEnumerable
    {
        private readonly List<IntersectionResult> m_items = new List<IntersectionResult>();

        internal void add(IntersectionResult item) => m_items.Add(item);

        public int Size => m_items.Count;

        public IntersectionResult get_Item(int index) => m_items[index];

        [System.Runtime.CompilerServices.IndexerName("Items")]
        public IntersectionResult this[int index] => m_items[index];

        public IEnumerator GetEnumerator() => m_items.GetEnumerator();
    }
}
