/*
 * Opens a selected DirectShape element in a geometry editor. subExecute first stores the active UI
 * document and its document in fields, because the selection helpers read them. It then takes the
 * first DirectShape among the preselected elements, or asks the user to pick one if nothing is
 * preselected. The element goes to DirectShapeEditor, which must map it to a family editor before
 * activateEditor is called. Either failure appends a localized message and fails the command. The
 * nested DirectShapeSelectionFilter limits picking to DirectShape elements.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using BrareRio.DBUtils;

namespace BrareRio.Revit.Infra
{
    [Transaction(TransactionMode.Manual)]
    [ExternalCommandBase.HelpResource(
        "https://docs.vendor.example/documentation/2020/en/bridge_modeler/cmdref/other/other.html", "en", true)]
    [ExternalCommandBase.HelpResource(
        "https://docs.vendor.example/documentation/2020/de/bridge_modeler/cmdref/other/other.html", "de")]
    internal class EditDirectShapeCmd : SixCommandBase
    {
        /// <summary>
        /// These three fields are set at the start of each subExecute and read by filterElements
        /// and selectElement.
        /// </summary>
        private Document m_revitDocument;
        private UIDocument m_UIDocument;
        private DirectShape m_element;

        protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet elements)
        {
            m_UIDocument = cmdData.Application.ActiveUIDocument;
            m_revitDocument = m_UIDocument.Document;
            m_element = filterElements((ICollection<ElementId>)m_UIDocument.Selection.GetElementIds());
            if (m_element == null)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_ERROR_NO_DIRECTSHAPE_SELECTED");
                return Result.Failed;
            }
            DirectShapeEditor dse = new DirectShapeEditor(cmdData.Application.Application, m_element);
            // If no family editor mapping is possible, the editor is never activated.
            if (!dse.mapToFamilyEditor())
            {
                message += InfraResources.Instance.Provider.GetString("SIX_ERROR_GEOMETRY_EDITOR_NO_MAP_POSIBLE");
                return Result.Failed;
            }
            dse.activateEditor();
            return Result.Succeeded;
        }

        private DirectShape filterElements(ICollection<ElementId> selectedElementIds)
        {
            if (selectedElementIds.Count == 0)
                return selectElement();
            else
            {
                // Returns the first DirectShape in the collection's order and skips other
                // elements.
                foreach (ElementId id in selectedElementIds)
                {
                    Element elem = m_revitDocument.getElement(id);
                    if (elem != null && DirectShapeSelectionFilter.isValidElement(elem))
                        return elem as DirectShape;
                }
                // A non-empty selection with no DirectShape returns null here, so the user is not
                // asked to pick.
                return null;
            }
        }

        private DirectShape selectElement()
        {
            DirectShapeSelectionFilter selectionFilter = new DirectShapeSelectionFilter();
            Reference elementReferenceTmp = null;

            try
            {
                elementReferenceTmp = m_UIDocument.Selection.PickObject(ObjectType.Element, selectionFilter, InfraResources.Instance.Provider.GetString("SIX_GEOMETRY_EDITOR_SELECT"));
            }
            catch (Exception ex)
            {
                // A cancelled pick returns null, which subExecute reports as no DirectShape
                // selected.
                if (ex is Autodesk.Revit.Exceptions.OperationCanceledException)
                    return null;
            }

            Element tmpElem = m_revitDocument.getElement(elementReferenceTmp);
            return tmpElem as DirectShape;
        }

        public class DirectShapeSelectionFilter : ISelectionFilter
        {
            public bool AllowElement(Element elem)
            {
                bool b = false;

                b = isValidElement(elem);

                return b;
            }

            /// <summary>
            /// Every reference is accepted; filtering happens only at element level.
            /// </summary>
            public bool AllowReference(Reference r, XYZ p)
            {
                return true;
            }

            /// <summary>
            /// Used by both the picker and the preselection check, so both accept exactly the same
            /// elements: non-null DirectShape instances.
            /// </summary>
            public static bool isValidElement(Element tmpElem)
            {
                if (tmpElem != null && tmpElem is DirectShape)
                    return true;

                return false;
            }
        }
    }
}
