// Stand-in for the Revit API: a list of faces.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class FaceArray : IEnumerable<Face>
    {
        private readonly List<Face> m_items = new List<Face>();

        internal void add(Face item) => m_items.Add(item);

        public int Size => m_items.Count;

        public bool IsEmpty => m_items.Count == 0;

        public Face get_Item(int index) => m_items[index];

        /// <summary>
        /// Read-only here, unlike the Revit API, whose Item indexer also sets a face.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("Items")]
        public Face this[int index] => m_items[index];

        public IEnumerator<Face> GetEnumerator() => m_items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
