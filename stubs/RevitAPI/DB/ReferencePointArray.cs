// Stand-in for the Revit API: a list of reference points.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class ReferencePointArray : IEnumerable<ReferencePoint>
    {
        private readonly List<ReferencePoint> m_points = new List<ReferencePoint>();

        public int Size => m_points.Count;

        public void Append(ReferencePoint point) => m_points.Add(point);

        public ReferencePoint get_Item(int index) => m_points[index];

        public IEnumerator<ReferencePoint> GetEnumerator() => m_points.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
