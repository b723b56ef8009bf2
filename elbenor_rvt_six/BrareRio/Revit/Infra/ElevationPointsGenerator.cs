/*
 * Generates shop-drawing output for one picked model component: a schematic cross-section, an
 * elevation points table and a lateral offset table. select stores the picked element in
 * m_element. preprocess reads the component definition and axis from it and refreshes the axis
 * from a matching DirectShape in the document. It then builds the related component and gets
 * settings from a dialog or from replay storage, and uses them to create the
 * ShopDrawingElevationEngine. run asks the engine for each output and collects the created view
 * ids, postprocess activates one of those views, and finalize disposes the engine. Each step reads
 * state the earlier ones left in the shared base-class fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using static BrareRio.Analysis.Import.Dialogs.AlignmentOptions;
using BrareRio.Revit.Infra.Dialogs;
using DBUtils = BrareRio.DBUtils;
using static BrareRio.ExternalCommandBase;
using BrareRio.DB;
using brarerio.model.bridge;

namespace BrareRio.Revit.Infra
{
    [Autodesk.Revit.Attributes.TransactionAttribute(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [HelpResource("https://docs.vendor.example/2020/en/bridge_modeler/cmdref/shop_drawings/elevation_points.html", "en", true)]
    [HelpResource("https://docs.vendor.example/2020/de/bridge_modeler/cmdref/shop_drawings/elevation_points.html", "de", false)]
    public class ElevationPointsGenerator : ShopDrawingCreator
    {
        #region Constructors
        #endregion

        #region Constants
        private const string s_ElevationPointsGeneratorData = "BRARERIO_SIX_SHOPDRAWING_ELEVATIONPOINTS_DATA";
        #endregion

        #region Fields
        ComponentDefinition m_definition;
        #endregion

        #region Properties
        /// <summary>
        /// Yields null both when no engine exists yet and when m_engine holds an engine of another
        /// type, because the as cast fails in that case.
        /// </summary>
        private ShopDrawingElevationEngine Engine { get { return m_engine == null ? null : m_engine as ShopDrawingElevationEngine; } }
        #endregion

        #region ShopDrawingCreator Implementation
        protected override Result select(ref string message)
        {
            // Whatever is picked here becomes m_element, which every later step reads; nothing
            // picked means Failed, so no later step runs on a null element.
            m_element = EditComponent.selectModelComponent(m_UIDocument, true);
            if (m_element == null)
                return Result.Failed;
            return Result.Succeeded;
        }

        /// <summary>
        /// Gather Data from the model components
        /// </summary>
        protected override Result preprocess(ref string message)
        {
            if (m_element == null)
                return Result.Failed;

            // The component definition is stored on the element itself; null means the element
            // carries no component data, so a localized message is appended and the command fails.
            m_definition = AxisComponentCreator.deserialize(m_element);
            if (m_definition == null)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_COMPONENT_ERROR_NO_DATA");
                return Result.Failed;
            }

            // The default supplement is created before the axis check so that checkCurrentAxisData
            // can replace it with the supplement stored on the matching axis shape.
            m_axisSupplement = new SupplementaryAxisDefinition();
            m_axisData = m_definition.Segment.Axis;
            // Only an axis with a valid uid can be matched to a DirectShape in the document;
            // otherwise the axis stored in the component definition is used unchanged.
            if (m_axisData.uid != AxisModeler.InvalidId)
                m_axisData = this.checkCurrentAxisData(m_axisData);

            // Must run before the engine is built, because it fills m_relatedComponents and
            // m_dependentAxes, which the engine constructor takes.
            preprocessComponents();

            // A null result means the dialog was dismissed, or the configuration was not an
            // ElevationPointsCreatorData, so the as cast yielded null; either case is reported as
            // Cancelled rather than Failed.
            var settings = getEngineConfiguration() as ElevationPointsCreatorData;
            if (settings == null)
                return Result.Cancelled;

            m_engine = new ShopDrawingElevationEngine(m_UIDocument, settings, m_relatedComponents, m_dependentAxes);
            // Axis data is processed here, and section data afterwards in finalizePreprocess; a
            // failure in either stops the command before run.
            var b = m_engine.processAxisData();
            if (!b)
                return Result.Failed;

            return finalizePreprocess(ref message);
        }

        protected override void preprocessComponents()
        {
            // Without an element the component list is left empty, and m_dependentAxes is not
            // assigned.
            if (m_element == null)
            {
                m_relatedComponents = new List<RelatedComponent>();
                return;
            }

            var adaptiveFamilies = AxisComponentCreator.getAdaptiveFamilies(m_revitDocument, false);
            m_dependentAxes = AxisComponentCreator.CollectRelatedAxis(this.m_axisData, m_revitDocument);
            // Only entries flagged as dependent axes are passed on, reduced to their DependentAxis
            // objects; the full list stays in m_dependentAxes for the engine.
            var depAxis = m_dependentAxes.Where(ra => ra.IsDependentAxis).Select(ra => ra.DependentAxis).ToList();
            var relComponent = EditAxis.preprocessComponent(
                this.m_definition, 
                this.m_axisData,
                this.m_element as FamilyInstance,
                m_app,
                false,
                adaptiveFamilies,
                depAxis,
                null);

            // The command works on exactly one component, so the list holds just the result of
            // preprocessComponent.
            m_relatedComponents = new List<RelatedComponent>(1) { relComponent };
        }

        protected override void preprocessSubstructure()
        {
            // No substructure components take part in elevation points, so the list is
            // deliberately empty.
            this.m_relatedSubstructure = new List<RelatedSubstructureComponent>();
        }

        protected override Result finalizePreprocess(ref string message)
        {
            var b = m_engine.processSectionData();
            if (!b)
                return Result.Failed;

            return Result.Succeeded;
        }

        protected override string getReplayStorageKey()
        {
            return ElevationPointsGenerator.s_ElevationPointsGeneratorData;
        }

        /// <summary>
        /// Returns the station range from which placements are offered in the dialog. When the
        /// element has repeat data with at least two locations, the range spans the first and last
        /// location after sorting by station; otherwise it falls back to the segment's start and
        /// end stations. Example: repeat locations at stations 120, 40 and 80 sort to 40, 80, 120,
        /// giving the interval 40 to 120.
        /// </summary>
        private Interval getInterval()
        {
            var repeatData = StructuralComponentRepeater.ReadRepeatData(m_element);
            if (repeatData == null)
                return Interval.create(this.m_definition.Segment.start_placement.station, this.m_definition.Segment.end_placement.station);

            // Locations are synced to the current axis before sorting, so stations reflect the
            // refreshed axis data.
            repeatData.Locations.UpdateFromAxis(this.m_axisData);
            var allLocations = repeatData.Locations.PlacementIds.OrderBy(pl => pl.Value.Station).ToList();
            if (allLocations.Count < 2)
                return Interval.create(this.m_definition.Segment.start_placement.station, this.m_definition.Segment.end_placement.station);
                        
            return Interval.create(allLocations.First().Value.Station, allLocations.Last().Value.Station);
        }

        protected override ShopDrawingCreatorData getEngineConfiguration()
        {
            // When AQS.IsAQS is set, the settings stored by an earlier run are returned and no
            // dialog is shown.
            if (AQS.IsAQS)
            {
                return getReplayComponentCreatrorData();
            }

            var intrvl = getInterval();
            // Keeps placements whose station lies in the interval; grouping by uid collapses
            // duplicate uids to the first occurrence, so the dictionary key is unique.
            var locations = this.m_axisData.placements.Where(pl => intrvl.contains(pl.station)).GroupBy(pl => pl.uid).ToDictionary(
                pl => pl.First().uid,
                pl => new PlacementItem
                {
                    Axis = InfraExtension.getAxisName(m_axisData),
                    Name = pl.First().id,
                    Uid = pl.First().uid,
                    Station = pl.First().station,
                    Export = true,
                    IsSuplementary = false,
                }
            );

            var settings = new ElevationPointsCreatorData
            {
                Segment = this.m_definition.Segment,
                Axis = this.m_axisData,
                Data = this.m_axisSupplement,
                Stationing = new ShopDrawingStationing 
                { 
                    CreatePlacements = true, 
                    PlacementIds = locations,
                    Orientation = this.m_axisData.placements.Any()? 
                                    this.m_axisData.placements.First().default_orientation.GetValueOrDefault(PlacementOrientation.orthogonal): 
                                    PlacementOrientation.orthogonal,
                    ApplyRotations = false,
                },
                PointMapping = new List<CrossSectionPoint>(),
                CoordinateSystem = this.m_axisSupplement.CoordinateSystem,
                CreateElevationsTable = true,
                IncludeAxisElevation = true,
                CreateLateralOffsetTable = false,
                CreateSectionSketch = true,
            };

            // The profile of the single related component is handed to the dialog, or null when
            // there is no related component.
            var profile = m_relatedComponents.Any() ? m_relatedComponents.First().Profile : null;
            var elevationsWindow = new IxElevationPointsWindow(this.m_UIDocument, settings, profile);
            WindowHandle.setRevitAsOwner(elevationsWindow);
            var dialogResult = elevationsWindow.ShowDialog();
            // A closed or cancelled dialog yields null, which preprocess reports as Cancelled.
            if (!dialogResult.HasValue || !dialogResult.Value)
                return null;

            var data = elevationsWindow.getData();
            var userSettings = data.IxElevationPoints.RawData();

            // The user's choices are stored under the key from getReplayStorageKey, so a later AQS
            // run can return them without the dialog.
            setReplayComponentCreatrorData(userSettings);
            return userSettings;
        }

        protected override Result run(ref string message)
        {
            if (Engine == null)
                return Result.Failed;

            int numberOfRequiredParameters = Engine.getNumberOfrequiredParameters();
            // Guards the engine's point limit; the message names the maximum, and the result is
            // Cancelled, not Failed.
            if (numberOfRequiredParameters > ShopDrawingElevationEngine.MaxNumberOfPoints)
            {
                message += String.Format("{0} {1}", InfraResources.Instance.Provider.GetString("SIX_ELEVATION_POINTS_ERROR_MAX_NUMBER"), ShopDrawingElevationEngine.MaxNumberOfPoints);
                return Result.Cancelled;
            }

            // Each create call may return null; only non-null ids are kept, and the command fails
            // only when none of the three produced anything.
            m_createdViews = new List<ElementId>();
            var crossSectionViewId = Engine.createSchematicCrossSection();
            if (crossSectionViewId != null) m_createdViews.Add(crossSectionViewId);

            var elevationPointsTableId = Engine.createElevationPointsTable();
            if (elevationPointsTableId != null) m_createdViews.Add(elevationPointsTableId);

            var lateralOffsetTableId = Engine.createLateralOffsetTable();
             if (lateralOffsetTableId != null) m_createdViews.Add(lateralOffsetTableId);

            if (!m_createdViews.Any())
                return Result.Failed;
            
            return Result.Succeeded;
        }

        protected override void postprocess()
        {
            if (m_createdViews == null || !m_createdViews.Any())
                return;

            try
            {
                var currentView = m_UIDocument.ActiveView;
                Autodesk.Revit.DB.View targetView = null;
                // Walking the ids in reverse leaves the first created view that still exists as
                // targetView, which is the cross-section when it was created.
                foreach (var id in m_createdViews.Where(v => v != ElementId.InvalidElementId).Reverse())
                {
                    var newView = DBUtils.DocumentHelper.getElement<Autodesk.Revit.DB.View>(m_revitDocument, id);
                    if (newView != null)
                    {
                        m_UIDocument.ActiveView = newView;
                        targetView = newView;
                    }
                }

                // For a view that is not a drafting view, the previous active view is restored
                // first and the switch to the target is handed to executeInRevitContext with the
                // view id. The callback resolves the id again in the active document and does
                // nothing if the id is invalid or the view is missing.
                if (targetView != null && !(targetView is ViewDrafting))
                {
                    m_UIDocument.ActiveView = currentView;

                    Application.Instance.executeInRevitContext((a, b) => 
                    {
                        var id = b as ElementId;
                        if (id == null || id == ElementId.InvalidElementId) return;

                        var view = DBUtils.DocumentHelper.getElement<Autodesk.Revit.DB.View>(a.ActiveUIDocument.Document, id);
                        if (view == null) return;

                        a.ActiveUIDocument.ActiveView = view;
                    }, targetView.Id);
                }
            }
            catch (Exception ex)
            {
                // A failure while switching views is only logged; the created views stay in the
                // document.
                Application.Instance.logWarning("Cannot open created views: " + ex.Message);
            }
        }

        protected override void finalize()
        {
            // Releases the engine created in preprocess; m_engine may be null when an earlier step
            // stopped before it was built.
            if (m_engine != null)
                m_engine.Dispose();
        }
        #endregion

        #region Private Helpers
        /// <summary>
        /// Looks for the first DirectShape carrying this application's id and the axis geometry
        /// data id whose stored axis has the same uid. If one is found, its located axis data
        /// replaces the given axis, and its supplement replaces m_axisSupplement, defaulting to the
        /// document coordinate system when none is stored. Otherwise the given axis is returned
        /// unchanged.
        /// </summary>
        private brarerio.model.bridge.Axis checkCurrentAxisData(brarerio.model.bridge.Axis axis)
        {
            var shapes = Common.collectElements<DirectShape>(this.m_revitDocument);
            if (!shapes.Any())
                return axis;
        
            brarerio.model.bridge.Axis refAxisData = null;
            var refShape = shapes.FirstOrDefault(ds => 
            {
                if (ds.ApplicationId != BrareRio.Analysis.StructuralHelper.s_AppID || ds.ApplicationDataId != AxisFactory.GeoID)
                    return false;

                // refAxisData is overwritten for each candidate shape; because FirstOrDefault
                // stops at the first match, it holds the match's data whenever refShape is
                // non-null.
                refAxisData = AxisModeler.readAxisData(ds);
                if (refAxisData == null)
                    return false;

                return refAxisData.uid == axis.uid;
            });

            if (refShape == null || refAxisData == null)
                return axis;

            // Positions the axis data from the found shape before it is returned.
            AxisModeler.setLocation(refAxisData, refShape, null);
            this.m_axisSupplement = AxisModeler.readSupplementaryAxisData(refShape);
            if (this.m_axisSupplement == null)
            {
                this.m_axisSupplement = new SupplementaryAxisDefinition();
                this.m_axisSupplement.CoordinateSystem = CoordinateSystemType.Document;
            }

            return refAxisData;
        }
        #endregion
    }
}
