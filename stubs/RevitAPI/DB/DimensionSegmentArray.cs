// Stand-in for the Revit API: a list of dimension segments.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// This stub also enumerates as IEnumerable&lt;DimensionSegment&gt;; the Revit class is only
    /// non-generic IEnumerable.
    /// </summary>
    public class DimensionSegmentArray : IEnumerable<DimensionSegment>
    {
        private readonly List<DimensionSegment> m_items = new List<DimensionSegment>();

        public int Size => m_items.Count;

        public bool IsEmpty => m_items.Count == 0;

        public void Append(DimensionSegment item) => m_items.Add(item);

        public DimensionSegment get_Item(int index) => m_items[index];


        public IEnumerator<DimensionSegment> GetEnumerator() => m_items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
