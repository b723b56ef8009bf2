/*
 * Edits an existing model axis in Revit and then brings every element tied to that axis in line
 * with the new geometry. select picks the target element. preprocess reads the element's stored
 * axis, supplementary, associated and dependent-axis data and runs the creator step. When that
 * step reports an update, preprocessComponents collects every component, substructure, shop
 * drawing item, array, girder system, associated axis, cross beam system and truss that refers to
 * the axis uid. postprocess then regenerates these groups in a fixed order, each in its own
 * InfraImportTransaction. updateAssociatedAxes prepares one editor per associated axis, merges
 * what those editors collect into this instance's lists, and runs them afterwards, so the m_ lists
 * are the state shared by every step.
 */
using Autodesk.Revit.Attributes;
using BrareRio.Analysis.Import;
using BrareRio.DB;
using BrareRio.DBUtils;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.Revit.Infra.Dialogs;
using BrareRio.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

using Structure = Autodesk.Revit.DB.Structure;
using Axis = brarerio.model.bridge.Axis;
using Mathematics = BrareRio.Utils;

namespace BrareRio.Revit.Infra {
    using DB = Autodesk.Revit.DB;
    using UI = Autodesk.Revit.UI;
    using Geometry = BrareRio.Geometry;

    // Class interfaces all methods needed to handle different scenarios where a model axis can be handled:
    // 1. Creation of completley new axes
    // 2. Creation of axes relative to existing other axes -> the relation between axes has a type. type dependent the user interface can differ but it is only the definition of the new geometry that differs
    // 3. Changing axes data (led by an topology change and axis dependencies must be mantained). Same data input as 1
    // the Job of the interface:
    // 1. Create/Update the geometry of the axes and complementary axis data (placements, as it will be associated with a plane in Revit)
    // 2. Trigger: call method to update associated axes (updateAssociatedAxes)
    // 3. Trigger: call methods to update related components (updateRelatedSubstructure, updateRelatedComponent)
    // 4. Trigger: call methods to update Shopdrawings (updateRelatedShopdrawings)

    [Transaction(TransactionMode.Manual)]

    public class EditAxis : AxisModeler
    {
        /// <summary>
        /// Axes that components may reference: every other axis from AllAxes, then the edited axis
        /// with its new data, then its dependent axes. Filled in preprocessComponents, extended
        /// without duplicate Ids by updateAssociatedAxes, and handed to the component, shop
        /// drawing, array, girder and cross beam generators.
        /// </summary>
        protected List<ReferencedAxis> m_referencedAxes;
        /// <summary>
        /// Filled with instances whose segment lies on this axis or that have a VAR_RPV parameter
        /// pointing at it. updateRelatedDependentAxis removes entries whose dependent axis
        /// disappeared before the components are regenerated.
        /// </summary>
        protected List<RelatedComponent> m_relatedComponents;      // have a reference to anther axis
        /// <summary>
        /// Substructure instances whose stored placement id still matches a placement of the edited
        /// axis; their Definition.Id was refreshed from that placement.
        /// </summary>
        private List<RelatedSubstructureComponent> m_relatedSubstructure;
        /// <summary>
        /// Grid, section view and view-based family items carrying station data for this axis.
        /// Supplementary items keep a null Placement.
        /// </summary>
        private List<RelatedAxisPlacement> m_relatedPlacements;
        /// <summary>
        /// Multi-segment grids and plan views carrying axis item data for this axis;
        /// updateRelatedShopdrawings tells them apart by element type.
        /// </summary>
        private List<RelatedAxisElement> m_relatedAxisItems;
        /// <summary>
        /// Dependent axes present before the creator step but absent from its result, compared by
        /// Id; postprocess deletes their elements.
        /// </summary>
        protected List<DependentAxisDefinition> m_missingAxisItems;
        /// <summary>
        /// Axes whose associated data names the edited axis as host or secondary host;
        /// updateAssociatedAxes replaces their Axis and Supplementary with regenerated data.
        /// </summary>
        protected List<AssociatedAxis> m_associatedAxes;
        /// <summary>
        /// Holds at most the one definition read from the edited element in preprocessComponents;
        /// associated-axis editors append theirs.
        /// </summary>
        protected List<CrossBeamSystemDefinition> m_crossBeamSystem;
        /// <summary>
        /// Stays empty unless the edited axis' supplementary category has the Associated flag.
        /// </summary>
        protected List<RelatedTrussElement> m_TrussElements;

        /// <summary>
        /// Component array instances whose definition locations reference this axis uid.
        /// updateRelatedComponentArrays groups them by definition Id.
        /// </summary>
        protected List<RelatedComponentArrayItem> m_componentArrayItems;
        /// <summary>
        /// Girder systems returned by GirderSystem.GetRelatedGirderSystems for this axis and its
        /// dependent axes.
        /// </summary>
        protected List<RelatedGirderSystem> m_girderSystemItems;

        /// <summary>
        /// Returned by getReplayStorageKey as the storage key for this editor's replay data.
        /// </summary>
        private const string s_AxisEditorData = "BRARERIO_SIX_AXIS_EDITOR_DATA";

        /// <summary>
        /// Failing here when nothing is targeted guarantees that preprocess only runs with a
        /// non-null m_element after a successful selection.
        /// </summary>
        protected override UI.Result select(ref string message)
        {
            m_element = getTargetElement();
            if( m_element == null) {
                return UI.Result.Failed;
            }
            return UI.Result.Succeeded;
        }

        protected override string getReplayStorageKey()
        {
            return s_AxisEditorData;
        }

        /// <summary>
        /// Both flags are combined; the value is also written into the Trigger of each
        /// RelatedComponent built in preprocessComponents.
        /// </summary>
        protected override ChangeType getChangeType()
        {
            return ChangeType.Axis| ChangeType.Modify;
        }
        /// <summary>
        /// The window receives the values preprocess has just read, so it must be created after
        /// m_axisData, m_supData, m_AssociatedAxisDefinition and m_dependentAxes are set.
        /// </summary>
        protected override IxAxisWindow createIxAxisWindow()
        {
            var win = new IxAxisWindow(m_UIDocument, m_axisData, m_supData, m_AssociatedAxisDefinition, m_dependentAxes );
            return win;

        }
        protected override UI.Result preprocess(ref string message)
        {
            if(m_element==null) {
                return UI.Result.Failed;
            }

            // An element without stored axis data cannot be edited; the localized error text is
            // appended to message rather than replacing it.
            m_axisData = readAxisData(m_element);
            if(m_axisData == null) {
                message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA");
                return UI.Result.Failed;
            }

            setLocation(m_axisData, m_element, AllAxes);

            // The dependent axes are captured before the creator step so that the pre-edit set can
            // be compared with the returned set below.
            m_dependentAxes = CollectDependentAxes(m_axisData, m_revitDocument);
            m_supData = readSupplementaryAxisData(m_element);
            m_AssociatedAxisDefinition = readAssociatedAxisData(m_element);

            // A null data object or a flag without a value ends preprocess with Failed before any
            // state is replaced.
            var (data, axisUpdated) = getAxisCreatrorData(ref message);
            if (data == null || !axisUpdated.HasValue) {
                return UI.Result.Failed;
            }

            m_axisData = data.RawData();
            // When no supplementary data was read, the category falls back to
            // AxisCategory.Default.
            m_supData = data.RawAdditionalAxisData(m_supData?.Category ?? Infra.AxisCategory.Default);
            var dependent = data.RawDependentAxesData();
            // Any dependent axis whose Id is missing from the returned list is kept for deletion.
            // Example: before A, B, C and returned A, C gives m_missingAxisItems = [B].
            // m_dependentAxes is then replaced by the returned list.
            m_missingAxisItems = m_dependentAxes.Where(it => !dependent.Any(d => d.Id == it.Id)).ToList();
            m_dependentAxes = dependent;

            // A flag value of false returns Failed without collecting any related items, so the
            // update steps have nothing to process.
            var updated = axisUpdated.HasValue && axisUpdated.Value;
            if( updated) {
                // Constrained placement is applied before preprocessComponents, which reads
                // m_axisData when matching placements and rebinding components.
                setConstrainedLocation(m_axisData, m_element, Constraints, AllAxes);
                preprocessComponents();
            }
            
            return !updated ? UI.Result.Failed : UI.Result.Succeeded;
        }

