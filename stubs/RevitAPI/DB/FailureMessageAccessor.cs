// Stand-in for the Revit API: a failure posted in a document, as a failures handler reads it.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class FailureMessageAccessor
    {
        private readonly FailureDefinitionId m_id;
        private readonly string m_description;
        private readonly List<ElementId> m_failingElementIds;

        internal FailureMessageAccessor(FailureDefinitionId id, string description, IEnumerable<ElementId> failingElementIds)
        {
            m_id = id;
            m_description = description;
            m_failingElementIds = new List<ElementId>(failingElementIds);
        }

        public FailureDefinitionId GetFailureDefinitionId() => m_id;

        public string GetDescriptionText() => m_description;

        public ICollection<ElementId> GetFailingElementIds() => new List<ElementId>(m_failingElementIds);
    }
}
