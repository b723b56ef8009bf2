/*
 * Creates station annotations in a plan view wherever grids the user picks cross the alignment.
 * Unless settings are replayed, getEngineConfiguration has the user pick grids and intersects each
 * one with the horizontal alignment curve. It turns each hit into a station and builds a
 * PlacementItem keyed by uid, which goes into the stationing settings that are stored for replay.
 * run then passes the picked grids (m_items) and the plan view to the engine, and finalize
 * disposes the engine. The alignment curves are built lazily from m_axisData and cached for the
 * lifetime of the command object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using static BrareRio.Analysis.Import.Dialogs.AlignmentOptions;
using BrareRio.Geometry;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.Infra.Dialogs;
using DBUtils = BrareRio.DBUtils;
using static BrareRio.ExternalCommandBase;
using BrareRio.DB;
using brarerio.model.bridge;

namespace BrareRio.Revit.Infra
{
    [Autodesk.Revit.Attributes.TransactionAttribute(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [HelpResource("https://docs.vendor.example/2020/en/bridge_modeler/cmdref/shop_drawings/grid_stations.html", "en", true)]
    [HelpResource("https://docs.vendor.example/2020/de/bridge_modeler/cmdref/shop_drawings/grid_stations.html", "de", false)]
    public class GridAnnotationGenerator : ShopDrawingCreator
    {
        #region Constructors
        #endregion

        #region Constants
        private const string s_ShopDrawingAxisAnnotationCreatorData = "BRARERIO_SIX_SHOPDRAWING_AXIS_ANNOTATION_DATA";
        #endregion

        #region Fields
        private Curve3d m_alignment;
        private Curve3d m_hcurve;
        #endregion

        #region Properties
        protected List<Grid> m_items;
        /// <summary>
        /// Null when the current view held in m_hView is not a plan view.
        /// </summary>
        protected ViewPlan TargetView { get { return m_hView as ViewPlan; } }
        #endregion

        #region Virtual Interface
        #endregion

        #region Overridables
        #endregion

        #region ShopDrawingCreator Implementation
        /// <summary>
        /// No extra section processing is needed for grid annotations, so preprocessing always ends
        /// successfully here.
        /// </summary>
        protected override Result finalizePreprocess(ref string message)
        {
            return Result.Succeeded;
        }
       
        protected override string getReplayStorageKey()
        {
            return GridAnnotationGenerator.s_ShopDrawingAxisAnnotationCreatorData;
        }

        /// <summary>
        /// Built on first access from the axis geometry and then cached; later changes to
        /// m_axisData are not reflected.
        /// </summary>
        protected Curve3d Axis
        {
            get
            {
                if (this.m_alignment == null)
                    this.m_alignment = InfraCurveFactory.computeSofGeoCurve(m_axisData.geometry);
                return m_alignment;
            }
        }

        protected Curve3d HAxis
        {
            get 
            {
                // With alignment data the plan-view curve is used without elevation; otherwise the
                // 3D axis curve is projected horizontally. Either way stations are measured along
                // the plan curve that the flattened grids intersect.
                if (this.m_hcurve == null)
                    m_hcurve = InfraCurveFactory.hasAlignmentData(m_axisData.geometry) ? InfraCurveFactory.computeSofGeoCurve(m_axisData.geometry.plan_view, (brarerio.model.bridge.ElevationView)null) : InfraCurveFactory.CreateHorizontalProjection(m_axisData.geometry.curve, 0.0, ParametrizationMode.HorizontalProjection);
                return m_hcurve; 
            }
        }

        protected override ShopDrawingCreatorData getEngineConfiguration()
        {
            if (AQS.IsAQS)
            {
                return getReplayComponentCreatrorData();
            }

            // Null when the pick was cancelled or empty, or when no horizontal axis could be
            // built; either case ends configuration with null.
            this.m_items = this.selectTargetItems();
            if (this.m_items == null || HAxis == null)
                return null;

            // An empty map means no picked grid crosses the alignment, so there is nothing to
            // annotate.
            var locations = mapGridsToAxis(m_items);
            if (!locations.Any())
            {
                Application.Instance.logWarning("No intersections found between placements an Axis");
                return null;
            }

            var stationing = new ShopDrawingStationing
            {
                CreatePlacements = true,
                PlacementIds = locations,
                Orientation = PlacementOrientation.radial,
                ApplyRotations = false,
                ConsiderInterpolationPoints = false,
                CreateEnvelope = false,
                Interpolation = false,
                StartStationIncrement = true, // defaults to the original Station Annotations and not shifted
            };

            var settings = new ShopDrawingCreatorData
            {
                Axis = m_axisData,
                Data = m_axisSupplement,
                Stationing = stationing
            };

            setReplayComponentCreatrorData(settings);
            return settings;
        }

        protected Dictionary<string, PlacementItem> mapGridsToAxis(List<Autodesk.Revit.DB.Grid> items)
        {
            // map the grids to placements
            Dictionary<string, PlacementItem> locations = new Dictionary<string, PlacementItem>();
            // The plan curve is converted to a geometry curve so it can be intersected with the
            // grid lines.
            var igsCurve = InfraCurveFactory.toGeoCurve(this.HAxis, true, 0.0001, 0.0005, false);
            var axisName = InfraExtension.getAxisName(m_axisData);

            foreach (var item in items)
            {
                var gridCurve = getGridCurve(item);
                // Only the first intersection is used; a grid crossing the alignment more than
                // once is annotated at one station.
                var intersections = igsCurve.intersect(gridCurve);
                if (intersections == null || !intersections.Any())
                    continue;

                var intersection = intersections.First();
                double newStation = 0.0, newDistance = 0.0;
                // The intersection point is projected back onto HAxis to get its station; a grid
                // whose projection fails is skipped.
                if (!this.HAxis.nearest(PointConverter.ToPoint(intersection.Item2), ref newStation, ref newDistance))
                    continue;

                // By default the grid becomes a supplementary placement identified by its
                // UniqueId.
                var location = new PlacementItem { Axis = axisName, Export = true, IsSuplementary = true, Station = newStation, Name = item.UniqueId, Uid = item.UniqueId };
                var data = ShopDrawingEngine.readStationData(item);
                // A grid that already carries station data for this axis, of type Grid and not
                // supplementary, is linked to the matching axis placement and takes over its id
                // and uid.
                if (data != null && data.AxisId == m_axisData.uid && data.TypeOfStation == ShopDrawingStationType.Grid && !data.IsSupplementary)
                {
                    var placement = m_axisData.placements.FirstOrDefault(t => ExtensionMethods.EqualityExtension.HasEqualId(t, data.Placement));
                    if (placement != null)
                    {
                        location.Name = placement.id;
                        location.Uid = placement.uid;
                        location.IsSuplementary = false;
                    }
                }

                // Keyed by Uid, so when two grids map to the same placement the later grid
                // replaces the earlier one.
                locations[location.Uid] = location;
            }

            return locations;
        }

        
        private Autodesk.Revit.DB.Curve getGridCurve(Autodesk.Revit.DB.Grid grid)
        {
            var curve = grid.Curve;
            var start = curve.GetEndPoint(0);
            // Grids already at elevation zero, within 0.0001, are returned unchanged.
            if (BrareRio.Utils.Math.isEqual(start.Z, 0.0, 0.0001))
                return curve;

            // a annotation should always be show relative to a project coordinate system
            // but a grid is relative to the level it belongs to
            // therefore we has to move it - best in the plan view relevant

            var transform = Autodesk.Revit.DB.Transform.CreateTranslation(Autodesk.Revit.DB.XYZ.BasisZ * (-start.Z));
            return curve.CreateTransformed(transform);
        }

        private List<Grid> selectTargetItems()
        {
            var filter = new InfraExtension.GeneralElementSelectionFilter<Autodesk.Revit.DB.Grid>();

            IList<Reference> references;
            try
            {
                // Only grids can be picked, because of the selection filter; the pick throws when
                // the user cancels, and any exception is treated as no selection.
                references = m_UIDocument.Selection.PickObjects(ObjectType.Element, filter, InfraResources.Instance.Provider.GetString("SIX_GRID_SELECT"));
            }
            catch (Exception)
            {
                return null;
            }
            
            if (!references.Any())
                return null;

            // Resolves each picked reference to its Grid element in the document.
            return references.Select(rf => DBUtils.DocumentHelper.getElement<Grid>(m_revitDocument, rf)).ToList();
        }

       
        #region Overridables
        protected override Result run(ref string message)
        {
            if (m_engine == null)
                return Result.Failed;

            // Annotations are placed in TargetView for the grids picked during configuration; a
            // null or empty id list counts as failure.
            var ids = m_engine.createGridStationAnnotations(TargetView, this.m_items);
            if (ids == null || !ids.Any())
                return Result.Failed;

            return Result.Succeeded;
        }
        #endregion
        protected override void finalize()
        {
            // Releases the engine, which may be null when preprocessing ended early.
            if (m_engine != null)
                m_engine.Dispose();
        }
        #endregion
    }
}
