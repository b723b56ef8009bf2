// Stand-in for the Revit API: a list of elements.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Enumerates as IEnumerable&lt;Element&gt; in this stub, whereas Revit's ElementArray is only
    /// a non-generic IEnumerable.
    /// </summary>
    public class ElementArray : IEnumerable<Element>
    {
        private readonly List<Element> m_elements = new List<Element>();

        public int Size => m_elements.Count;

        public void Append(Element element) => m_elements.Add(element);

        public Element get_Item(int index) => m_elements[index];

        public IEnumerator<Element> GetEnumerator() => m_elements.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