        /// <summary>
        /// Virtual so that derived editors can supply another target. Here the target is the model
        /// axis chosen through selectModelAxis, or null when none is returned.
        /// </summary>
        protected virtual DB.Element getTargetElement()
        {
            var axis = selectModelAxis(m_UIDocument);
            if(axis == null) {
                return null;
            }
            return axis;
        }

        protected void preprocessComponents()
        {
            // The family list is collected once and passed to every preprocessComponent call, so
            // the loop does not search the document again for each instance.
            var allAdaptive = AxisComponentCreator.getAdaptiveFamilies(m_revitDocument, false);

            var all = AllAxes;
            // The stored copy of the edited axis is filtered out by uid and replaced by
            // m_axisData, so references resolve to the new geometry. Dependent axes follow as
            // separate entries.
            m_referencedAxes = all.Where(ax => ax.Item1.uid != m_axisData.uid).Select(ax => ReferencedAxis.Create(ax.Item1)).ToList();
            m_referencedAxes.Add(ReferencedAxis.Create(m_axisData));
            m_referencedAxes.AddRange(m_dependentAxes.Select(def => ReferencedAxis.Create(def)));

            // createdProfiles is shared by all calls so each loadable profile file is generated
            // once. createdRepeaters caches the first processed component of each repeat group,
            // keyed by repeat Id.
            var createdProfiles = new List<string>();
            var createdRepeaters = new Dictionary<string,RelatedComponent>();
            var instances = m_revitDocument.getAdaptiveFamilyInstances(0, null);
            m_relatedComponents = instances.Select(it => 
            {
                var componentData = AxisComponentCreator.deserialize(it);
                if (componentData == null)
                    return null;

                // Collects the axis ids of VAR_RPV parameters; a component is also related when
                // one of those ids is the edited axis, even if its segment lies on another axis.
                var repeaters = componentData.Segment.Parameters.Where(p => p.type == brarerio.model.bridge.ParameterVariation.VAR_RPV).Select(p => p.axis_id).ToList();
                var isAxis = componentData.Segment.Axis.uid == m_axisData.uid;
                if (!isAxis && !repeaters.Contains(m_axisData.uid))
                    return null;
                // The host axis is either the edited data or the matching referenced axis; a
                // component whose host cannot be resolved is left out.
                var axis = isAxis ? m_axisData : m_referencedAxes.FirstOrDefault(ra => ra.IsAxis && ra.Id == componentData.Segment.Axis.uid)?.Axis;
                if (axis == null)
                    return null;

                // Read Repeater
                var repeatData = StructuralComponentRepeater.ReadRepeatData(it);
                // Without repeat data each instance is processed on its own and stamped with this
                // editor's change type.
                if(repeatData == null) {
                    var related = preprocessComponent(componentData, axis, it, m_app, true, allAdaptive, m_dependentAxes, createdProfiles);
                    if (related != null)
                        related.Trigger = getChangeType();
                    return related;
                }
                // Repeaters are updated during first component
                if (!createdRepeaters.TryGetValue(repeatData.Id, out var first)) {
                    // Only the first instance of a repeat group runs the full preprocessing; it is
                    // cached only on success, so after a failure the next instance of the same
                    // group tries again.
                    first = preprocessComponent(repeatData, axis, it, m_app, true, allAdaptive, m_dependentAxes, createdProfiles);
                    if (first == null)
                        return null;

                    repeatData.Locations.UpdateFromAxis(m_axisData); // update locations to the actual axis, as this is updated in preprocessComponents
                    first.Repeater = repeatData;
                    createdRepeaters[repeatData.Id] = first;
                }

                // Later group members reuse the first member's family, profile, parameter fields,
                // extension and repeater; only Instance and Definition are their own.
                return new RelatedComponent()
                {
                    Instance = it,
                    Definition = componentData,
                    LoadableFamily = first.LoadableFamily,
                    Profile = first.Profile,
                    ParameterFields = first.ParameterFields,
                    Extension = first.Extension,
                    Trigger = getChangeType(),
                    Repeater = first.Repeater
                };
            }).Where(it => it != null).ToList();

            // The predicate accepts n from 0 through maxN inclusive. Example: with maxN 3, the
            // values 0 to 3 pass while -1 and 4 fail.
            var substructure = m_revitDocument.getAdaptiveFamilyInstances(1,(n,maxN)=> n>=0  && !(n > maxN));
            m_relatedSubstructure = substructure.Select(it =>
            {
                var componentData = SubstructureManager.deserialize(it, m_axisData);
                if (componentData == null)
                    return null;

                // Substructure is matched to the axis by placement id; if that placement no longer
                // exists on the edited axis, the item is dropped and will not be moved.
                var placement = m_axisData.placements.FirstOrDefault(t => t.HasEqualId(componentData.Id));
                if (placement == null)
                    return null;

                // Copies the current placement data onto the stored id so the substructure update
                // sees the new values.
                componentData.Id.UpdateFrom(placement);

                var ret = new RelatedSubstructureComponent()
                {
                    Definition = componentData,
                    Instance = it,
                    Placement = placement
                };
                return ret;

            }).Where(it => it != null).ToList();


            // Multi-segment grids are kept only when their axis item data names this axis uid.
            var reGridDefinitions = m_revitDocument.collectElements<DB.MultiSegmentGrid>();
            m_relatedAxisItems = reGridDefinitions.Select(it =>
            {
                ShopDrawingAxisItem data = ShopDrawingEngine.readAxisItemData(it);
                if (data == null || data.AxisId != m_axisData.uid)
                    return null;

                var ret = new RelatedAxisElement
                {
                    Definition = data,
                    Element = it
                };
                return ret;

            }).Where(it => it != null).ToList();


            // Only Grid stations on this axis are kept. Non-supplementary stations must match a
            // current placement, whose data is copied into the station; supplementary stations
            // keep a null placement.
            var gridDefinitions = m_revitDocument.collectElements<DB.Grid>();
            m_relatedPlacements = gridDefinitions.Select(it =>
            {
                ShopDrawingStation data = ShopDrawingEngine.readStationData(it);
                if (data == null || data.AxisId != m_axisData.uid || data.TypeOfStation!=ShopDrawingStationType.Grid)
                    return null;

                brarerio.model.bridge.Placement placement = null;
                if (!data.IsSupplementary) {

                    placement = m_axisData.placements.FirstOrDefault(t => t.HasEqualId(data.Placement));
                    if (placement == null)
                        return null;

                    data.Placement.UpdateFrom(placement);
                }
                var ret = new RelatedAxisPlacement
                {
                    Definition = data,
                    Element = it,
                    Placement = placement
                };
                return ret;

            }).Where(it => it != null).ToList();

            // Section views follow the same matching rules as grids but require the SectionView
            // station type; the results are appended to m_relatedPlacements.
            var sectionViewDefinitions = m_revitDocument.collectElements<DB.ViewSection>();
            var sectionPlacements = sectionViewDefinitions.Select(it =>
            {
                ShopDrawingStation data = ShopDrawingEngine.readStationData(it);
                if (data == null || data.AxisId != m_axisData.uid || data.TypeOfStation != ShopDrawingStationType.SectionView)
                    return null;

                brarerio.model.bridge.Placement placement = null;
                if (!data.IsSupplementary) {

                    placement = m_axisData.placements.FirstOrDefault(t => t.HasEqualId(data.Placement));
                    if (placement == null)
                        return null;

                    data.Placement.UpdateFrom(placement);
                }

                var ret = new RelatedAxisPlacement
                {
                    Definition = data,
                    Element = it,
                    Placement = placement
                };
                return ret;

            }).Where(it => it != null).ToList();
            m_relatedPlacements.AddRange(sectionPlacements);

            // Plan views carrying axis item data join the multi-segment grids in
            // m_relatedAxisItems; they are later handled by parameter annotation instead of grid
            // update.
            var sectionDefinitions = m_revitDocument.collectElements<DB.ViewPlan>();
            var sectionViewItems = sectionDefinitions.Select(it =>
            {
                ShopDrawingAxisItem data = ShopDrawingEngine.readAxisItemData(it);
                if (data == null || data.AxisId != m_axisData.uid)
                    return null;

                var ret = new RelatedAxisElement
                {
                    Definition = data,
                    Element = it
                };
                return ret;

            }).Where(it => it != null).ToList();
            m_relatedAxisItems.AddRange(sectionViewItems);


            // View-based family instances count only with the Station type and follow the same
            // placement matching as grids and sections.
            var viewBasedComponents = m_revitDocument.getViewBasedFamilyInstances();
            var viewBasedPlacements = viewBasedComponents.Select(it =>
            {
                ShopDrawingStation data = ShopDrawingEngine.readStationData(it);
                if (data == null || data.AxisId != m_axisData.uid || data.TypeOfStation != ShopDrawingStationType.Station)
                    return null;

                brarerio.model.bridge.Placement placement = null;
                if (!data.IsSupplementary) {

                    placement = m_axisData.placements.FirstOrDefault(t => t.HasEqualId(data.Placement));
                    if (placement == null)
                        return null;

                    data.Placement.UpdateFrom(placement);
                }
                var ret = new RelatedAxisPlacement
                {
                    Definition = data,
                    Element = it,
                    Placement = placement
                };
                return ret;
            }).Where(it => it != null).ToList();
            m_relatedPlacements.AddRange(viewBasedPlacements);

            // Arrays are related when their stored locations reference the edited axis uid.
            var arrays = m_revitDocument.getAdaptiveFamilyInstances(1, ComponentArrayCreator.s_selectionRule);
            m_componentArrayItems = arrays.Select(it => {
                var definition = ComponentArrayEngine.ReadComponentArrayData(it);
                if (definition == null || definition.Locations.Axis.uid != m_axisData.uid)
                    return null;
                return new RelatedComponentArrayItem() { Instance = it, Definition = definition };
            }).Where(it => it != null).ToList();


            m_girderSystemItems = GirderSystem.GetRelatedGirderSystems(m_revitDocument, m_axisData, m_dependentAxes);


            // Every axis in AllAxes is checked; it becomes an associated axis when its associated
            // data names the edited axis as primary or secondary host, and HostAxis is set to the
            // new data.
            m_associatedAxes = all.Select(ax => {
                var assocData = readAssociatedAxisData(ax.Item2);
                if (assocData == null || (assocData.HostAxis != m_axisData.uid && assocData.SecondaryHostAxis != m_axisData.uid))
                    return null;

                var supData = readSupplementaryAxisData(ax.Item2);
                return new AssociatedAxis
                {
                    Axis = ax.Item1,
                    Element = ax.Item2,
                    Definition = assocData,
                    Supplementary = supData,
                    HostAxis = m_axisData
                };
            }).Where(ax => ax != null).ToList();

            // Cross beam data is read from the edited element itself, so this list holds zero or
            // one entry at this point.
            m_crossBeamSystem = new List<CrossBeamSystemDefinition>();
            var crossBeamElement = CrossBeamSystemEngine.ReadCrossBeamData(m_element);
            if (crossBeamElement != null) {
                m_crossBeamSystem.Add(crossBeamElement);
            }

            m_TrussElements = new List<RelatedTrussElement>();
            // A null supplementary definition evaluates to false through the null-coalescing
            // operator, leaving the truss list empty.
            if (m_supData?.Category.HasFlag( Infra.AxisCategory.Associated )?? false) {
                var trusses = m_revitDocument.collectElements<Structure.Truss>();
                var trussList = trusses.Select(it =>
                {
                    TrussElementDefinition trussDefinition = TrussElementDefinition.ReadTrussElementDefinition(it);
                    if (trussDefinition == null || trussDefinition.AxisId != m_axisData.uid ||
                        trussDefinition.TypeOfElement != AssociatedItemType.TrussElement)
                        return null;

                    var ret = new RelatedTrussElement
                    {
                        Definition = trussDefinition,
                        Element = it
                    };
                    return ret;
                }).Where(it => it != null).ToList();
                m_TrussElements = trussList;
            }

        }

