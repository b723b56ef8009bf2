/*
 * Creates a girder system along a model axis that the user picks in Revit, and finds the families
 * that can act as girder references. select stores the picked axis. getAdaptiveFamilyData builds
 * or updates a GirderSystemDefinition with the axis placements, the related spans and a family
 * symbol, shows the dialog and writes the confirmed definition to the journal. Under AQS,
 * getReplayGirderCreatrorData reads that journaled definition back instead of asking the user. run
 * hands creation to m_girderSystem. getGirderReferenceFamilies keeps only the adaptive families
 * whose geometry carries a curve styled as the girder reference, and adds the default families.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Bond;
using static BrareRio.ExternalCommandBase;
using brarerio.model.bridge;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.Infra.Dialogs;
using BrareRio.Utils;
using System.Windows;
using BrareRio.DBUtils;
using BrareRio.Revit.ExtensionMethods;
using static BrareRio.Analysis.Import.Dialogs.AlignmentOptions;

namespace BrareRio.Revit.Infra
{
    #region Documentation

    [HelpResource("https://docs.example/documentation/2020/en/bridge_modeler/cmdref/create/girder_system.html", "en", true)]
    [HelpResource("https://docs.example/documentation/2020/de/bridge_modeler/cmdref/create/girder_system.html", "de", false)]

    #endregion

    [Transaction(TransactionMode.Manual)]
    public abstract class GirderSystemCreator : AxisComponentCreator
    {
        #region Private Fields

        /// <summary>
        /// The journal key that setReplayGriderCreatrorData writes under and
        /// getReplayGirderCreatrorData reads from, returned through getReplayStorageKey.
        /// </summary>
        private const string s_GriderSystemCreatorData = "BRARERIO_SIX_GIRDER_SYSTEM_CREATOR_DATA";

        #endregion Private Fields

        #region Protected Fields

        /// <summary>
        /// Does the actual element creation in run, and run fails while it is null.
        /// </summary>
        protected GirderSystem m_girderSystem;

        /// <summary>
        /// Span items whose GirderSystem definitions are re-linked to the current axis placements
        /// and replace the definition's spans, in both the replay path and the interactive path.
        /// </summary>
        protected List<RelatedSpanItem> m_relatedElements;

        #endregion Protected Fields

        #region Protected Properties

        /// <summary>
        /// The explicit cast throws InvalidCastException if m_componentData holds another
        /// definition type, and null comes back when no component data is set.
        /// </summary>
        protected GirderSystemDefinition SystemDefinition
        {
            get
            {
                if (m_componentData != null)
                    return (GirderSystemDefinition)m_componentData;
                return null;
            }
        }

        #endregion Protected Properties

        #region Protected Methods

        /// <summary>
        /// All three of axis data, component data and girder system must be set. A null id
        /// collection from CreateGirderSystem means failure, but an empty collection still counts
        /// as success.
        /// </summary>
        protected override Result run(ref string message)
        {
            if (m_axisData == null || m_componentData == null || m_girderSystem == null)
                return Result.Failed;

            var elementIds = m_girderSystem.CreateGirderSystem();

            if (elementIds == null)
                return Result.Failed;

            return Result.Succeeded;
        }

        protected override Result select(ref string message)
        {
            // Nothing picked, including a cancelled pick, leaves m_element null and makes the
            // command fail.
            m_element = getTargetElement();
            if (m_element == null)
                return Result.Failed;

            return Result.Succeeded;
        }

        protected override Element getTargetElement()
        {
            Element ele = AxisModeler.selectModelAxis(m_UIDocument);
            if (ele == null)
                return null;
            return ele;
        }

        protected override ChangeType getChangeType()
        {
            // The flags are combined so the change is reported as a created component of the
            // girder system kind.
            return ChangeType.Component | ChangeType.Create | ChangeType.GirderSystem;
        }

        protected override string getReplayStorageKey()
        {
            return s_GriderSystemCreatorData;
        }

        /// <summary>
        /// Returns null when there is no journal data, no families or no stored definition.
        /// Otherwise it rebuilds the definition, binds its family symbol, swaps in the current axis
        /// placements, re-links the spans and names the definition if it has no name. It then reads
        /// the result through a dialog that is constructed but never shown.
        /// </summary>
        protected GirderSystemCreatorData getReplayGirderCreatrorData(List<Family> families)
        {
            if (RevitJournalData.Any() == false || families == null || families.Any() == false)
                return null;

            var defData = AqsUtils.getReplayData<GirderSystemSerializableDefinition>(this, getReplayStorageKey());
            if (defData == null)
                return null;

            GirderSystemDefinition def = defData.toDefinition();
            InfraExtension.setFamilySymbol(def, families);

            // Placements are grouped by uid so that each uid gives one item built from its first
            // occurrence. For uids A, A, B the dictionary holds two entries, A and B, and
            // ToDictionary does not throw on the repeated key.
            def.Locations.PlacementIds = m_axisData.placements.GroupBy(pl => pl.uid)
                .ToDictionary<IGrouping<String, Placement>, String, PlacementItem>(pl => pl.First().uid, pl => new PlacementItem
                {
                    Axis = InfraExtension.getAxisName(m_axisData),
                    Name = pl.First().id,
                    Uid = pl.First().uid,
                    Station = pl.First().station,
                    Export = true,
                    IsSuplementary = false
                });

            if (m_relatedElements != null && m_relatedElements.Any())
            {
                // Existing spans are cleared only when related elements exist. Only spans whose
                // start and end placement ids both match a placement of this axis are added back.
                def.Spans.Clear();
                foreach (RelatedSpanItem element in m_relatedElements)
                {
                    if (element.Definition.Type == SpanType.GirderSystem &&
                        def.Locations.PlacementIds.Any(pl => element.Definition.PlacementIdAtStart.HasEqualId(pl.Value)) &&
                        def.Locations.PlacementIds.Any(pl => element.Definition.PlacementIdAtEnd.HasEqualId(pl.Value)))
                    {
                        PlacementItem hori = def.Locations.PlacementIds
                              .First(pl => element.Definition.PlacementIdAtStart.HasEqualId(pl.Value)).Value;
                        PlacementItem vert = def.Locations.PlacementIds
                            .First(pl => element.Definition.PlacementIdAtEnd.HasEqualId(pl.Value)).Value;
                        // The ids are rebuilt from the matching current placement items and the
                        // stations are copied from them, so the span follows the axis's present
                        // stations.
                        element.Definition.PlacementIdAtStart = new PlacementId(hori);
                        element.Definition.PlacementIdAtEnd = new PlacementId(vert);
                        element.Definition.StationAtStart = hori.Station;
                        element.Definition.StationAtEnd = vert.Station;

                        def.Spans.Add(element.Definition);
                    }
                }
            }

            // A name is generated from the decoded axis id only when the stored name is null or
            // empty.
            if (String.IsNullOrEmpty(def.Name))
                def.Name = InfraExtension.getNewGirderSystemName(m_revitDocument, InfraExtension.decodeAxisId(m_axisData.id));

            var dlg = new IxGirderSystemWindow(m_UIDocument, m_axisData, InfraExtension.getFamilySymbols(families, false), m_isDependentAxis, def, m_relatedAxisIds);
            return dlg.getData().IxComponent;
        }

        protected void setReplayGriderCreatrorData(GirderSystemDefinition def)
        {
            // Writes the definition in serializable form under the same key the replay path reads,
            // so a later replay can restore exactly what the user confirmed.
            AqsUtils.writeReplayDataToJournal(this, getReplayStorageKey(), def.asSerializable());
        }

        /// <summary>
        /// Under AQS the work goes to the replay path. Without a def, a default is built: the first
        /// family symbol, a fixed number of two items with 2.5 m distance converted to feet, a new
        /// Guid id and a generated name. With a def, its symbol is kept if it is found among
        /// fmSymbols and replaced by the first symbol otherwise. The method returns null on cancel,
        /// and otherwise prunes the related axes and journals the result.
        /// </summary>
        protected virtual GirderSystemCreatorData getAdaptiveFamilyData(List<Family> families, GirderSystemDefinition def = null)
        {
            if (AQS.IsAQS)
                return getReplayGirderCreatrorData(families);

            // The First() calls below need at least one symbol, and they throw
            // InvalidOperationException when the families yield none.
            List<FamilySymbol> fmSymbols = InfraExtension.getFamilySymbols(families, false);

            var placementIds = m_axisData.placements.GroupBy(pl => pl.uid)
                .ToDictionary<IGrouping<String, Placement>, String, PlacementItem>(pl => pl.First().uid, pl =>
                    new PlacementItem
                    {
                        Axis = InfraExtension.getAxisName(m_axisData),
                        Name = pl.First().id,
                        Uid = pl.First().uid,
                        Station = pl.First().station,
                        Export = true,
                        IsSuplementary = false
                    });

            if (def == null)
            {
                def = new GirderSystemDefinition
                {
                    Locations = new ComponentLocationData
                    {
                        Axis = m_axisData,
                        CreatePlacements = true,
                        PlacementIds = placementIds,
                        Orientation = m_axisData.placements.Any() ?
                            m_axisData.placements.First().default_orientation ?? PlacementOrientation.Horizontal : PlacementOrientation.Horizontal,
                        ApplyRotations = false,
                        Layout = new DistributionRule
                        {
                            Distance = 2.5.m2ft(),
                            LayoutRule = SpacingRuleLayout.FixedNumber,
                            NumberOfItems = 2
                        }
                    },
                    CrossSectionMode = CrossSectionTransformationMode.Udeformed,
                    DependentAxis = m_dependentAxis,
                    Id = Guid.NewGuid().ToString(),
                    MaterialId = -1, // default
                    MaxDistance = 1.0,
                    Segment = new BridgeSegment
                    {
                        Axis = m_axisData,
                        Parameters = new List<SectionParameter>()
                    },
                    VerticalSections = m_axisData.placements.FirstOrDefault(pl => pl.default_orientation.HasValue)?.default_orientation == PlacementOrientation.Horizontal,
                    ProfileName = fmSymbols.First().FamilyName,
                    SymbolName = fmSymbols.First().Name,
                    SymbolId = fmSymbols.First().Id.IntegerValue,
                    Name = InfraExtension.getNewGirderSystemName(m_revitDocument, InfraExtension.decodeAxisId(m_axisData.id))
                };
            }
            else
            {
                // A symbol that can't be found in the current families makes the definition fall
                // back to the first available symbol, so the dialog always has a valid selection.
                var fm = InfraExtension.getFamilySymbol(def, fmSymbols);
                if (fm == null)
                {
                    def.ProfileName = fmSymbols.First().FamilyName;
                    def.SymbolName = fmSymbols.First().Name;
                    def.SymbolId = fmSymbols.First().Id.IntegerValue;
                }
                // Placements are always replaced by the current axis's placements, even when the
                // supplied def already had its own.
                def.Locations.PlacementIds = placementIds;

                if (m_relatedElements != null && m_relatedElements.Any())
                {
                    def.Spans.Clear();
                    foreach (RelatedSpanItem element in m_relatedElements)
                    {
                        if (element.Definition.Type == SpanType.GirderSystem &&
                            placementIds.Any(pl => element.Definition.PlacementIdAtStart.HasEqualId(pl.Value)) &&
                            placementIds.Any(pl => element.Definition.PlacementIdAtEnd.HasEqualId(pl.Value)))
                        {
                            PlacementItem hori = placementIds.First(pl => element.Definition.PlacementIdAtStart.HasEqualId(pl.Value)).Value;
                            PlacementItem vert = placementIds.First(pl => element.Definition.PlacementIdAtEnd.HasEqualId(pl.Value)).Value;
                            element.Definition.PlacementIdAtStart = new PlacementId(hori);
                            element.Definition.PlacementIdAtEnd = new PlacementId(vert);
                            element.Definition.StationAtStart = hori.Station;
                            element.Definition.StationAtEnd = vert.Station;

                            def.Spans.Add(element.Definition);
                        }
                    }
                }

                if (String.IsNullOrEmpty(def.Name))
                    def.Name = InfraExtension.getNewGirderSystemName(m_revitDocument, InfraExtension.decodeAxisId(m_axisData.id));
            }

            var dlg = new IxGirderSystemWindow(m_UIDocument, m_axisData, fmSymbols, m_isDependentAxis, def, m_relatedAxisIds);
            WindowHandle.setRevitAsOwner(dlg);

            // ShowDialog returns false or null when the window is closed without confirming, and
            // both cases abort with null.
            bool? dialogResult = dlg.ShowDialog();
            if (dialogResult == null || dialogResult == false)
                return null;

            GirderSystemCreatorData result = dlg.getData().IxComponent;
            var ixDef = result.RawData();
            // Keeps the dependent axes plus the axes referenced as axis_id by a polynomial section
            // parameter. Take related axes X (dependent), Y and Z, where only Y has a polynomial
            // parameter: X and Y are kept and Z is dropped.
            if (m_relatedAxisIds.Any())
            {
                var related = ixDef.Segment.Parameters.Where(p => p.type == ParameterVariation.Polynomial).Select(p => p.axis_id).ToList();
                m_relatedAxisIds = m_relatedAxisIds.Where(ra => ra.IsDependentAxis || related.Contains(ra.Id)).ToList();
            }
            
            // The definition is journaled after the dialog is confirmed, so a replay reproduces
            // the confirmed settings rather than the defaults.
            setReplayGriderCreatrorData(ixDef);
            return result;
        }

        #endregion Protected Methods

        #region Public Methods

        /// <summary>
        /// Accepts n from 1 to maxN inclusive. With maxN 1, as passed below, n = 1 passes and 0 or
        /// 2 fail.
        /// </summary>
        public static readonly Func<int, int, bool> s_selectionRule = (int n, int maxN) => n > 0 && n <= maxN;

        /// <summary>
        /// With loadDefault false it returns the unfiltered adaptive families. Without a girder
        /// reference category it only adds the default families. Otherwise each family is probed
        /// for a girder reference curve before the defaults are merged in.
        /// </summary>
        public static List<Family> getGirderReferenceFamilies(Document rvtDoc, bool loadDefault = true)
        {
            List<Family> fms = InfraExtension.getAdaptiveFamilies(rvtDoc, 1, s_selectionRule);

            if (loadDefault == false)
                return fms;

            //filter exported families
            CategoryManager catMng = new CategoryManager(rvtDoc);
            var cat = catMng.GetCategory(FamilyComponentPart.GirderReference);
            if (cat == null)
            {
                List<string> fmsNames2 = InfraExtension.getGirderReferenceFamilies();
                if (fmsNames2 == null)
                    return fms;

                return getDefaultFamilies(rvtDoc, fms, fmsNames2);
            }

            // IncludeNonVisibleObjects lets reference curves that aren't visible still be
            // collected and checked.
            var op = new Options { ComputeReferences = false, IncludeNonVisibleObjects = true };

            // exclude substructure, parapets and railings by default
            var nonrelevant = InfraExtension.getSubstructureFamilyName()
                .Concat(InfraExtension.getParapetFamilyName())
                .Concat(InfraExtension.getRailingFamilyNames())
                .Select(fm => System.IO.Path.GetFileNameWithoutExtension(fm)).ToList();

            // Each family is probed by placing a temporary adaptive instance inside a transaction
            // that is rolled back, so the document ends unchanged. The family is kept if any
            // collected curve's graphics style is named BrareRio_Girder_Reference.
            fms = fms.Where(fm =>
            {
                if (nonrelevant.Contains(fm.Name))
                    return false;

                List<string> fmNames;
                using (InfraImportTransaction trans = new InfraImportTransaction(rvtDoc, "CheckCategory"))
                {
                    trans.Start();
                    FamilySymbol fmSymbol = fm.getFamilySymbol(true);
                    FamilyInstance fmIns = AdaptiveComponentInstanceUtils.CreateAdaptiveComponentInstance(rvtDoc, fmSymbol);

                    CurveCollector col = new CurveCollector()
                    {
                        UseInstanceGeometry = true
                    };

                    // Cast<Curve> throws InvalidCastException if the collector returns any
                    // non-curve object.
                    List<Curve> curves = col.collectGeometryObjects(fmIns.get_Geometry(op)).Cast<Curve>().ToList();

                    fmNames = curves.Select(cv =>
                    {
                        GraphicsStyle gs = rvtDoc.getElement<GraphicsStyle>(cv.GraphicsStyleId);
                        return gs.Name;
                    }).ToList();

                    trans.RollBack();
                }

                return fmNames.Any(name => name == "BrareRio_Girder_Reference");
            }).ToList();

            var fmsNames = InfraExtension.getGirderReferenceFamilies();
            if (fmsNames == null)
                return fms;

            // The default families are resolved against the filtered list before that list is
            // merged or rebuilt below.
            List<Family> dfm = getDefaultFamilies(rvtDoc, fms, fmsNames);

            // update fm list to loaded version
            if (fms.Any(fm => fm.IsValidObject == false))
            {
                // If any Family object has become invalid, the whole list is collected again and
                // re-filtered with the same probe, and dfm is not appended. When all remain valid,
                // the defaults are appended to the filtered list.
                fms = InfraExtension.getAdaptiveFamilies(rvtDoc, 1, s_selectionRule).Where(fm =>
                {
                    if (nonrelevant.Contains(fm.Name))
                        return false;

                    List<string> fmNames;
                    using (InfraImportTransaction trans = new InfraImportTransaction(rvtDoc, "CheckCategory"))
                    {
                        trans.Start();
                        FamilySymbol fmSymbol = fm.getFamilySymbol(true);
                        FamilyInstance fmIns = AdaptiveComponentInstanceUtils.CreateAdaptiveComponentInstance(rvtDoc, fmSymbol);

                        CurveCollector col = new CurveCollector()
                        {
                            UseInstanceGeometry = true
                        };

                        List<Curve> curves = col.collectGeometryObjects(fmIns.get_Geometry(op)).Cast<Curve>().ToList();

                        fmNames = curves.Select(cv =>
                        {
                            GraphicsStyle gs = rvtDoc.getElement<GraphicsStyle>(cv.GraphicsStyleId);
                            return gs.Name;
                        }).ToList();

                        trans.RollBack();
                    }

                    return fmNames.Any(name => name == "BrareRio_Girder_Reference");
                }).ToList();
            }
            else if (dfm != null)
                fms.AddRange(dfm); // fms contains all fitting fms

            return fms;
        }

        #endregion Public Methods
    }
}
