// Stand-in for the Revit API: a list of faces.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class FaceArray : IEnumerable
    {
        private readonly List<Face> m_items = new List<Face>();

        internal void add(Face item) => m_items.Add(item);

        public IEnumerator GetEnumerator() => m_items.GetEnumerator();
    }
}