        /// <summary>
        /// Rebinds a stored component to the current axis and resolves what regeneration needs. It
        /// orders start and end, updates variables and orientation, finds or loads the profile
        /// symbol, optionally generates the loadable profile file, rebinds the dependent axis and
        /// computes parameter fields. Returns null whenever the profile or its file cannot be
        /// obtained.
        /// </summary>
        public static RelatedComponent preprocessComponent
        (   ComponentDefinition componentData, 
            Axis axis, 
            DB.FamilyInstance instance,
            Autodesk.Revit.ApplicationServices.Application app,
            bool generateProfile=true,
            List<DB.Family> sections = null,
            List<DependentAxisDefinition> dependentAxes = null,
            List<string> createdProfiels = null
        )
        {
            // Re-evaluates the segment against the current axis data so that its placement
            // stations reflect the edited geometry.
            componentData.Segment.UpdateFromAxis(axis);

            // reverse start & end point if start is larger than end. This can happen if stationing of axis is changed
            if (componentData.Segment.start_placement.station > componentData.Segment.end_placement.station) {
                // Example: start at station 120 and end at 80 are swapped. Offsets follow with
                // their sign flipped, so start offset 2 with no end offset becomes no start offset
                // and end offset -2.
                var ptr = componentData.Segment.start_placement;
                componentData.Segment.start_placement = componentData.Segment.end_placement;
                componentData.Segment.end_placement = ptr;
                if (componentData.Segment.start_offset != null || componentData.Segment.end_offset != null) {
                    var start = componentData.Segment.start_offset;
                    componentData.Segment.start_offset = componentData.Segment.end_offset != null ? -componentData.Segment.end_offset : null;
                    componentData.Segment.end_offset = start != null ? -start : null;
                }
            }

            // set axis in variable fields - it is updated in pre-process dependent axes
            foreach(var par in componentData.Segment.Parameters) {

                // update axis, the actual axis are only avail via preprocecess components
                // the adaptive family instances can be used for update all axis otherwise
                var variable = axis.variables.FirstOrDefault(v => v.name == par.variable.name);
                // Variables are matched by name; a parameter whose variable is missing on the axis
                // keeps its previous variable object.
                if(variable != null)
                    par.variable = variable;
            }

            // The first placement's default orientation decides whether sections are vertical;
            // without placements or an orientation the stored flag is left unchanged.
            if (axis.placements.Any() && axis.placements.First().default_orientation!=null) {
                componentData.VerticalSections =  axis.placements.First().default_orientation== brarerio.model.bridge.PlacementOrientation.VERTICAL;
            }

            // Callers that pass null get the document's adaptive families collected with the true
            // flag.
            var allSections = sections ?? AxisComponentCreator.getAdaptiveFamilies(instance.Document, true);
            var profile = componentData.setFamilySymbol(allSections);
            // When no symbol matches, the component family is opened and the nested family named
            // ProfileName is found, opened and loaded into the project. A symbol is then chosen by
            // SymbolName. Any exception is logged, and a null profile returns null.
            if (profile==null) {
                DB.Document sectionTemp = null;
                DB.Document clone = null;
                try {
                    var fdm = new FamilyDocumentManager();
                    sectionTemp = fdm.editFamily(instance.Document, instance.Symbol.Family);
                    var possibleFamilies = AxisComponentCreator.getAdaptiveFamilies(sectionTemp, false);
                    var fam = possibleFamilies.FirstOrDefault(f => f.Name == componentData.ProfileName);
                    if (fam == null)
                        return null; // can not edit family start else with clone
                    clone = fdm.editFamily(sectionTemp, fam);
                    if (clone == null)
                        return null;

                    var loadedFamily = fdm.loadFamily(instance.Document, clone);
                    if (loadedFamily == null)
                        return null;
                    var symbols = loadedFamily.getFamilySymbols(false);
                    if (!symbols.Any())
                        return null;

                    // With no name match, the first symbol is used and a warning names the
                    // requested profile and symbol.
                    profile = symbols.FirstOrDefault(sym => sym.Name == componentData.SymbolName);
                    if(profile==null) {
                        profile = symbols.First();
                        Application.Instance.logWarning("Cannot find family Symbol ("+ componentData.ProfileName+" - " + componentData.SymbolName + " ) in component family.");
                    }
                }catch(Exception ex) {
                    Application.Instance.logError("Cannot find profile (" + componentData.ProfileName + ") in component family." + ex.Message);
                }
                finally {
                    // Runs also on the early returns inside try; both family documents are closed
                    // without saving, the clone first.
                    clone?.Close(false);
                    sectionTemp?.Close(false);
                }
                if (profile == null)
                    return null;
            }

            // update the name, as in the search above the profile name is changed for cloned profiles.
            componentData.ProfileName = profile.FamilyName;
            // The id is stored as its integer value so the definition can find this symbol again
            // later.
            componentData.SymbolName = profile.Name;
            componentData.SymbolId = profile.Id.IntegerValue;
            var fileType = ".rfa";
            // Example: a family named Deck gives Deck.rfa inside the application's working
            // directory.
            var filename = System.IO.Path.Combine(app.getWorkingDirectory(), profile.FamilyName)+fileType;

            // The conditional binds looser than ??, so with generateProfile false the name is
            // empty. Otherwise a filename already in createdProfiels is reused, and only when it
            // is absent, or the list is null, is the file generated.
            var profileName = !generateProfile? string.Empty : createdProfiels?.FirstOrDefault(pf=>pf==filename) ?? (app.generateLoadableProfile(profile.Family, filename));

            if (generateProfile) {
                // When generation was requested, an empty result stops processing with a warning
                // and a null return.
                if (string.IsNullOrEmpty(profileName)) {
                    Application.Instance.logWarning("Cannot generate Loadable profile Family " + profile.FamilyName);
                    return null;
                }
                // Recording the name lets later components of the same family take the lookup
                // branch above.
                createdProfiels?.Add(profileName);
            }
                
            if (componentData.DependentAxis != null && dependentAxes!=null) {
                // A dependent axis matches only when both AxisId and Id agree. The matched entry
                // from the caller's list is changed in place to point at this axis and replaces
                // the component's own copy.
                var updatedAxis = dependentAxes.FirstOrDefault(ax => componentData.DependentAxis.AxisId == ax.AxisId && componentData.DependentAxis.Id == ax.Id);
                if(updatedAxis != null) {
                    updatedAxis.Axis = axis;
                    updatedAxis.AxisId = axis.uid;
                    componentData.DependentAxis = updatedAxis;
                }
            }

            // The && binds tighter than ||, so fields are skipped for a component with a dependent
            // axis, or with no VAR_RPV parameter and no self-intersections. Example: no dependent
            // axis and one VAR_RPV parameter calls DefineParameterFields; otherwise an empty
            // dictionary and a null extension are used.
            var (parameterFields,extension) = (componentData.DependentAxis!=null
                || !componentData.Segment.Parameters.Any(p=>p.type == brarerio.model.bridge.ParameterVariation.VAR_RPV) 
                && !componentData.SelfIntersections ? 
                    (new Dictionary<string, FieldFunction>(),(double?)null) 
                    : 
                    ParameterEvaluator.DefineParameterFields(profile, componentData.Segment.Parameters, new ParameterEvaluator(axis, null, null), null, false));
            var related = new RelatedComponent()
            {
                Instance = instance,
                Definition = componentData,
                LoadableFamily = profileName,
                Profile = profile,
                ParameterFields = parameterFields,
                Extension = extension
            };
            return related;
        }

