/*
 * Builds a model axis from a curve the user picks, either as a new axis element or by regenerating
 * the geometry of an existing one. select, preprocess and run share state through fields: select
 * stores the picked source element, the parametrization mode, the update flag and the extracted
 * geometry. preprocess relies on that geometry to derive or adjust the axis definition and
 * supplementary data, and run relies on the definition to create the geometry element and
 * serialize both definitions onto it. When an existing axis is updated, stations outside the new
 * curve domain are rescaled and dependent components are processed again.
 */
#region Namespaces
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using BrareRio.DBUtils;
using BrareRio.Revit.Infra.Dialogs;
using BrareRio.Revit;
using bridge = brarerio.model.bridge;
#endregion

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// This class defines the Create Axis From Curve command.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class AxisFromCurve : EditAxis
    {
        #region Fields
        /// <summary>
        /// generated geometrical information from curve
        /// </summary>
        private Geometry.IGeoCurve m_axisCurve;

        /// <summary>
        /// Chosen parametrization mode
        /// </summary>
        private ParametrizationMode m_paramMode;

        /// <summary>
        /// flag if existing axis will be updated
        /// </summary>
        private bool m_update;

        /// <summary>
        /// source element (may not be header of axis)
        /// </summary>
        private Element m_sourceElement;
        #endregion

        #region Overrides
        /// <summary>
        /// Interaction with the end user 
        /// </summary>
        protected override Result select(ref string message)
        {
            // Select curve
            Reference reference;
            (m_sourceElement, reference) = selectAxisCurve();

            // A null element means the pick was cancelled or resolved to no element; nothing has
            // been configured yet, so the command stops here.
            if (m_sourceElement == null)
                return Result.Failed;

            // Get further configuration
            AxisFromCurveData data;
            (data, m_element) = getConfigurationData();

            // Null data covers both a cancelled dialog and a cancelled pick of the axis to update;
            // for a new axis m_element stays null.
            if (data == null)
                return Result.Failed;

            // Get parametrization mode
            m_paramMode = data.SelectedMode;

            // On update, the existing definition and supplementary data are loaded from the chosen
            // element so its placements, variables and settings carry over; for a new axis both
            // are null and preprocess builds them.
            m_axisData = data.UpdateExisting ? AxisModeler.readAxisData(m_element) : null;
            m_supData = data.UpdateExisting ? AxisModeler.readSupplementaryAxisData(m_element) : null;
            m_update = data.UpdateExisting;

            // Generate Sof curve
            (m_axisGeometry, m_axisCurve) = InfraCurveFactory.ExtractGeometryCurve(m_sourceElement,
                reference, m_paramMode);

            // Geometry extraction can fail for the chosen mode; the resource text is appended, so
            // anything already in message is kept.
            if (m_axisGeometry == null)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_AXIS_FROM_CURVE_ERROR");
                return Result.Failed;
            }

            return Autodesk.Revit.UI.Result.Succeeded;
        }

        /// <summary>
        /// Preprocessing geometry, Creation of higher classified data elements
        /// </summary>
        protected override Result preprocess(ref string message)
        {
            // Without the geometry from select there is nothing to build from.
            if (m_axisGeometry == null)
                return Result.Failed;

            // Cleared first so a new axis carries no dependent axes; they are collected again only
            // on the update path below.
            m_dependentAxes = null;
            // New axis: HorizontalProjection mode maps to the horizontal projection placement
            // orientation, and every other mode maps to Local.
            if (m_axisData == null)
                m_axisData = InfraCurveFactory.ToAxisDefinition(m_axisGeometry, m_paramMode == ParametrizationMode.HorizontalProjection ? bridge.PlacementOrientation.HorizontalProjection : bridge.PlacementOrientation.Local, m_revitDocument);
            else // Update end station
            {
                // The old domain comes from the curve the stored definition still describes,
                // before its geometry is replaced below, so stations can be mapped from the old
                // length to the new one.
                BrareRio.Geometry.Curve3d axisCurveOld = InfraCurveFactory.computeSofGeoCurve(m_axisData.geometry);
                Interval oldIntrvl = Interval.create(axisCurveOld.domain().minVal(), axisCurveOld.domain().maxVal());
                Interval intrvl = Interval.create(m_axisGeometry.domain().minVal(), m_axisGeometry.domain().maxVal());

                foreach(var p in m_axisData.placements)
                {
                    if (!intrvl.contains(p.station))
                    {
                        // A placement outside the new domain is moved proportionally: with an old
                        // domain 0..100 and a new one 0..50, a placement at 80 becomes 0 + 50 *
                        // (80 - 0) / 100 = 40. Placements already inside keep their station.
                        p.station = intrvl.I0 + intrvl.length() * (p.station - oldIntrvl.I0) / oldIntrvl.length();
                    }
                }

                foreach (var v in m_axisData.variables)
                {
                    // A variable is rescaled as a whole, and only when none of its points lies in
                    // the new domain; if even one point is inside, all its points stay as they
                    // are, including those outside.
                    if (!v.points.Any(pt => intrvl.contains(pt.station)))
                        v.points.ForEach(pt => pt.station = intrvl.I0 + intrvl.length() * (pt.station - oldIntrvl.I0) / oldIntrvl.length());
                }

                // The curve definition and plan view are rebuilt from the new geometry; the plan
                // view gets no curve segments, only an origin and the start station of the new
                // domain.
                m_axisData.geometry.curve = InfraCurveFactory.ToCurveDefinition(m_axisGeometry);
                m_axisData.geometry.plan_view = new bridge.PlanView()
                {
                    curves = new List<bridge.PlanViewCurve>(),
                    origin = InfraCurveFactory.GetOrigin(m_axisGeometry),
                    station = m_axisGeometry.domain().minVal()
                };
                // Elevation is reset to a flat profile with no points; for a polycurve source,
                // SetContinuityConditions refills it below.
                m_axisData.geometry.elevation_view = new bridge.ElevationView()
                {
                    start_elevation = 0,
                    points = new List<bridge.ElevationViewPoint>()
                };
            }

            // Only a curve made of several pieces gets continuity points in the elevation view.
            if (m_axisGeometry as BrareRio.Geometry.PolyCurve3d != null)
            {
                SetContinuityConditions(m_axisData, m_axisGeometry as BrareRio.Geometry.PolyCurve3d);
            }

            // On update the supplementary data from the existing axis is kept; otherwise a new
            // axis gets survey coordinates, stationing from zero and placement representation
            // turned on.
            if (m_supData == null)
            {
                m_supData = new SupplementaryAxisDefinition()
                {
                    AxisUid = m_axisData.uid,
                    CoordinateSystem = BrareRio.DB.CoordinateSystemType.Survey, 
                    StationingBeginning = 0, 
                    CreatePlacementRepresentation = true,
                };
            }

            // Dependent axes and components are gathered only when an existing axis is
            // regenerated; a new axis keeps the null set assigned above.
            if (m_update)
            {
                m_dependentAxes = AxisModeler.CollectDependentAxes(m_axisData, m_revitDocument);

                // Preprocess all dependent components
                preprocessComponents();
            }

            return Autodesk.Revit.UI.Result.Succeeded;
        }

        private void SetContinuityConditions(bridge.Axis axisData, BrareRio.Geometry.PolyCurve3d polyCurve)
        {
            // Nothing to do for a missing definition or a polycurve with a single piece.
            if (axisData == null || polyCurve == null || polyCurve.size() == 1)
                return;

            // Dependency data is read from the picked source curve, not from the axis being built,
            // so the rest runs only when the source is itself a dependent axis.
            DependentAxisDefinition  def = AxisModeler.readDependentAxisData(m_sourceElement);
            if (def == null)
                return;

            // If the U and V offsets each have at most one point, the elevation view is left
            // unchanged.
            if (def.Offsets[DependentAxisDefinition.OffsetDirection.U].points.Count <= 1 &&
                def.Offsets[DependentAxisDefinition.OffsetDirection.V].points.Count <= 1)
                return;

            // The axis copy held in the definition is replaced by the second item returned for the
            // referenced axis, so offset stations are mapped against that axis's geometry.
            var related = AxisModeler.getRelatedAxis(def.AxisId, m_revitDocument);
            if (related == null)
                return;

            def.Axis = related.Item2;
            var relatedCurve = InfraCurveFactory.computeSofGeoCurve(def.Axis.geometry);

            var intrvl = polyCurve.domain();
            var elevationView = axisData.geometry.elevation_view.points;
            // U offset points come first, then V points; both hold stations on the referenced
            // axis.
            var repr = def.Offsets[DependentAxisDefinition.OffsetDirection.U].points.Concat(def.Offsets[DependentAxisDefinition.OffsetDirection.V].points);
            
            // Past the checks above, the elevation view restarts with zero-height points at both
            // ends of the polycurve domain, and any heights it held before are dropped.
            elevationView.Clear();
            elevationView.Add(new bridge.ElevationViewPoint() { station = intrvl.minVal(), height = 0 });
            elevationView.Add(new bridge.ElevationViewPoint() { station = intrvl.maxVal(), height = 0 });

            foreach (var point in repr)
            {
                // Each offset station is converted from the referenced axis to the matching
                // station on the new polycurve.
                var s = InfraCurveFactory.mapToDependentAxis(polyCurve, relatedCurve, point.station);
                // A station within 1e-4 of one already present, such as an end point or a station
                // added from the other offset, is not added twice; points whose progression is
                // Locked are skipped too.
                var existingStation = elevationView.FirstOrDefault(p => BrareRio.Utils.Math.isEqual(p.station, s, 1e-4));
                if (existingStation == null &&
                    point.progression != bridge.Progression.Locked)
                    elevationView.Add(new bridge.ElevationViewPoint() { station = s, height = 0 });
            }

            // Points were appended out of order, so the list is sorted by station and assigned
            // back; until this assignment elevationView is the same list the definition holds.
            axisData.geometry.elevation_view.points = elevationView.OrderBy(pt => pt.station).ToList();
        }

        /// <summary>
        /// Create all elements here
        /// </summary>
        protected override Result run(ref string message)
        {
            // run needs both the definition from preprocess and the curve from select.
            if (m_axisData == null || m_axisCurve == null)
                return Result.Failed;

            string elementName = GenerateAxisElementName();

            InfraExtension.setGraphicsStyle(m_axisCurve, GraphicsStyleMainAxis);
            // m_element is passed by reference: on update it holds the chosen axis element, for a
            // new axis it is null from getConfigurationData, and after the call it is the element
            // that receives the serialized data.
            if (!createGeometryElement(m_axisCurve, elementName, AxisFactory.GeoID, ref m_element))
                return Result.Failed;

            // Serialize Axis data
            string axisDataJson = AxisModeler.serializeToJson<bridge.Axis>(m_axisData);
            // Nothing is written when serialization yields empty text; otherwise supplementary
            // data is stored beside the axis definition under its own key.
            if (!string.IsNullOrEmpty(axisDataJson))
            {
                var access = new InfraElementDictionaryAccess(m_element);
                access.serializeToDictionary<string>(s_AxisModelData, axisDataJson);

                if (m_supData != null)
                    access.serializeToDictionary<SupplementaryAxisDefinition>(SupplementaryAxisDefinition.Sof_Key, m_supData);
            }

            // m_element is cast to DirectShape, and the cast yields null for any other element
            // type.
            if (m_supData != null && m_supData.CreatePlacementRepresentation)
                createPlacementGeometry(m_element as DirectShape);

            return Autodesk.Revit.UI.Result.Succeeded;
        }
        #endregion

        private (Element, Reference) selectAxisCurve()
        {
            // Selection
            Reference selectedObject;

            Curve4AxisSelectionFilter selectFilter = new Curve4AxisSelectionFilter(m_revitDocument);
            // PickObject throws when the user cancels; any exception here is handled the same way
            // and returns a pair of nulls, which select treats as failure.
            try
            {
                selectedObject = m_UIDocument.Selection.PickObject(ObjectType.PointOnElement, selectFilter, InfraResources.Instance.Provider.GetString("SIX_UNFOLDEDSECTION_SELECT_CURVE"));
            }
            catch (Exception) // Command was cancelled
            {
                return (null, null);
            }

            Element element = DocumentHelper.getElement(m_revitDocument, selectedObject);
            return (element, selectedObject);
        }

        private (AxisFromCurveData, Element) getConfigurationData()
        {
            // Updating is offered only when the document already holds at least one axis; the
            // dialog opens with update off and horizontal projection selected.
            var axes = AxisFactory.CollectAxes(m_revitDocument);

            AxisFromCurveData data = new AxisFromCurveData()
            {
                CanUpdate = axes.Any(),
                UpdateExisting = false,
                SelectedMode = ParametrizationMode.HorizontalProjection,
            };

            AxisFromCurveWindow window = new AxisFromCurveWindow(data);
            WindowHandle.setRevitAsOwner(window);

            if (window.ShowDialog() != true)
                return (null, null);

            // The values are read back from the window after it closes, not from the object passed
            // in.
            AxisFromCurveData axisData = window.getData().AxisFromCurve;

            Element element = null;
            // For an update the user must also pick the existing model axis; cancelling that pick
            // aborts the whole configuration.
            if (axisData.UpdateExisting)
            {
                element = AxisModeler.selectModelAxis(m_UIDocument);
                if (element == null)
                    return (null, null);
            }

            return (axisData, element);
        }

        #region ISelectionFilter
        /// <summary>
        /// Selection filter class for axis curve selection
        /// </summary>
        private class Curve4AxisSelectionFilter : Autodesk.Revit.UI.Selection.ISelectionFilter
        {
            /// <summary>
            /// The Revit Document (model) from which a curve will be selected
            /// </summary>
            private Autodesk.Revit.DB.Document m_revitDocument;

            /// <summary>
            /// Standard Constructor
            /// </summary>
            public Curve4AxisSelectionFilter(Autodesk.Revit.DB.Document doc)
            {
                this.m_revitDocument = doc;
            }

            /// <summary>
            /// Filter if this element can be selected.
            /// </summary>
            public bool AllowElement(Autodesk.Revit.DB.Element elem)
            {
                // Only elements in the line, generic model or mass categories can be picked.
                if (elem == null)
                    return false;

                return m_validationFilter.PassesFilter(elem);
            }

            /// <summary>
            /// Filter if this referenced object can be selected.
            /// </summary>
            public bool AllowReference(Reference r, XYZ p)
            {
                // A reference must be linear and must resolve to an element whose referenced
                // geometry object is a Curve; anything else is rejected.
                if (r == null || r.ElementReferenceType != ElementReferenceType.REFERENCE_TYPE_LINEAR)
                    return false;

                Element element = DocumentHelper.getElement(m_revitDocument, r);  
                
                if (element == null)
                    return false;

                var geomObject = element.GetGeometryObjectFromReference(r);
                return geomObject != null && geomObject is Autodesk.Revit.DB.Curve;
            }
            
            /// <summary>
            /// A set of categories that are considered valid for projection
            /// </summary>
            private static readonly HashSet<string> m_ids = new HashSet<string> { AxisFactory.DependentAxisGeoID };

            /// <summary>
            /// Static and shared by all filter instances; an element passes when it matches any one
            /// of the three categories.
            /// </summary>
            private static readonly LogicalOrFilter m_validationFilter = new LogicalOrFilter(new List<ElementFilter>()
            {
                new ElementCategoryFilter(BuiltInCategory.OST_Lines),
                new ElementCategoryFilter(BuiltInCategory.OST_GenericModel),
                new ElementCategoryFilter(BuiltInCategory.OST_Mass),
            });
        }
        #endregion
    }
}
