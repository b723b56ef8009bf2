// Stand-in for the Revit API: the failures of a transaction handed to a failures handler; a
// deleted warning leaves the list, deleted elements leave the document.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class FailuresAccessor
    {
        private readonly Document m_document;
        private readonly List<FailureMessageAccessor> m_messages;

        internal FailuresAccessor(Document document, IEnumerable<FailureMessageAccessor> messages)
        {
            m_document = document;
            m_messages = new List<FailureMessageAccessor>(messages);
        }

        public IList<FailureMessageAccessor> GetFailureMessages() => new List<FailureMessageAccessor>(m_messages);

        public void DeleteWarning(FailureMessageAccessor failure) => m_messages.Remove(failure);

        public void DeleteElements(IList<ElementId> idsToDelete) => m_document.Delete(idsToDelete);
    }
}