        /// <summary>
        /// Associated axes go first because their editors append related items to these lists,
        /// which the later steps then update as well. Dependent-axis deletion runs before component
        /// regeneration. A failed component update skips every later step. Exceptions are logged as
        /// a warning, and transactions already committed stay.
        /// </summary>
        protected override void postprocess()
        {
            try {
                if (m_associatedAxes?.Any() ?? false)
                    updateAssociatedAxes();

                // remove missing dependent axes
                if (m_missingAxisItems?.Any() ?? false)
                    updateRelatedDependentAxis();
                // update related components
                if ((m_relatedComponents?.Any()?? false) && !updateRelatedComponents())
                    return;
                // update substructure
                if (m_relatedSubstructure?.Any() ?? false)
                    updateRelatedSubstructure();
                // update shopdrawing placement
                if ((m_relatedPlacements?.Any() ?? false) || (m_relatedAxisItems?.Any()?? false))
                    updateRelatedShopdrawings();

                // update component arrays
                if (m_componentArrayItems?.Any() ?? false)
                    updateRelatedComponentArrays();
                // update girder systems
                if (m_girderSystemItems?.Any() ?? false)
                    updateRelatedGirderSystems();
                // update truss elements
                if (m_TrussElements?.Any() ?? false)
                    updateRelatedTrussElements();
                // update cross beam system
                if (m_crossBeamSystem?.Any() ?? false)
                    updateRelatedCrossBeamSystem();
            }
            catch (Exception ex) {
                Application.Instance.logWarning("Cannot update Related Components: " + ex.Message + "\n" + ex.StackTrace);
            }
        }

        private void updateRelatedDependentAxis()
        {
            // remove components that depend on the axis (have a positon that is driven by that axis) before we remove the axis itself
            if (m_relatedComponents != null) {
                var removeItems = new List<RelatedComponent>();
                // Items are gathered first and removed afterwards because removing from
                // m_relatedComponents while its Where query is being enumerated would throw.
                foreach (var it in m_relatedComponents.Where(it => it.Definition.DependentAxis != null && m_missingAxisItems.Any(a => a.Id == it.Definition.DependentAxis.Id))) {
                    removeItems.Add(it);
                }
                removeItems.ForEach(it => m_relatedComponents.Remove(it));
            }

            // All elements of dependent axes that went missing are deleted in one transaction; an
            // axis without a related element is skipped.
            using (DB.Transaction tx = new InfraImportTransaction(m_revitDocument, "deleteRelatedDependentAxis")) {
                tx.Start();
                foreach(var it in m_missingAxisItems) {
                    var related = getRelatedDependentAxis(it);
                    if (related == null)
                        continue;
                    m_revitDocument.Delete(related.Id);
                }
                tx.Commit();
            }
        }

        private bool updateRelatedComponents()
        {

            // Options ask for combined and updated elements with reference-point cross sections;
            // material, profile path and names are left empty.
            var opts = new ParametricModelGenerationOptions()
            {
                CombineElements =  true,
                CrossSectionMode = BrareRio.Analysis.Import.CabdModel.ParametricCrossSectionMode.ReferencePoints,
                Material = null,
                UpdateElements = true,
                ProfilePath = string.Empty,
                ProfileTypeName = string.Empty,
                Converter = null,
                Name = string.Empty
            };
            string message;
            var ret = false;
            // RelatedAxes gives the generator the full reference list so components on other axes
            // can still be resolved.
            using (var generator = new AxisComponentsProcessManager(m_app,m_revitDocument, opts,m_relatedComponents)
            {
                RelatedAxes = m_referencedAxes
            })
            {
                // If initialization fails, false is returned before any transaction is opened.
                if (!generator.initialize())
                    return ret;

                // use an infra transaction to merge preinitialized elements into one transaction. Other wise -> double points
                using (DB.Transaction tx = new InfraImportTransaction(m_revitDocument, "AxisComponentsUpdate")) {
                    tx.Start();
                    // Any result other than Succeeded rolls back the whole component update and
                    // makes this method return false.
                    var result = generator.processModelGeneration(out message);
                    if (result != UI.Result.Succeeded)
                        tx.RollBack();
                    else
                        tx.Commit();

                    ret = result == UI.Result.Succeeded;
                }
            }

            return ret;
        }

        private void updateRelatedSubstructure()
        {

            using (var tx = new InfraImportTransaction(m_revitDocument, "UpdateSubstructure")) {
                tx.Start();

                // The transaction is committed whatever value updateSubstructureLocation returns.
                var success = SubstructureGenerator.updateSubstructureLocation(m_relatedSubstructure);

                tx.Commit();
            }
        }

