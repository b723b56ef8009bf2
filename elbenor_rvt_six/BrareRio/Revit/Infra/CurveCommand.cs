/*
 * Base for commands that act on one picked curve. select asks the user for a curve element or an
 * edge and extracts its geometry curve, then run hands that curve to the subclass's doSomething.
 * The allowed kinds of pick come from a flag set chosen by getCurveType, which both the selection
 * filter and the extraction branches read, so select has to run before run for m_curve to be set.
 * Subclasses can override getCurveType to change what may be picked.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using BrareRio.DBUtils;
using BrareRio.Revit.Geometry;
using BrareRio.Utils;

using System;
using System.Linq;


namespace BrareRio.Revit.Infra
{
    [Transaction(TransactionMode.Manual)]
    public abstract class CurveCommand : InfraExtraCommand
    {
        /// <summary>
        /// Each value is a distinct bit, so kinds combine with |; for example, ModelLines |
        /// DirectShape is 3.
        /// </summary>
        [Flags]
        protected enum CurveObject
        {
            None = 0,
            ModelLines = 1,
            DirectShape = 2,
            CurveByPoints = 4,
            Edge = 8
        }

        /// <summary>
        /// Assigned in select before the pick, because both the selection filter and getCurve
        /// branch on it.
        /// </summary>
        protected CurveObject m_cType;
        protected Curve m_curve;

        protected abstract void doSomething(Curve curve);

        /// <summary>
        /// Fails when the pick is cancelled or the picked element yields no curve; the message is
        /// left unchanged.
        /// </summary>
        protected override Result select(ref string message)
        {
            m_cType = getCurveType();
            m_curve = getCurve();
            if (m_curve == null) return Result.Failed;
            return Result.Succeeded;
        }

        protected override Result run(ref string message)
        {
            doSomething(m_curve);
            return Result.Succeeded;
        }

        protected virtual CurveObject getCurveType()
        {
            // In a family document this gives ModelLines | CurveByPoints (5), otherwise ModelLines
            // | DirectShape (3). Edge is not part of either default.
            return CurveObject.ModelLines | (m_revitDocument.IsFamilyDocument ? CurveObject.CurveByPoints : CurveObject.DirectShape);
        }

        private Curve getCurve()
        {
            var el = selectModelLineElement(out Reference refElements);
            if (el == null) return null;

            Curve curve = null;
            // In edge mode the picked reference is resolved to its geometry, and the element-type
            // branches below are skipped. Geometry that is not an Edge leaves curve null.
            if (m_cType.HasFlag(CurveObject.Edge) && refElements != null)
            {
                GeometryObject geometry = el.GetGeometryObjectFromReference(refElements);
                if (geometry is Edge) curve = (geometry as Edge).AsCurve();
            }
            else if (el is ModelCurve)
            {
                ModelCurve modelCurve = el as ModelCurve;
                curve = modelCurve.GeometryCurve;
            }
            else if (el is DetailCurve)
            {
                DetailCurve modelCurve = el as DetailCurve;
                curve = modelCurve.GeometryCurve;
            }
            else if (el is CurveByPoints)
            {
                CurveByPoints modelCurve = el as CurveByPoints;
                curve = modelCurve.GeometryCurve;
            }
            else if (el is DirectShape)
            {
                DirectShape modelCurve = el as DirectShape;
                // A DirectShape holds geometry rather than a curve element. Its fine-detail
                // geometry is collected without references and the first item is taken; if nothing
                // is collected, or the first item is not a Curve, curve stays null and select
                // fails.
                var cc = new CurveCollector(false);
                cc.setConvertFromSymbolToInstanceCoordinates(true);
                var options = new Options
                {
                    ComputeReferences = false,
                    DetailLevel = ViewDetailLevel.Fine
                };
                var cType = cc.collectGeometryObjects(modelCurve.get_Geometry(options));
                curve = cType.FirstOrDefault() as Curve;
            }

            // Stored even when no curve was extracted, so m_element always holds the last picked
            // element.
            m_element = el;

            return curve;
        }

        private Element selectModelLineElement(out Reference refElements)
        {
            CurveSelectionFilter selFilter = new CurveSelectionFilter(m_cType);
            try
            {
                // With Edge set the user picks an edge, otherwise a whole element. Cancelling the
                // prompt throws, which is mapped to a null element and a null reference.
                refElements = m_cType.HasFlag(CurveObject.Edge) ?
                    m_UIDocument.Selection.PickObject(ObjectType.Edge, 
                    selFilter, 
                    InfraResources.Instance.Provider.GetString("SIX_GEOMETRY_EDITOR_SELECT_EDGE")) :
                    m_UIDocument.Selection.PickObject(ObjectType.Element, 
                    selFilter, 
                    InfraResources.Instance.Provider.GetString("SIX_GEOMETRY_EDITOR_SELECT_CURVE"));
            }
            catch (Exception)
            {
                refElements = null;
                return null;
            }

            Element el = DocumentHelper.getElement(m_revitDocument, refElements);
            return el;
        }

        protected class CurveSelectionFilter : ISelectionFilter
        {
            CurveObject m_curveType;
            public CurveSelectionFilter(CurveObject tp)
            {
                m_curveType = tp;
            }
            public bool AllowElement(Element elem)
            {
                if (elem == null) return false;
                // In edge mode every non-null element passes, so edges of any element can be
                // offered; AllowReference then only rejects a null reference.
                if (m_curveType.HasFlag(CurveObject.Edge)) return true;

                // Outside edge mode an element passes only when its type matches a kind in the
                // flags. For example, a DirectShape is rejected in a family document, where the
                // default flags are 5.
                if (m_curveType.HasFlag(CurveObject.CurveByPoints) && elem is CurveByPoints)
                {
                    return true;
                }
                if (m_curveType.HasFlag(CurveObject.ModelLines) && elem is ModelCurve)
                {
                    return true;
                }
                if (m_curveType.HasFlag(CurveObject.DirectShape) && elem is DirectShape)
                {
                    return true;
                }
                return false;
            }
            public bool AllowReference(Reference r, XYZ p)
            {
                // When whole elements are picked, references are not restricted.
                if (!m_curveType.HasFlag(CurveObject.Edge)) return true;
                return (r != null);
            }
        }

    }    
}
