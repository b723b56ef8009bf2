// Stand-in for the Revit API: a list of detail curves.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class DetailCurveArray : IEnumerable<DetailCurve>
    {
        private readonly List<DetailCurve> m_items = new List<DetailCurve>();

        public int Size => m_items.Count;

        public void Append(DetailCurve item) => m_items.Add(item);

        public DetailCurve get_Item(int index) => m_items[index];

        public IEnumerator<DetailCurve> GetEnumerator() => m_items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
