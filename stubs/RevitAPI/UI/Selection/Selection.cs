// Stand-in for the Revit API: the selected elements and the user's picks, answered from what the
// host example or a test set beforehand: references for object picks, points for point picks.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        private readonly Document m_document;
        private readonly Queue<Reference> m_references = new Queue<Reference>();
        private readonly Queue<XYZ> m_points = new Queue<XYZ>();
        private List<ElementId> m_ids = new List<ElementId>();

        internal Selection(Document document) { m_document = document; }

        public ICollection<ElementId> GetElementIds() => new List<ElementId>(m_ids);

        public void SetElementIds(ICollection<ElementId> elementIds) => m_ids = new List<ElementId>(elementIds);

        public void SetReferences(IList<Reference> references)
        {
            m_references.Clear();
            foreach (var r in references)
                m_references.Enqueue(r);
        }

        /// <summary>The host's part: the points the user will pick, in order.</summary>
        public void SetPoints(IList<XYZ> points)
        {
            m_points.Clear();
            foreach (var p in points)
                m_points.Enqueue(p);
        }

        private static Exceptions.OperationCanceledException cancelled() => new Exceptions.OperationCanceledException("The user cancelled the pick.");

        private bool allowed(Reference reference, ISelectionFilter filter) =>
            filter == null || (filter.AllowElement(m_document?.GetElement(reference)) && filter.AllowReference(reference, reference.GlobalPoint));

        /// <summary>The next set reference; when none is left the pick is cancelled.</summary>
        public Reference PickObject(ObjectType objectType, string statusPrompt) => PickObject(objectType, null, statusPrompt);

        /// <summary>The next set reference the filter allows; the others are passed over. When none is
        /// left the pick is cancelled. A point picked on an element is the point of what the reference
        /// names (an end point, the start of an edge or curve, the element's point).</summary>
        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            while (m_references.Count > 0)
            {
                var reference = m_references.Dequeue();
                if (objectType == ObjectType.PointOnElement && reference.GlobalPoint == null)
                    reference.GlobalPoint = reference.point(m_document);
                if (allowed(reference, selectionFilter))
                    return reference;
            }
            throw cancelled();
        }

        /// <summary>Every set reference the filter allows; when there is none the pick is cancelled.</summary>
        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            var picked = m_references.Where(r => allowed(r, selectionFilter)).ToList();
            m_references.Clear();
            if (picked.Count == 0)
                throw cancelled();
            return picked;
        }

        public XYZ PickPoint(string statusPrompt) => PickPoint(ObjectSnapTypes.None, statusPrompt);

        /// <summary>The next set point; when none is left the pick is cancelled.</summary>
        public XYZ PickPoint(ObjectSnapTypes snapSettings, string statusPrompt)
        {
            if (m_points.Count == 0)
                throw cancelled();
            return m_points.Dequeue();
        }
    }
}
