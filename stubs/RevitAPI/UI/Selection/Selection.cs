// Stand-in for the Revit API: the selected elements and the user's picks, answered from what the
// host example or a test set beforehand.
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        private readonly Queue<Reference> m_references = new Queue<Reference>();
        private List<ElementId> m_ids = new List<ElementId>();

        public ICollection<ElementId> GetElementIds() => new List<ElementId>(m_ids);

        public void SetElementIds(ICollection<ElementId> elementIds) => m_ids = new List<ElementId>(elementIds);

        public void SetReferences(IList<Reference> references)
        {
            m_references.Clear();
            foreach (var r in references)
                m_references.Enqueue(r);
        }

        /// <summary>The next set reference; when none is left the pick is cancelled.</summary>
        public Reference PickObject(ObjectType objectType, string statusPrompt)
        {
            if (m_references.Count == 0)
                throw new Exceptions.OperationCanceledException("The user cancelled the pick.");
            return m_references.Dequeue();
        }
    }
}