        /// <summary>
        /// The transaction parameter lets a caller run the update inside a transaction it already
        /// holds. Each axis, the edited one and every associated one, gets its own
        /// ShopDrawingEngine, fed only with the components, substructure and shop drawing items of
        /// that axis uid.
        /// </summary>
        private void updateRelatedShopdrawings(bool transaction = true)
        {
            var axes = new List<Tuple<Axis, SupplementaryAxisDefinition>>
            {
                new Tuple<Axis, SupplementaryAxisDefinition>(m_axisData, m_supData)
            };

            if (m_associatedAxes?.Any() ?? false) {
                axes.AddRange(m_associatedAxes.Select(it => new Tuple<Axis, SupplementaryAxisDefinition>(it.Axis, it.Supplementary)));
            }

            using (var tx = new InfraImportTransaction(m_revitDocument, "UpdateShopdrawings")) {
                if (transaction)
                    tx.Start();

                foreach (var ax in axes) {
                    var shopdrawing = new ShopDrawingEngine(
                            m_revitDocument,
                            new ShopDrawingCreatorData()
                            {
                                Axis = ax.Item1,
                                Data = ax.Item2,
                                Stationing = new ShopDrawingStationing()
                                {
                                    CreateEnvelope = true,
                                    CreatePlacements = true
                                }
                            },
                            (m_relatedComponents?? new List<RelatedComponent>()).Where(it => it.Definition.Segment.Axis.uid == ax.Item1.uid).ToList(),
                            m_relatedSubstructure.Where(it => it.Definition.AxisId == ax.Item1.uid).ToList(),
                            m_referencedAxes);

                    // Both queries are lazy and are enumerated several times below, once per
                    // station type or element type.
                    var placementItems = m_relatedPlacements.Where(it => it.Definition.AxisId == ax.Item1.uid);
                    var axisItems = m_relatedAxisItems.Where(rl => rl.Definition.AxisId == ax.Item1.uid);
                    // Grid placements are processed before UpdatePlacmentGrids, stations before
                    // UpdateStationDetails, and section views plus plan annotations before
                    // UpdateSections; each update follows the processAxisData call for its items.
                    shopdrawing.processAxisData(placementItems.Where(it => it.Definition.TypeOfStation == ShopDrawingStationType.Grid));
                    shopdrawing.UpdatePlacmentGrids();
                    shopdrawing.processAxisData(placementItems.Where(it => it.Definition.TypeOfStation == ShopDrawingStationType.Station));
                    shopdrawing.UpdateStationDetails();
                    var gridsToUpdate = axisItems.Where(rl => rl.Element is DB.MultiSegmentGrid);
                    foreach (var it in gridsToUpdate) {
                        shopdrawing.updateAxisGrid(it.Element as DB.MultiSegmentGrid);
                    }
                    shopdrawing.processAxisData(placementItems.Where(it => it.Definition.TypeOfStation == ShopDrawingStationType.SectionView));
                    var axesInSections = axisItems.Where(rl => rl.Element is DB.ViewPlan);
                    foreach(var it in axesInSections) {
                        shopdrawing.UpdateAxisParametersAnnotations(it.Element as DB.ViewPlan);
                    }
                    shopdrawing.UpdateSections();
                }
                if (transaction)
                    tx.Commit();
            }
        }

        /// <summary>
        /// Cross beam systems are regenerated for the edited axis and each associated axis; the
        /// third tuple item is the axis element on which the updated definition is stored.
        /// </summary>
        private void updateRelatedCrossBeamSystem(bool transaction = true)
        {
            var axes = new List<Tuple< Axis, SupplementaryAxisDefinition, DB.Element >>
            {
                new Tuple< Axis, SupplementaryAxisDefinition, DB.Element >(m_axisData, m_supData, m_element)
            };

            if (m_associatedAxes?.Any() ?? false) {
                axes.AddRange(m_associatedAxes.Select(it => new Tuple<Axis, SupplementaryAxisDefinition, DB.Element >(it.Axis, it.Supplementary, it.Element)));
            }

            var families = m_revitDocument.collectElements<DB.Family>();
            var allSymbols = families.getFamilySymbols(false);


            using (var tx = new InfraImportTransaction(m_revitDocument, "UpdateCrossBeamSystem")) {
                if (transaction)
                    tx.Start();

                foreach (var ax in axes) {
                    // Only the first system whose AxisId matches is used for each axis; axes
                    // without one are skipped.
                    var cbs = m_crossBeamSystem.FirstOrDefault(sys => sys.AxisId == ax.Item1.uid);
                    if (cbs == null)
                        continue;

                    // Stored integer ids are turned back into elements; deleted elements and
                    // elements without cross-beam station data are dropped. The map goes from
                    // element id to station data.
                    var crossBeams = cbs.CrossBeamsIds
                            .Select(it =>  m_revitDocument.getElement(new DB.ElementId(it)))
                            .Where(it => it != null)
                            .Select(it => new {e = it, a = CrossBeamStation.ReadCrossBeamStation(it) })
                            .Where(it => it.a != null)
                            .ToDictionary(it => 
                                it.e.Id, 
                                it => it.a);

                    // Start and end axes are resolved from the referenced list by Id; a missing
                    // one stays null.
                    var startAxis = m_referencedAxes.FirstOrDefault(ra => ra.Id == cbs.StartAxisId);
                    var endAxis = m_referencedAxes.FirstOrDefault(ra => ra.Id == cbs.EndAxisId);

                    // When the stored symbol cannot be found, the symbol of the first existing
                    // cross beam is used and written back into the definition.
                    var family = InfraExtension.getFamilySymbol(cbs.SymbolId, cbs.SymbolName, cbs.FamilyName, allSymbols);
                    if (family == null) {
                        Application.Instance.logWarning("Cross Beam family not found " + cbs.FamilyName + " - " + cbs.SymbolName);
                        // update definition
                        var fstInstance = m_revitDocument.getElement<DB.FamilyInstance>(crossBeams.First().Key);
                        family = fstInstance.Symbol;
                        cbs.FamilyName = family.FamilyName;
                        cbs.SymbolName = family.Name;
                        cbs.SymbolId = family.Id.IntegerValue;
                    }

                    var generator = new CrossBeamSystemEngine(
                        ax.Item1,
                        cbs,
                        startAxis,
                        endAxis,
                        family);

                    // Instances are created only when both the axis processing and the geometry
                    // definition succeed. The new element ids then replace the stored list and the
                    // definition is stored on the axis element.
                    if (generator.processAxisData() && generator.DefineCrossBeamsGeometry()) {
                        generator.setExistingInstances(crossBeams);

                        var itemIds = generator.CreateItemsAsStructuralFraming();
                        generator.Definition.CrossBeamsIds = itemIds.Select(id => id.IntegerValue).ToList();
                        generator.StoreData(ax.Item3);
                    }
                }
                if (transaction)
                    tx.Commit();

            }
        }

        /// <summary>
        /// Each truss is regenerated against its host axis, looked up by HostAxisId among the
        /// referenced axes.
        /// </summary>
        private void updateRelatedTrussElements(bool transaction = true)
        {
            var axes = new List<Tuple<Axis, SupplementaryAxisDefinition, DB.Element>>
            {
                new Tuple< Axis, SupplementaryAxisDefinition, DB.Element >(m_axisData, m_supData, m_element)
            };

            if (m_associatedAxes?.Any() ?? false) {
                axes.AddRange(m_associatedAxes.Select(it => new Tuple<Axis, SupplementaryAxisDefinition, DB.Element>(it.Axis, it.Supplementary, it.Element)));
            }
            var families = m_revitDocument.collectElements<DB.Family>();
            var allSymbols = families.getFamilySymbols(false);
            using (var tx = new InfraImportTransaction(m_revitDocument, "UpdateTrussElements")) {
                if (transaction)
                    tx.Start();

                foreach (var ax in axes) {
                    var trusses = m_TrussElements.Where(sys => sys.Definition.AxisId == ax.Item1.uid).ToList();
                    if(trusses.Any()) {
                        foreach(var trss in trusses) {
                            var startAxis = m_referencedAxes.FirstOrDefault(ra => ra.Id == trss.Definition.HostAxisId);

                            // delete truss element if host axis is no longer there -> generator will not be called
                            if (startAxis == null) {
                                // A truss whose host axis is no longer referenced is deleted and
                                // never reaches a generator.
                                m_revitDocument.Delete(trss.Element.Id);
                                continue;
                            }

                            var definition = trss.Definition;
                            var family = InfraExtension.getFamilySymbol(definition.SymbolId, definition.SymbolName, definition.FamilyName, allSymbols);
                            if (family == null) {
                                Application.Instance.logWarning("Truss family not found " + definition.FamilyName);
                                // The fallback takes the truss type of the first truss on this
                                // axis, and the definition is rewritten to that type.
                                family = trusses.First().Element.TrussType;
                                // update definition
                                definition.FamilyName = family.FamilyName;
                                definition.SymbolName = family.Name;
                                definition.SymbolId = family.Id.IntegerValue;
                            }

                            var generator = new TrussSystemEngine(

                                ax.Item1,
                                definition,
                                new List<ReferencedAxis>() {
                                    startAxis
                                },
                                family);

                            if (generator.processAxisData()) {

                                // The existing truss is handed to the generator keyed by its host
                                // axis id.
                                generator.setExistingInstances(new Dictionary<string, Structure.Truss> { { definition.HostAxisId, trss.Element } });

                                var itemIds = generator.CreateItemsAsStructuralTruss();
                            }

                        }
                    }
                }
                if (transaction)
                    tx.Commit();

            }
        }

