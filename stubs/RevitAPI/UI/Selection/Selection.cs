// Stand-in for the Revit API: the user's picks, answered from the references set beforehand.
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        private readonly Queue<Reference> m_references = new Queue<Reference>();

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
