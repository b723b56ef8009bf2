using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace BrareRio.Revit
{
    /// <summary>
    /// Picks objects in a document for a command and gives the document its selection back when
    /// disposed.
    /// </summary>
    public class SelectionAssistant : IDisposable
    {
        private readonly UIDocument m_uiDocument;
        private readonly ICollection<ElementId> m_selection;

        public SelectionAssistant(UIDocument uiDocument)
        {
            m_uiDocument = uiDocument;
            m_selection = uiDocument.Selection.GetElementIds();
        }

        /// <summary>
        /// The objects the user picks that pass the filter. With bAllowMixedSelection the elements
        /// selected beforehand that pass it come first.
        /// </summary>
        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter filter, string statusPrompt, bool bAllowMixedSelection)
        {
            var res = new List<Reference>();
            if (bAllowMixedSelection)
            {
                res.AddRange(m_selection.Select(id => m_uiDocument.Document.GetElement(id))
                    .Where(elem => elem != null && filter.AllowElement(elem))
                    .Select(elem => new Reference(elem)));
            }
            res.AddRange(m_uiDocument.Selection.PickObjects(objectType, filter, statusPrompt));
            return res;
        }

        public void Dispose()
        {
            m_uiDocument.Selection.SetElementIds(m_selection);
        }
    }
}
