// Stand-in for the Revit API: a list of curves.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class CurveArray : IEnumerable<Curve>
    {
        private readonly List<Curve> m_items = new List<Curve>();

        public int Size => m_items.Count;

        public bool IsEmpty => m_items.Count == 0;

        public void Append(Curve item) => m_items.Add(item);

        public Curve get_Item(int index) => m_items[index];


        public IEnumerator<Curve> GetEnumerator() => m_items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