        /// <summary>
        /// Works in two passes: parameter fields are computed once per SymbolId outside the
        /// transaction, then each array group is regenerated inside it.
        /// </summary>
        private void updateRelatedComponentArrays(bool transaction = true)
        {
            var axis = new List<Tuple<Axis, SupplementaryAxisDefinition, DB.Element >>
            {
                new Tuple< Axis, SupplementaryAxisDefinition, DB.Element >(m_axisData, m_supData, m_element)
            };


            if (m_associatedAxes?.Any() ?? false) {
                axis.AddRange(m_associatedAxes.Select(it => new Tuple< Axis, SupplementaryAxisDefinition, DB.Element >(it.Axis, it.Supplementary, it.Element)));
            }

            var families = m_revitDocument.collectElements<DB.Family>();

            // update m_componentArrayItems using related axis
            var groupedArrays = m_componentArrayItems.GroupBy(it => it.Definition.Id).Select(it => it.ToList()).ToList();
            var updateParamList = new Dictionary<int, Dictionary<string, FieldFunction>>();
            foreach (var group in groupedArrays) {

                var definition = group.First().Definition;
                var profileSym = definition.setFamilySymbol(families);

                // Fields are computed once per SymbolId. Example: two groups sharing symbol 42
                // compute fields only for the first, and the second reuses them; groups without a
                // symbol get no entry.
                if (profileSym == null || updateParamList.ContainsKey(definition.SymbolId))
                    continue;
                // The updated axis is used when the array lies on the edited or an associated
                // axis; otherwise the definition's stored axis is used.
                var arrayAxis = axis.FirstOrDefault(ax => ax.Item1.uid == definition.Segment.Axis.uid)?.Item1 ?? definition.Segment.Axis;

                // Same rule as in preprocessComponent, without the self-intersection test; only
                // the field dictionary of the returned pair is kept.
                var paramFields = (definition.DependentAxis != null || !definition.Segment.Parameters.Any(p => p.type == brarerio.model.bridge.ParameterVariation.VAR_RPV) ? (new Dictionary<string, FieldFunction>(), (double?)null) : ParameterEvaluator.DefineParameterFields(profileSym, definition.Segment.Parameters, new ParameterEvaluator(arrayAxis, null, null), null, false)).Item1;
                updateParamList[definition.SymbolId] = paramFields;
            }

            using (var tx = new InfraImportTransaction(m_revitDocument, "UpdateComponentArray")) {
                if (transaction)
                    tx.Start();

                foreach(var group in groupedArrays) {

                    if (!group.Any())
                        continue;

                    ComponentArrayDefinition definition = group.First().Definition;
                    // Groups whose axis is neither the edited axis nor an associated one are not
                    // regenerated.
                    var arrayAxis = axis.FirstOrDefault(it => it.Item1.uid == definition.Segment.Axis.uid);
                    if (arrayAxis == null)
                        continue;

                    // Locations and segment are re-evaluated on the new axis before the generator
                    // reads them.
                    definition.Locations.UpdateFromAxis(arrayAxis.Item1);
                    definition.Segment.UpdateFromAxis(arrayAxis.Item1);

                    updateParamList.TryGetValue(definition.SymbolId, out var paramFields);
                    var family = definition.setFamilySymbol(families);
                    // Without the stored family, the first instance's symbol is used and the
                    // fields are cleared, because they were computed for another symbol.
                    if (family == null) {
                        Application.Instance.logWarning("Component family not found " + definition.ProfileName + " - " + definition.ProfileName);
                        family = group.First().Instance.Symbol;
                        paramFields = null;
                    }
                    var generator = new ComponentArrayEngine(arrayAxis.Item1, definition, family, m_referencedAxes)
                    {
                        Fields=paramFields
                    };

                    if (generator.processAxisData()) {

                        generator.SetExistingInstances(group);

                        var itemIds = generator.CreateItemsAtAxis();
                    }
                }

                if (transaction)
                    tx.Commit();

            }
        }

