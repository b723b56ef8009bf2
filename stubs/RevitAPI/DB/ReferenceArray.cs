// Stand-in for the Revit API: a list of references.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class ReferenceArray : IEnumerable<Reference>
    {
        private readonly List<Reference> m_references = new List<Reference>();

        public int Size => m_references.Count;

        public bool IsEmpty => m_references.Count == 0;

        public void Append(Reference reference) => m_references.Add(reference);

        public Reference get_Item(int index) => m_references[index];

        public IEnumerator<Reference> GetEnumerator() => m_references.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
