// Stand-in for the Revit API: a list of reference lists.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class ReferenceArrayArray : IEnumerable<ReferenceArray>
    {
        private readonly List<ReferenceArray> m_items = new List<ReferenceArray>();

        public int Size => m_items.Count;

        public bool IsEmpty => m_items.Count == 0;

        public void Append(ReferenceArray item) => m_items.Add(item);

        public ReferenceArray get_Item(int index) => m_items[index];


        public IEnumerator<ReferenceArray> GetEnumerator() => m_items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