        /// <summary>
        /// Runs three passes: parameter fields per SymbolId, girder references per system Id, then
        /// regeneration of every system inside the transaction.
        /// </summary>
        private void updateRelatedGirderSystems(bool transaction = true)
        {
            var axes = new List<Tuple<Axis, SupplementaryAxisDefinition, DB.Element>>{
                            new Tuple<Axis, SupplementaryAxisDefinition, DB.Element>(m_axisData, m_supData, m_element)
                        };

            if (m_associatedAxes?.Any() ?? false) {
                axes.AddRange(m_associatedAxes.Select(it => new Tuple<Axis, SupplementaryAxisDefinition, DB.Element>(it.Axis, it.Supplementary, it.Element)));
            }

            var families = m_revitDocument.collectElements<DB.Family>();

            // update girder systems
            var updateParamList = new Dictionary<int, Dictionary<string, FieldFunction>>();
            foreach (var item in m_girderSystemItems) {

                var definition = item.Definition;
                var profileSym = definition.setFamilySymbol(families);

                if (profileSym == null || updateParamList.ContainsKey(definition.SymbolId))
                    continue;
                var girderAxis = axes.FirstOrDefault(ax => ax.Item1.uid == definition.Segment.Axis.uid)?.Item1 ?? definition.Segment.Axis;

                var paramFields = (definition.DependentAxis != null || !definition.Segment.Parameters.Any(p => p.type == brarerio.model.bridge.ParameterVariation.VAR_RPV) ? (new Dictionary<string, FieldFunction>(), (double?)null) : ParameterEvaluator.DefineParameterFields(profileSym, definition.Segment.Parameters, new ParameterEvaluator(girderAxis, null, null), null, false)).Item1;
                updateParamList[definition.SymbolId] = paramFields;
            }

            // The references of all systems are built before the transaction and passed to every
            // generator, so each system can see the others' references.
            var girderReferencs = new Dictionary<string, GirderSystemReferences>();
            foreach (var item in m_girderSystemItems) {
                var definition = item.Definition;

                if (girderReferencs.ContainsKey(definition.Id))
                    continue;

                var profileSym = definition.setFamilySymbol(families);
                if (profileSym == null)
                    continue;

                var girderAxis = axes.FirstOrDefault(ax => ax.Item1.uid == definition.Segment.Axis.uid)?.Item1 ?? definition.Segment.Axis;
                ParameterEvaluator eval = null;
                if (updateParamList.TryGetValue(definition.SymbolId, out var paramFields)) {
                    // Referenced axes are grouped by Id before ToDictionary, which would throw on
                    // duplicate keys; the first entry per Id wins.
                    eval = new ParameterEvaluator(girderAxis,m_referencedAxes?.GroupBy(da=>da.Id).ToDictionary(it=>it.First().Id,it=>it.First()), null);
                    eval.SetFields(paramFields);
                }

                var groupSegments = GirderSystem.DefineGirderReferences(definition, profileSym, eval);

                // the segments may not be available, i.e. if the dependent axes is not beside the girder system, e.j. at the association to a shoulder from a base axis
                if (groupSegments != null) {
                    // Only systems with defined segments get references; the others are simply
                    // missing from the dictionary.
                    girderReferencs[definition.Id] = new GirderSystemReferences(definition, groupSegments);
                }
            }


            using (var tx = new InfraImportTransaction(m_revitDocument, "UpdateGirderSystem")) {
                if (transaction)
                    tx.Start();

                foreach (var item in m_girderSystemItems) {
                    // Systems without spans are skipped; spans are re-evaluated on the new axis
                    // together with locations and segment.
                    if (!item.Spans.Any())
                        continue;
                    GirderSystemDefinition definition = item.Definition;
                    var girderAxis = axes.FirstOrDefault(it => it.Item1.uid == definition.Segment.Axis.uid);
                    if (girderAxis == null)
                        continue;

                    definition.Locations.UpdateFromAxis(girderAxis.Item1);
                    definition.Segment.UpdateFromAxis(girderAxis.Item1);
                    item.Spans.ForEach(sp => sp.Definition.UpdateFromAxis(girderAxis.Item1));

                    updateParamList.TryGetValue(definition.SymbolId, out var paramFields);
                    var generator = new GirderSystem(definition, girderReferencs, m_referencedAxes, m_revitDocument)
                    {
                        Fields = paramFields
                    };

                    if (generator.PreprocessData()) {
                        generator.SetExistingInstances(item.Spans);
                        var modelGroup = generator.CreateGirderSystem();
                    }
                }
                if (transaction)
                    tx.Commit();
            }
        }
        /// <summary>
        /// updatedAssoc is passed down through recursive calls and collects axis uids whose related
        /// items have already been merged, so no uid is merged twice. Editors are prepared first
        /// and all run afterwards in a single transaction. The method returns true in every path.
        /// </summary>
        private bool updateAssociatedAxes( HashSet<string> updatedAssoc = null)
        {
            var editors = new List<AssociatedAxisEditor>();

            updatedAssoc = updatedAssoc ?? new HashSet<string>();
            foreach (var ax in m_associatedAxes) {

                // Constrained axes follow their host through a constrained placement pair; other
                // associated axes are rebuilt between host stations.
                var isConstrainedAxis = ax.Supplementary.Category.HasFlag(Infra.AxisCategory.Constrained);

                ExtendenAxis source;
                ExtendenAxis host;
                if(isConstrainedAxis) {
                    var data = ax.Definition as ConstrainedAxisDefinition;
                    // Stations are refreshed from the matching placements; when an id is not found
                    // the index is -1 and the stored station stays.
                    var placeIdx = ax.Axis.placements.FindIndex(pl => pl.HasEqualId(data.ConstrainedPlacement));
                    if (placeIdx >= 0)
                        data.ConstrainedStation = ax.Axis.placements[placeIdx].station;

                    var hostIdx = m_axisData.placements.FindIndex(pl => pl.HasEqualId(data.HostPlacement));
                    if (hostIdx >= 0)
                        data.HostStation = m_axisData.placements[hostIdx].station;

                    // For geometry-based curves, the associated axis is moved by the inverse of
                    // the constraint matrix computed from the new host data.
                    if ( InfraCurveFactory.isGeometryBased(ax.Axis.geometry)) {

                        var constraints = AssociatedAxisEditor.ComputeConstraintsMatrix(ax.Axis, m_axisData, data);
                        ax.Axis.Xform(constraints?.Inverse);
                    }

                    source = new ExtendenAxis()
                    {
                        Axis = m_axisData,
                        Supplementary = m_supData
                    };
                    // A constrained axis has the edited axis as source and no host.
                    host = null;
                }
                else {
                    // first is true when the edited axis is the primary host; only then is
                    // StationAtStart refreshed from the start placement.
                    var first = ax.Definition.HostAxis == m_axisData.uid;
                    if( first) {
                        var placeIdx = m_axisData.placements.FindIndex(pl => pl.HasEqualId(ax.Definition.PlacementAtStart));
                        if (placeIdx >= 0)
                            ax.Definition.StationAtStart = m_axisData.placements[placeIdx].station;
                    }

                    // secondary host is only uses in case of base axis association
                    if (ax.Definition.SecondaryHostAxis == m_axisData.uid) {
                        // StationAtEnd is refreshed when the edited axis is the secondary host; an
                        // axis hosted twice by it gets both stations updated.
                        var placeIdx = m_axisData.placements.FindIndex(pl => pl.HasEqualId(ax.Definition.PlacementAtEnd));
                        if (placeIdx >= 0)
                            ax.Definition.StationAtEnd = m_axisData.placements[placeIdx].station;
                    }

                    source = new ExtendenAxis()
                    {
                        Axis = m_axisData,
                        Supplementary = m_supData
                    };

                    ExtendenAxis connector;
                    // When both hosts are the same axis, the edited axis serves as connector as
                    // well.
                    if (ax.Definition.HostAxis == ax.Definition.SecondaryHostAxis) {
                        connector = source;
                    }
                    else {
                        // The other host is looked up in AllDirectShapes, whose tuples hold the
                        // element in Item1 and the axis in Item2.
                        var relatedAxis = getRelatedAxis(first ? ax.Definition.SecondaryHostAxis : ax.Definition.HostAxis, AllDirectShapes);
                        if (relatedAxis == null) {
                            Application.Instance.logWarning("Cannot find associated axis " + (first ? ax.Definition.SecondaryHostAxis : ax.Definition.HostAxis));
                            // A missing other host is logged and its uid marked as handled; no
                            // editor is created for this axis.
                            updatedAssoc.Add(ax.Axis.uid);
                            continue;
                        }

                        connector = new ExtendenAxis()
                        {
                            Axis = relatedAxis.Item2,
                            Supplementary = readSupplementaryAxisData(relatedAxis.Item1)
                        };
                    }

                    // Roles depend on which end the edited axis hosts. Example: HostAxis A,
                    // SecondaryHostAxis B, editing B gives first false, so host is B and source is
                    // A.
                    if (first) {
                        host = connector;
                    }
                    else {
                        host = source;
                        source = connector;
                    }

                }

                // An editor is created for the axis category and given the application, document,
                // element and axis list before regenerating data.
                var editor = AssociatedAxisEditor.CreateAssociatedAxisEditor(ax.Supplementary.Category);
                editor.m_app = m_app;
                editor.m_revitDocument = m_revitDocument;
                editor.m_element = ax.Element;
                editor.m_allAxes = AllAxes;

                var oldVersion = new ExtendenAxis()
                {
                    Axis = ax.Axis,
                    Supplementary = ax.Supplementary
                };

                // The rail flag comes from the associated axis category; the category is then
                // copied onto the new supplementary data.
                var (axisData, supData, curveGeo) = editor.CreateAssociatedAxisData(ax.Definition, oldVersion, source, host, (ax.Supplementary?.Category.HasFlag(Infra.AxisCategory.Rail)??false));
                supData.Category = ax.Supplementary.Category;

                // Set fields for editing
                editor.m_axisData = axisData;
                editor.m_supData = supData;
                editor.m_AssociatedAxisDefinition = ax.Definition;
                editor.m_axisGeometry = curveGeo;

                // dependent axis may not be there anymore
                editor.m_dependentAxes = CollectDependentAxes(axisData, m_revitDocument);

                // The editor collects the items related to the regenerated associated axis, just
                // as this instance did for the edited axis.
                editor.preprocessComponents();
                // Axes also hosted by the edited axis are already in this level's list, so they
                // are removed from the editor to avoid handling them twice.
                editor.m_associatedAxes = editor.m_associatedAxes.Where(assoc => assoc.Definition.HostAxis != m_axisData.uid && assoc.Definition.SecondaryHostAxis != m_axisData.uid).ToList();

                if (editor.m_associatedAxes.Any()) {
                    editor.updateAssociatedAxes(updatedAssoc);
                }

                // HashSet.Add returns false for a uid already present, so an axis reached through
                // several associations has its items merged only once.
                if (updatedAssoc.Add(axisData.uid)) {

                    if (editor.m_relatedComponents.Any()) {
                        m_relatedComponents.AddRange(editor.m_relatedComponents);
                    }

                    if (editor.m_relatedSubstructure.Any()) {
                        m_relatedSubstructure.AddRange(editor.m_relatedSubstructure);
                    }

                    if (editor.m_relatedPlacements.Any()) {
                        m_relatedPlacements.AddRange(editor.m_relatedPlacements);
                    }

                    if (editor.m_relatedAxisItems.Any()) {
                        m_relatedAxisItems.AddRange(editor.m_relatedAxisItems);
                    }

                    if (editor.m_crossBeamSystem.Any()) {
                        m_crossBeamSystem.AddRange(editor.m_crossBeamSystem);
                    }

                    if (editor.m_TrussElements.Any()) {
                        m_TrussElements.AddRange(editor.m_TrussElements);
                    }

                    if (editor.m_componentArrayItems.Any()) {
                        m_componentArrayItems.AddRange(editor.m_componentArrayItems);
                    }

                    if (editor.m_girderSystemItems.Any()) {
                        m_girderSystemItems.AddRange(editor.m_girderSystemItems);
                    }

                    // Referenced axes are merged by Id, so an axis known at both levels is not
                    // added again.
                    if (editor.m_referencedAxes.Any()) {
                        editor.m_referencedAxes.ForEach(ra =>
                        {
                            if (!m_referencedAxes.Any(r => r.Id == ra.Id))
                                m_referencedAxes.Add(ra);
                        });
                    }
                }

                // update ax data
                ax.Axis = axisData;
                // The associated entry now holds the new data, so shop drawings, arrays and the
                // other later steps work with the regenerated axis.
                ax.Supplementary = supData;


                editors.Add(editor);
            }

            // Editors run only after all of them are prepared, inside one transaction. Associated
            // axes found by the editors are appended to m_associatedAxes, so later update steps
            // include them.
            using (var tx = new InfraImportTransaction(m_revitDocument, "UpdateAssociatedAxis")) {
                tx.Start();
                foreach (var editor in editors) {
                    var message = string.Empty;
                    editor.run(ref message);
                    if (editor.m_associatedAxes.Any()) {
                        m_associatedAxes.AddRange(editor.m_associatedAxes);
                    }
                }

                tx.Commit();
            }
            return true;
        }

