/*
 * A Revit command that finds one axis DirectShape and opens it in an axis curve editor. It takes
 * the axis from the current selection, or asks the user to pick one when nothing is selected.
 * subExecute sets the document fields first, because filterElements and selectElement read them.
 * Both the selection path and the pick path use the nested filter with AxisCategory.Main. The
 * chosen shape goes to AxisCurveEditor, and activateEditor runs only after mapToFamilyEditor
 * succeeds.
 */
using BrareRio.Analysis;
using BrareRio.DBUtils;
using static BrareRio.ExternalCommandBase;
using Polgon3d = System.Collections.Generic.List<BrareRio.Geometry.Point3d>;
using PolGon2d = System.Collections.Generic.List<BrareRio.Geometry.Point2d>;
using BrareRio.Revit;
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.Collections.Generic;

namespace BrareRio.Revit.Infra
{
    [HelpResource("https://docs.bridge-vendor.example/documentation/2020/en/bridge_modeler/cmdref/create/axis.html", "en", true, HelpResourceAttribute.HelpResourceType.Online)]
    [HelpResource("https://docs.bridge-vendor.example/documentation/2020/de/bridge_modeler/cmdref/create/axis.html", "de", false, HelpResourceAttribute.HelpResourceType.Online)]
    [Transaction(TransactionMode.Manual)]
    class AxisCurveEditorCmd : SixCommandBase
    {
        private Document m_revitDocument;
        private UIDocument m_UIDocument;
        private DirectShape m_element;
        
        /// <summary>
        /// Uses the first matching axis in the current selection, or asks the user to pick one when
        /// nothing is selected.
        /// </summary>
        protected override Autodesk.Revit.UI.Result subExecute(ExternalCommandData cmdData, 
            ref string message, ElementSet elements)
        {
            m_UIDocument = cmdData.Application.ActiveUIDocument;
            m_revitDocument = m_UIDocument.Document;
            m_element = filterElements(m_UIDocument.Selection.GetElementIds());
            if (m_element == null)
            {
                // No message is added here, so an empty result from either the selection or a
                // cancelled pick fails without text.
                return Result.Failed;
            }

            AxisCurveEditor creator = 
                new AxisCurveEditor(cmdData.Application.Application, m_element);
            // Fails with a message when the axis cannot be mapped into an editor document, for
            // example when it already has one there.
            if (!creator.mapToFamilyEditor())
            {
                message += InfraResources.Instance.Provider.GetString("SIX_AXIS_FROM_CURVE_ERROR");
                return Result.Failed;
            }
            
            // This is reached only after mapping succeeded, so the editor always opens on a mapped
            // axis.
            creator.activateEditor();

            return Result.Succeeded;
        }
        
        private DirectShape filterElements(ICollection<ElementId> selectedElementIds)
        {
            // An empty selection is the only case that switches to an interactive pick.
            if (selectedElementIds.Count == 0)
            {
                return selectElement();
            }

            AxisCurveSelectionFilter filter = new AxisCurveSelectionFilter(AxisCategory.Main);
            foreach(var eid in selectedElementIds)
            {
                // Ids are checked in the order the selection returns them. The first one that
                // passes the filter wins and the rest are ignored.
                var element = DocumentHelper.getElement(m_revitDocument, eid);
                if (element != null && filter.AllowElement(element))
                {
                    // The cast cannot yield null here, since AllowElement accepts only DirectShape
                    // instances.
                    return element as DirectShape;
                }   
            }

            // A selection with no matching element fails the command instead of prompting.
            return null;
        }

        private class AxisCurveSelectionFilter : ISelectionFilter
        {
            /// <summary>
            /// ApplicationDataId values that mark a DirectShape as an axis.
            /// </summary>
            private HashSet<string> m_ids;
            private AxisCategory? m_category;
            /// <summary>
            /// Integer element ids that are always rejected. Null means no element is excluded.
            /// </summary>
            private HashSet<int> m_ignoreSet;
            
            
            /// <summary>
            /// Both callers here pass AxisCategory.Main, so dependent ids are added only if Main
            /// carries the Dependent flag.
            /// </summary>
            public AxisCurveSelectionFilter(AxisCategory? cat = null, HashSet<int> ignorable = null)
            {
                m_ids = new HashSet<string> { AxisFactory.GeoID };
                // Dependent axes are accepted only when the requested category includes that flag.
                if(cat.HasValue && cat.Value.HasFlag(AxisCategory.Dependent))
                    m_ids.Add(AxisFactory.DependentAxisGeoID);
                m_category = cat;
                m_ignoreSet = ignorable;
            }
            
            public bool AllowElement(Element elem)
            {
                if (elem == null)
                    return false;
                if (!(elem is DirectShape ds))
                    return false;
                
                // The ignore set is checked before any axis data is read, so excluded elements
                // cost no lookups.
                if(m_ignoreSet != null && m_ignoreSet.Contains(ds.Id.IntegerValue))
                    return false;

                // A shape passes this check only when both ids match. For example, the right
                // ApplicationId with an unlisted ApplicationDataId gives false, unless
                // supplementary data below overrides it.
                bool isAxis = ds.ApplicationId == StructuralHelper.s_AppID && m_ids.Contains(ds.ApplicationDataId);
                if (m_category.HasValue)
                {
                    var supplementaryData = AxisModeler.readSupplementaryAxisData(elem);
                    if (supplementaryData != null)
                    {
                        // Stored supplementary category data replaces the element's own id check.
                        isAxis = m_category.Value.HasFlag(supplementaryData.Category);
                    }
                }

                if (isAxis)
                {
                    var axis = AxisModeler.readAxisData(elem);
                    // Only axes whose geometry is a curve definition can be edited as a free
                    // curve.
                    isAxis = axis != null && axis.geometry.isGeometryBased();
                }

                return isAxis;
            }

            /// <summary>
            /// Every reference is allowed, so all filtering rests on AllowElement.
            /// </summary>
            public bool AllowReference(Reference r, XYZ p)
            {
                return true;
            }
        }
        
        private DirectShape selectElement()
        {
            AxisCurveSelectionFilter filter = new AxisCurveSelectionFilter(AxisCategory.Main);
            Reference pkR = null;
            try
            {
                // PickObject throws when the user cancels, for example with Escape. It does not
                // return null.
                pkR = m_UIDocument.Selection.PickObject(ObjectType.Element, filter,
                    InfraResources.Instance.Provider.GetString("SIX_AXIS_SELECT"));
            }catch(Exception)
            {
                // Any exception from the pick is treated as no selection, so the command fails
                // instead of raising the error.
                return null;
            }
            // Resolves the picked reference to its element as a DirectShape.
            DirectShape ds = DocumentHelper.getElement<DirectShape>(m_revitDocument, pkR);
            return ds;
        }
    }
}
