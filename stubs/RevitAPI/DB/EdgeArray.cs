// Stand-in for the Revit API: a list of edges.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class EdgeArray : IEnumerable
    {
        private readonly List<Edge> m_items = new List<Edge>();

        /// <summary>
        /// Internal in this stub, where Revit's EdgeArray has a public Append.
        /// </summary>
        internal void add(Edge item) => m_items.Add(item);

        public int Size => m_items.Count;

        public bool IsEmpty => m_items.Count == 0;

        public Edge get_Item(int index) => m_items[index];

        [System.Runtime.CompilerServices.IndexerName("Items")]
        public Edge this[int index] => m_items[index];

        public IEnumerator GetEnumerator() => m_items.GetEnumerator();
    }
}
