// Stand-in for the Revit API: the edge loops of a face.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class EdgeArrayArray : IEnumerable
    {
        private readonly List<EdgeArray> m_items = new List<EdgeArray>();

        internal void add(EdgeArray item) => m_items.Add(item);

        public int Size => m_items.Count;

        public IEnumerator GetEnumerator() => m_items.GetEnumerator();
    }
}
