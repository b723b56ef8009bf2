/*
 * Commands that create bridge shop-drawing output in Revit for one selected model axis: the
 * section command builds section views and an axis annotation view, and the grid command builds
 * placement grids and an axis grid. select stores the picked axis element in m_element. preprocess
 * reads that element's axis data, collects the adaptive components and substructure instances tied
 * to it, and gets a configuration from a dialog or, in AQS mode, from journal replay data. It then
 * builds the ShopDrawingEngine that run uses, so run relies on preprocess having succeeded.
 * finalize disposes the engine.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.DB;
using BrareRio.Revit;
using BrareRio.Revit.Infra;
using System;
using System.Collections.Generic;
using brarerio.model.bridge;
using static BrareRio.Analysis.Import.Dialogs.AlignmentOptions;
using BrareRio.DBUtils;
using BrareRio.Revit.Infra.Dialogs;
using System.Linq;
using BrareRio.Revit.ExtensionMethods;
using static BrareRio.ExternalCommandBase;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Base for both commands; subclasses supply finalizePreprocess, run and optionally a different
    /// dialog and replay key.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public abstract class ShopDrawingCreator : InfraExtraCommand
    {
        // context
        protected brarerio.model.bridge.Axis m_axisData;
        /// <summary>
        /// Supplementary axis settings; preprocess falls back to a right-handed coordinate system
        /// when the element stores none.
        /// </summary>
        protected SupplementaryAxisDefinition m_axisSupplement;
        /// <summary>
        /// Adaptive components whose serialized segment axis has the same uid as the selected axis.
        /// </summary>
        protected List<RelatedComponent> m_relatedComponents;
        /// <summary>
        /// Substructure instances paired with the axis placement whose id matches theirs.
        /// </summary>
        protected List<RelatedSubstructureComponent> m_relatedSubstructure;
        /// <summary>
        /// Assigned only on the path of preprocessComponents that finds adaptive instances.
        /// </summary>
        protected List<ReferencedAxis> m_dependentAxes;

        // local
        protected ShopDrawingEngine m_engine;

        /// <summary>
        /// Views that postprocess activates; only SectionGenerator fills it.
        /// </summary>
        protected List<ElementId> m_createdViews;

        protected const int c_delay_view_opened = 250;

        /// <summary>
        /// A null selection ends the command as Failed with no message.
        /// </summary>
        protected override Result select(ref string message)
        {
            m_element = AxisModeler.selectModelAxis(m_UIDocument);
            if (m_element == null)
            {
                return Result.Failed;
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// Runs as the last step of preprocess, after the engine has processed the axis data; its
        /// result becomes the result of preprocess.
        /// </summary>
        abstract protected Result finalizePreprocess(ref string message);

        private const string s_ShopDrawingCreatorData = "BRARERIO_SIX_SHOPDRAWING_CREATOR_DATA";

        /// <summary>
        /// The steps run in order: the engine constructor takes the component, substructure and
        /// dependent-axis lists, so both collection methods must run before it is created.
        /// </summary>
        protected override Result preprocess(ref string message)
        {
            if (m_element == null)
            {
                return Result.Failed;
            }

            var axis = AxisModeler.readAxisData(m_element);
            if (axis == null)
            {
                // The localized text is appended, so any text already in message is kept.
                message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA");
                return Result.Failed;
            }
            AxisModeler.setLocation(axis, m_element);
            m_axisData = axis;
            m_axisSupplement = AxisModeler.readSupplementaryAxisData(m_element) ?? new SupplementaryAxisDefinition
            {
                CoordinateSystem = CoordinateSystemType.Right
            };

            preprocessComponents();

            preprocessSubstructure();

            var cfg = getEngineConfiguration();
            if (cfg == null)
            {
                // A null configuration means the dialog was dismissed or no replay data was found,
                // which is reported as Cancelled rather than Failed.
                return Result.Cancelled;
            }
            m_engine = new ShopDrawingEngine(m_revitDocument, cfg, m_relatedComponents, m_relatedSubstructure, m_dependentAxes);
            if (!m_engine.processAxisData())
            {
                return Result.Failed;
            }
            return finalizePreprocess(ref message);
        }

        protected virtual void preprocessComponents()
        {
            // The empty check returns before the family lookup and the related-axis collection
            // run.
            var components = m_revitDocument.getAdaptiveFamilyInstances(0, null);
            if (!components.Any())
            {
                m_relatedComponents = new List<RelatedComponent>();
                return;
            }
            var allAdaptive = AxisComponentCreator.getAdaptiveFamilies(m_revitDocument, false);

            // Instances with no readable definition, or one that belongs to another axis, map to
            // null and are removed by the Where that follows.
            var resultComponents = components.Select(it =>
            {
                var definition = AxisComponentCreator.deserialize(it);
                if (definition == null || definition.Segment.Axis.uid != m_axisData.uid)
                {
                    return null;
                }
                return EditAxis.preprocessComponent(definition, m_axisData, it, m_app, false, allAdaptive);
            }).Where(it => it != null).ToList();
            m_relatedComponents = resultComponents ?? new List<RelatedComponent>();

            // Gathers axes that reference the current axis, which the engine receives with the
            // component lists.
            m_dependentAxes = AxisComponentCreator.CollectRelatedAxis(m_axisData, m_revitDocument);
        }

        protected virtual void preprocessSubstructure()
        {
            // This first query only decides whether any adaptive instances exist; the instances
            // actually examined come from the second query with different arguments.
            var substructures = m_revitDocument.getAdaptiveFamilyInstances(0, null);
            if (!substructures.Any() )
            {
                m_relatedSubstructure = new List<RelatedSubstructureComponent>();
                return;
            }
            var support = m_revitDocument.getAdaptiveFamilyInstances(1, (n, maxN) => n >= 0 && n <= maxN);
            // Each instance is deserialized against the current axis and kept only when the axis
            // has a placement whose id equals the stored id. An instance whose id matches no
            // placement is dropped, not reported.
            var resultSubstructures = support.Select(it =>
            {
                var data = SubstructureManager.deserialize(it, m_axisData);
                if (data == null)
                {
                    return null;
                }
                var pl = m_axisData.placements.FirstOrDefault(t => t.HasEqualId(data.Id));
                if (pl == null)
                {
                    return null;
                }
                return new RelatedSubstructureComponent
                {
                    Definition = data,
                    Instance = it,
                    Placement = pl
                };
            }).Where(it => it != null).ToList();
            m_relatedSubstructure = resultSubstructures ?? new List<RelatedSubstructureComponent>();
        }

        /// <summary>
        /// Key under which the dialog result is written to and read from the journal; GridGenerator
        /// overrides it so the two commands keep separate replay entries.
        /// </summary>
        protected virtual string getReplayStorageKey()
        {
            return s_ShopDrawingCreatorData;
        }

        protected ShopDrawingCreatorData getReplayComponentCreatrorData()
        {
            // Without journal data there is nothing to replay, and the null makes preprocess
            // return Cancelled.
            if (!RevitJournalData.Any())
            {
                return null;
            }

            var replayData = AqsUtils.getReplayData<ShopDrawingCreatorSerializableData>(this, getReplayStorageKey());
            if (replayData == null)
            {
                return null;
            }

            // The stored data is rebuilt against the axis read in this session, not against an
            // axis saved with it.
            var res = replayData.toShopDrawingCreatorData(m_axisData);
            return res;
        }

        protected void setReplayComponentCreatrorData(ShopDrawingCreatorData def)
        {
            AqsUtils.writeReplayDataToJournal(this, getReplayStorageKey(), def.asSerializable());
        }


        /// <summary>
        /// In AQS mode the dialog is skipped and the configuration is taken from replay data;
        /// otherwise the user's choice is shown in a dialog and then recorded for replay.
        /// </summary>
        protected virtual ShopDrawingCreatorData getEngineConfiguration()
        {
            if (AQS.IsAQS)
            {
                return getReplayComponentCreatrorData();
            }
            // Grouping by uid keeps ToDictionary from throwing on duplicate uids: placements A
            // (uid 1), B (uid 1) and C (uid 2) give two items, keyed 1 from A and 2 from C. Every
            // item starts with Export set to true.
            var ixPlacementItems = m_axisData.placements.GroupBy(pl => { return pl.uid; }).ToDictionary(pl => { return pl.First().uid; }, pl =>
                new PlacementItem
                {
                    Axis = InfraExtension.getAxisName(m_axisData),
                    Name = pl.First().id,
                    Uid = pl.First().uid,
                    Station = pl.First().station,
                    Export = true,
                    IsSuplementary = false
                });

            // The initial orientation is the first placement's default_orientation; it falls back
            // to Normal when there are no placements or that value is null.
            var window = new IxCreateViewsWindow(m_UIDocument, new ShopDrawingCreatorData()
            {
                Axis = m_axisData,
                Data = m_axisSupplement,
                Stationing = new ShopDrawingStationing()
                {
                    CreatePlacements = true,
                    PlacementIds = ixPlacementItems,
                    Orientation = (m_axisData.placements.Any() ? m_axisData.placements.First().default_orientation : PlacementOrientation.Normal) ?? PlacementOrientation.Normal,
                    ApplyRotations = false
                }
            });
            WindowHandle.setRevitAsOwner(window);
            var result = window.ShowDialog();
            // A null or false dialog result is treated as cancel.
            if (result == null || result.Value == false)
            {
                return null;
            }
            var ixData = window.getData();

            var res = new ShopDrawingCreatorData
            {
                Axis = m_axisData,
                Data = m_axisSupplement,
                Stationing = ixData.RawData()
            };
            // The values the user confirmed are written to the journal so a replay can rebuild the
            // same configuration.
            setReplayComponentCreatrorData(res);
            return res;
        }
        
    }

    [Transaction(TransactionMode.Manual)]
    [HelpResource("https://www.vendor.example/documentation/2020/en/bridge_modeler/cmdref/shop_drawings/sections.html", "en", true, HelpResourceAttribute.HelpResourceType.Command)]
    [HelpResource("https://www.vendor.example/documentation/2020/de/bridge_modeler/cmdref/shop_drawings/sections.html", "de", false, HelpResourceAttribute.HelpResourceType.Command)]
    public class SectionGenerator : ShopDrawingCreator
    {
        /// <summary>
        /// Section output needs a second processing pass on top of processAxisData; a false result
        /// fails the preprocess step.
        /// </summary>
        protected override Result finalizePreprocess(ref string message)
        {
            if (!m_engine.processSectionData())
            {
                return Result.Failed;
            }
            return Result.Succeeded;
        }

        protected override Result run(ref string message)
        {
            if (m_axisData == null)
            {
                return Result.Failed;
            }

            m_createdViews = new List<ElementId>();

            // The selected axis element is hidden in each created section view that resolves to a
            // View.
            var views = m_engine.createSectionsAndAssociatedDetailItmes();
            if (views != null)
            {
                foreach (var viewId in views)
                {
                    var view = m_revitDocument.getElement<View>(viewId);
                    if (view != null)
                    {
                        view.HideElements(new List<ElementId>(1) { m_element.Id });
                    }
                }
            }

            // If m_element is not a DirectShape, the cast passes null to the engine.
            var annotationView = m_engine.createAxisAnnotations(m_element as DirectShape, null, true);
            if (annotationView != null)
            {
                if (views == null)
                {
                    views = new List<ElementId>();
                }
                // The annotation id is counted toward success even when invalid, but only a valid
                // id is queued for opening in postprocess.
                views.Add(annotationView);
                if (annotationView != ElementId.InvalidElementId)
                {
                    m_createdViews.Add(annotationView);
                }
            }

            // Fails only when neither sections nor an annotation view were produced.
            if (views == null || !views.Any())
            {
                return Result.Failed;
            }
            return Result.Succeeded;
        }

        protected override void postprocess()
        {
            if (m_createdViews == null || !m_createdViews.Any())
            {
                return;
            }

            try
            {
                // Views are activated one after another, so the last valid one stays the active
                // view.
                foreach (var viewId in m_createdViews.Where(v => v != ElementId.InvalidElementId))
                {
                    var view = m_revitDocument.getElement<View>(viewId);
                    if (view != null)
                    {
                        m_UIDocument.ActiveView = view;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure to open views is logged as a warning and does not change the command
                // result.
                BrareRio.Application.Instance.logWarning("Cannot open created views: " + ex.Message);
            }
        }

        protected override void finalize()
        {
            // The null check covers runs where preprocess stopped before the engine was created.
            if (m_engine != null)
            {
                m_engine.Dispose();
            }
        }
    }

    [Transaction(TransactionMode.Manual)]
    [HelpResource("https://www.vendor.example/documentation/2020/en/bridge_modeler/cmdref/shop_drawings/grids.html", "en", true, HelpResourceAttribute.HelpResourceType.Command)]
    [HelpResource("https://www.vendor.example/documentation/2020/de/bridge_modeler/cmdref/shop_drawings/grids.html", "de", false, HelpResourceAttribute.HelpResourceType.Command)]
    public class GridGenerator : ShopDrawingCreator
    {
        /// <summary>
        /// Grids need no step beyond processAxisData.
        /// </summary>
        protected override Result finalizePreprocess(ref string message)
        {
            return Result.Succeeded;
        }

        private const string s_ShopDrawingGridCreatorData = "BRARERIO_SIX_SHOPDRAWING_GRID_CREATOR_DATA";

        protected override string getReplayStorageKey()
        {
            return s_ShopDrawingGridCreatorData;
        }

        /// <summary>
        /// Same flow as the base configuration, but it shows the grid dialog and leaves
        /// ApplyRotations at its default.
        /// </summary>
        protected override ShopDrawingCreatorData getEngineConfiguration()
        {
            if (AQS.IsAQS)
            {
                return getReplayComponentCreatrorData();
            }
            var ixPlacementItems = m_axisData.placements.GroupBy(pl => { return pl.uid; }).ToDictionary(pl => { return pl.First().uid; }, pl =>
                new PlacementItem
                {
                    Axis = InfraExtension.getAxisName(m_axisData),
                    Name = pl.First().id,
                    Uid = pl.First().uid,
                    Station = pl.First().station,
                    Export = true,
                    IsSuplementary = false
                });

            var window = new IxCreateGridsWindow(m_UIDocument, new ShopDrawingCreatorData()
            {
                Axis = m_axisData,
                Data = m_axisSupplement,
                Stationing = new ShopDrawingStationing()
                {
                    CreatePlacements = true,
                    PlacementIds = ixPlacementItems,
                    Orientation = (m_axisData.placements.Any() ? m_axisData.placements.First().default_orientation : PlacementOrientation.Normal) ?? PlacementOrientation.Normal
                }
            });
            WindowHandle.setRevitAsOwner(window);
            var result = window.ShowDialog();
            if (result == null || result.Value == false)
            {
                return null;
            }
            var ixData = window.getData();

            var res = new ShopDrawingCreatorData
            {
                Axis = m_axisData,
                Data = m_axisSupplement,
                Stationing = ixData.RawData()
            };
            setReplayComponentCreatrorData(res);
            return res;
        }

        protected override Result run(ref string message)
        {
            if (m_axisData == null)
            {
                return Result.Failed;
            }

            // The axis grid is appended to the placement grids; the command fails only when
            // neither produced anything.
            var grids = m_engine.createPlacmentGrids();
            var axisGrid = m_engine.createAxisGrid();
            if (axisGrid != null)
            {
                if (grids == null)
                {
                    grids = new List<ElementId>();
                }
                grids.Add(axisGrid);
            }
            if (grids == null || !grids.Any())
            {
                return Result.Failed;
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// The null check covers runs where preprocess ended before the engine was built.
        /// </summary>
        protected override void finalize()
        {
            if (m_engine != null)
            {
                m_engine.Dispose();
            }
        }
    }
}
