// Stand-in for the Revit API: the documents open in the application.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class DocumentSet : IEnumerable<Document>
    {
        private readonly List<Document> m_documents;

        internal DocumentSet(IEnumerable<Document> documents) { m_documents = new List<Document>(documents); }

        public int Size => m_documents.Count;

        public IEnumerator<Document> GetEnumerator() => m_documents.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