        /// <summary>
        /// Builds a new axis between host stations: a straight chord from host to secondary, or a
        /// best-fit line along the host. With a source, its placements and variables are carried
        /// over and restationed; otherwise placement ids are formed from the host ids. Returns
        /// axis, supplementary data and curve.
        /// </summary>
        public virtual (Axis,SupplementaryAxisDefinition,Geometry.Curve3d) CreateAssociatedAxisData(AssociatedAxisDefinition def, ExtendenAxis source, ExtendenAxis host, ExtendenAxis secondary = null, bool matchStation=true)
        {
            // true: create axis on host axis. false: create along host with secondary axis as end curve (bridge rails)
            var isFirst = source != null;

            // Without a secondary axis both ends lie on the host, from StationAtStart to
            // StationAtEnd.
            if (secondary == null)
                secondary = host;

            // With matchStation false both the stationing beginning and the input station are
            // zero.
            var (station0, inputStation) = matchStation ? host.Supplementary.StationingBeginning.defineStationMembers(def.StationAtStart, Units) : (0,0);
            var axisGeometry = def.BestFitLine? buildAxisGeometryByRegresion(host.Axis, def.StationAtStart, def.StationAtEnd, inputStation) :  buildAxisGeometry(host.Axis, def.StationAtStart, secondary.Axis, def.StationAtEnd, inputStation);
            // The source's first placement supplies the orientation; without a source or
            // orientation the default orientation is used.
            var orientation = (isFirst ? source.Axis.placements.FirstOrDefault()?.default_orientation : null) ?? brarerio.model.bridge.PlacementOrientation.BRARERIO_DEFAULT;
            var axisData = axisGeometry.ToAxisDefinition( orientation, m_revitDocument);
            axisData.uid = def.AxisId;
            axisData.id = def.Id.encodeAxisId();
            axisData.geometry.plan_view.station = inputStation;
            // Stations map linearly from the source domain to the new curve's domain. Example:
            // source domain 0 to 200 and new domain 10 to 110 turn station 50 into 10 + 100 * 50 /
            // 200 = 35.
            if (isFirst) {
                axisData.placements = source.Axis.placements;
                axisData.variables = source.Axis.variables;
                // update stationing of all placements
                var geo = source.Axis.geometry.computeSofGeoCurve();
                var exIntrvl = Interval.create(geo.domain().minVal(), geo.domain().maxVal());
                var intrvl = Interval.create(axisGeometry.domain());
                Func<double, double> computeConnectorStationing = s => intrvl.I0 + intrvl.length() * ((s - exIntrvl.I0) / exIntrvl.length()); 

                foreach ( var pl in axisData.placements) {
                    pl.station = computeConnectorStationing(pl.station);
                }

                foreach(var v in axisData.variables) {
                    v.points.ForEach(pt=>pt.station = computeConnectorStationing(pt.station));
                }
            }
            else {
                // Example: a host id decoded as A1 with start placement P3 gives the id A1.P3.
                // When both ends produce the same id, they become A1.P3(0) and A1.P3(1).
                axisData.placements.First().id = String.Format("{0}.{1}", host.Axis.id.decodeAxisId(), def.PlacementAtStart);
                axisData.placements.Last().id = String.Format("{0}.{1}", secondary.Axis.id.decodeAxisId(), def.PlacementAtEnd);

                // items on the same axis needs different placement ids
                if(axisData.placements.First().id == axisData.placements.Last().id) {
                    axisData.placements.First().id += "(0)";
                    axisData.placements.Last().id += "(1)";
                }
            }

            // Placement representation comes from the source when there is one, otherwise from the
            // host; the category is chosen by the overridable GetAssociatedAxisCategory.
            var suppData = new SupplementaryAxisDefinition()
            {
                AxisUid = axisData.uid,
                CoordinateSystem =  CoordinateSystemType.GLOBAL_STATIONING,

                // axis are currently not correctly combined
                // especial tricky case is that the axis copy dependens on orientation (negative station-offset) which is unknown before the conncetor axis is defined in geometry)
                CreatePlacementRepresentation = isFirst ? source.Supplementary.CreatePlacementRepresentation : host.Supplementary.CreatePlacementRepresentation,
                StationingBeginning = station0,
                Category = GetAssociatedAxisCategory()
            };

            return (axisData, suppData, axisGeometry);
        }

        /// <summary>
        /// Evaluates the start point on the start axis and the end point on the end axis, reusing
        /// the start curve when both uids match. The result is a straight curve stationed from
        /// station to station plus the chord length. Example: points 30 apart with station 100 give
        /// stations 100 to 130.
        /// </summary>
        protected static Geometry.Curve3d buildAxisGeometry(Axis axisData, double startStation, Axis endAxis, double endStation, double station = 0)
        {
            var startAxis = axisData.geometry.computeSofGeoCurve();
            var endAx = axisData.uid == endAxis.uid ? startAxis : endAxis.geometry.computeSofGeoCurve();

            var comp = new Geometry.Point3d();
            var compDeriv = new Geometry.Vector3d();
            startAxis.eval(startStation,comp, compDeriv);

            var end = new Geometry.Point3d();
            var endDeriv = new Geometry.Vector3d();
            endAx.eval(endStation,end,endDeriv);

            Geometry.IFCurve3d curve = InfraCurveFactory.CreateAsGeoCurve(new List<DB.XYZ>() {
                            PointConverter.ToXYZ(comp),  PointConverter.ToXYZ(end)
                        }, new List<double>() { station , station + comp.distanceTo(end) });

            return curve;
        }
        /// <summary>
        /// The fit is limited to an interval only when a station differs from the curve domain by
        /// more than 0.0001; otherwise the whole curve is fitted. A failed fit falls back to a
        /// straight chord on the same axis.
        /// </summary>
        protected static Geometry.Curve3d buildAxisGeometryByRegresion(Axis axisData, double startStation, double endStation, double station = 0)
        {
            var axis = axisData.geometry.computeSofGeoCurve();

            var ax = axis.domain();
            Geometry.Interval itvl = null;
            if (!Mathematics.Math.isEqual(ax.start(), startStation,0.0001) || !Mathematics.Math.isEqual(ax.end(),endStation, 0.0001))
            {
                itvl = new Geometry.Interval(startStation, endStation);
            }

            var line = InfraMath.LeastSquaresRegresion(axis, itvl, 0.0001);

            if (line == null) {
                Application.Instance.logWarning("Cannot define best fit curve. Axis Geometry will be created from start to end station");
                return buildAxisGeometry(axisData, startStation, axisData, endStation, station);
            }


            var comp = line.startPoint();
            var end = line.endPoint();

            var compXYZ = PointConverter.ToXYZ(comp);
            var endXYZ = PointConverter.ToXYZ(end);

            Geometry.IFCurve3d curve = InfraCurveFactory.CreateAsGeoCurve(new List<DB.XYZ>() {
                            compXYZ,  endXYZ
                        }, new List<double>() { station , station + comp.distanceTo(end) });

            return curve;
        }

        /// <summary>
        /// Overridable so derived editors can mark the axes they create with another category.
        /// </summary>
        protected virtual AxisCategory GetAssociatedAxisCategory()
        {
            return Infra.AxisCategory.Associated;
        }
    }

}
