// Stand-in for the Revit API: a failure to post in a document, with the elements it concerns.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class FailureMessage
    {
        internal readonly List<ElementId> m_failingElementIds = new List<ElementId>();

        public FailureMessage(FailureDefinitionId id) { Id = id; }

        internal FailureDefinitionId Id { get; }
    }
}
