/*
 * Revit commands that place an array of adaptive family instances along an infrastructure axis.
 * The concrete command's preprocess resolves the picked element to base-axis data, following a
 * dependent axis to its base axis when needed. It then gathers the candidate adaptive families and
 * lets the user edit an array definition in a dialog. Finally it builds generation options and a
 * ComponentArrayEngine. The fields m_axisData, m_componentData, m_relatedAxisIds and m_engine
 * carry state between these steps, and run fails unless preprocess has filled them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using BrareRio.Revit.Infra.Dialogs;
using BrareRio.Analysis.Import;
using BrareRio.Analysis.Import.Dialogs;
using BrareRio.DBUtils;
using static BrareRio.ExternalCommandBase;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Shared base for component-array commands: supplies target selection, the create step, the
    /// replay key, the definition dialog and the family list, while subclasses fill axis data,
    /// component data and the engine.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [HelpResource("https://help.example/documentation/2020/en/bridge_modeler/cmdref/create/component_array.html", "en", overridePath: true, type: HelpResourceAttribute.HelpResourceType.COMMAND_REFERENCE)]
    [HelpResource("https://help.example/documentation/2020/de/bridge_modeler/cmdref/create/component_array.html", "de", overridePath: false, type: HelpResourceAttribute.HelpResourceType.COMMAND_REFERENCE)]
    public abstract class ComponentArrayCreator : AxisComponentCreator
    {
        /// <summary>
        /// Returned by getReplayStorageKey as the storage key for this command's replay data.
        /// </summary>
        private readonly static string s_ComponentArrayCreatorData = "BRARERIO_SIX_COMPONENT_ARRAY_CREATOR_DATA";
        /// <summary>
        /// True only for 0 &lt; n &lt;= maxN, so n = 0 or any n above maxN is rejected; passed to
        /// getAdaptiveFamilies together with 1.
        /// </summary>
        public static readonly Func<int, int, bool> s_selectionRule = (int n, int maxN) =>
            n > 0 && n <= maxN;

        /// <summary>
        /// Created at the end of preprocess; run fails while it is still null.
        /// </summary>
        protected ComponentArrayEngine m_engine;
        /// <summary>
        /// When non-empty, the edit path of getAdaptiveFamilyData turns its supplemental items into
        /// extra placements; null or empty skips that step.
        /// </summary>
        protected List<RelatedComponentArrayItem> m_relatedElements;

        /// <summary>
        /// Casts the shared component data to an array definition; yields null while
        /// m_componentData is null.
        /// </summary>
        protected ComponentArrayDefinition ComponentArray =>
            (ComponentArrayDefinition)(m_componentData ?? null);

        /// <summary>
        /// Fails when axis data, component data or engine is missing, and also when the engine
        /// returns null or no element ids; one created id is enough for success.
        /// </summary>
        protected override Result run(ref string message)
        {
            if (m_axisData == null || m_componentData == null || m_engine == null)
                return Result.Failed;

            var elementIds = m_engine.CreateItemsAtAxis();

            if (elementIds == null || !elementIds.Any())
                return Result.Failed;

            return Result.Succeeded;
        }

        /// <summary>
        /// The chosen target element is kept in m_element for preprocess to resolve into axis data.
        /// </summary>
        protected override Result select(ref string message)
        {
            m_element = getTargetElement();

            if (m_element == null)
                return Result.Failed;

            return Result.Succeeded;
        }

        protected override ChangeType getChangeType() =>
            ChangeType.Component | ChangeType.Create | ChangeType.ComponentArray;

        protected override string getReplayStorageKey() =>
            s_ComponentArrayCreatorData;

        /// <summary>
        /// Returns null when AQS.IsAQS is set or when the dialog is not confirmed; otherwise
        /// returns the dialog's data and may narrow m_relatedAxisIds. With def null a new
        /// definition is built from the axis, otherwise def is adjusted for editing.
        /// </summary>
        protected ComponentArrayCreatorData getAdaptiveFamilyData(List<Family> families, ComponentArrayDefinition def = null)
        {
            if (AQS.IsAQS)
                return null;

            // symbols.First() is used below, so the families must yield at least one symbol.
            var symbols = families.getFamilySymbols(false);

            if (def == null)
            {
                // Placements are grouped by uid so duplicates collapse to the first one; two
                // placements with uid "a" give one entry taken from the first.
                var placementIds =
                    m_axisData.placements.GroupBy(pl => pl.uid).ToDictionary(pl => pl.First().uid, pl => new AlignmentOptions.PlacementItem
                    {
                        Axis = m_axisData.getAxisName(),
                        Name = pl.First().id,
                        Uid = pl.First().uid,
                        Station = pl.First().station,
                        Export = true,
                        IsSuplementary = false
                    });

                // New definition: no material (-1), rotation mode, and the first symbol as
                // profile.
                def = new ComponentArrayDefinition
                {
                    CrossSectionMode = CrossSectionTransformationMode.Rotation,
                    DependentAxis = m_dependentAxis,
                    Id = string.Empty,
                    MaterialId = -1,
                    MaxDistance = 1.0,
                    Segment = new brarerio.model.bridge.BridgeSegment
                    {
                        Axis = m_axisData,
                        Parameters = new List<brarerio.model.bridge.SectionParameter>()
                    },
                    Locations = new ComponentLocationData
                    {
                        Axis = m_axisData,
                        CreatePlacements = true,
                        Orientation = !m_axisData.placements.Any() ? brarerio.model.bridge.PlacementOrientation.RelativeToElementFace : m_axisData.placements.First().default_orientation ?? brarerio.model.bridge.PlacementOrientation.RelativeToElementFace,
                        ApplyRotations = false,
                        PlacementIds = placementIds
                    },
                    VerticalSections = (m_axisData.placements.FirstOrDefault(pl => pl.default_orientation != null)?.default_orientation ?? brarerio.model.bridge.PlacementOrientation.RelativeToStructure) == brarerio.model.bridge.PlacementOrientation.RelativeToStructure,
                    ProfileName = symbols.First().FamilyName,
                    SymbolName = symbols.First().Name,
                    SymbolId = symbols.First().Id.IntegerValue
                };
            }
            else
            {
                // If the stored symbol is no longer among the current symbols, the definition
                // falls back to the first symbol.
                if (def.getFamilySymbol(symbols) == null)
                {
                    def.ProfileName = symbols.First().FamilyName;
                    def.SymbolName = symbols.First().Name;
                    def.SymbolId = symbols.First().Id.IntegerValue;
                }

                // Supplementary placements are dropped and the rest re-keyed by uid; supplementary
                // ones are rebuilt below from the related elements.
                def.Locations.PlacementIds = def.Locations.PlacementIds.Where(pl => !pl.Value.IsSuplementary).ToDictionary(pl => pl.Value.Uid, pl => pl.Value);

                if (m_relatedElements != null && m_relatedElements.Any())
                {
                    var main = m_axisData.geometry.computeSofGeoCurve();
                    // The main curve's domain limits which supplemental stations get a placement.
                    var range = main.domain();
                    // On a dependent axis the stored station lies on the dependent curve; it is
                    // mapped back to the main-axis station that placements carry.
                    var dependent = def.DependentAxis == null ? null : InfraCurveFactory.computeSofDependentCurve(m_axisData, def.DependentAxis.Offsets[DependentAxisDefinition.OffsetDirection.U], def.DependentAxis.Offsets[DependentAxisDefinition.OffsetDirection.V], main);

                    foreach (var elem in m_relatedElements)
                    {
                        // Non-supplemental items, or any item when there is no dependent axis,
                        // keep their stored station unchanged.
                        double onMain = dependent == null || !elem.Definition.IsSupplemental ? elem.Definition.Station : InfraCurveFactory.mapFromDependentAxis(main, dependent, elem.Definition.Station, BrareRio.Geometry.Curve3d.EvaluationMode.kExact);
                        // Supplemental items whose main-axis station falls outside the curve
                        // domain are skipped.
                        if (elem.Definition.IsSupplemental && range.contains(onMain))
                        {
                            // The nearest existing placement by station distance names the new
                            // one; with no placements a placeholder with id "P" and a fresh Guid
                            // uid is used.
                            brarerio.model.bridge.Placement station = m_axisData.placements.Any() ? m_axisData.placements.MinBy(pl => Math.Abs(pl.station - onMain)) : new brarerio.model.bridge.Placement { id = "P", uid = Guid.NewGuid().ToString() };
                            // n counts supplementary entries already added, so suffixes run 0, 1,
                            // 2 across all stations; nearest placement "P1" with uid "u" gives
                            // "P1-0"/"u-0", then "P1-1"/"u-1".
                            int n = def.Locations.PlacementIds.Count(pl => pl.Value.IsSuplementary);

                            var placement = new AlignmentOptions.PlacementItem
                            {
                                Axis = m_axisData.getAxisName(),
                                Name = $"{station.id}-{n}",
                                Uid = $"{station.uid}-{n}",
                                Station = onMain,
                                Export = true,
                                IsSuplementary = true
                            };

                            // The indexer overwrites any entry that has the same uid instead of
                            // throwing.
                            def.Locations.PlacementIds[placement.Uid] = placement;
                        }
                    }
                }
            }

            var box = new IxComponentArrayWindow(m_UIDocument, m_axisData, symbols, m_isDependentAxis, def, m_relatedAxisIds);
            // Makes the Revit main window the dialog's owner before it is shown modally.
            WindowHandle.setRevitAsOwner(box);

            var result = box.ShowDialog();

            // A dialog closed without confirming returns null, which preprocess turns into
            // Cancelled.
            if (!result.HasValue || !result.Value)
                return null;

            var ixData = box.getData().IxComponent;
            var outData = ixData.RawData();

            // Keeps only dependent related axes and those referenced by Function-type segment
            // parameters in the confirmed definition.
            if (m_relatedAxisIds.Any())
            {
                var related = outData.Segment.Parameters.Where(p => p.type == brarerio.model.bridge.ParameterVariation.Function).Select(p => p.axis_id).ToList();
                m_relatedAxisIds = m_relatedAxisIds.Where(ra => ra.IsDependentAxis || related.Contains(ra.Id)).ToList();
            }

            return ixData;
        }

        /// <summary>
        /// With loadDefault false, returns the adaptive families as found; otherwise it removes
        /// families reserved for profiles, substructures, railings and girder references, then adds
        /// default array families.
        /// </summary>
        public static List<Family> getArrayFamilies(Document rvtDoc, bool loadDefault = true)
        {
            var input = rvtDoc.getAdaptiveFamilies(1, s_selectionRule);

            if (!loadDefault)
                return input;

            // Reserved names are compared without file extension against family names.
            var nonrelevant = InfraExtension.getProfileFamilyName()
                                           .Concat(InfraExtension.getSubstructureFamilyName())
                                           .Concat(InfraExtension.getRailingFamilyNames())
                                           .Concat(InfraExtension.getGirderReferenceFamilies())
                                           .Select(fm => Path.GetFileNameWithoutExtension(fm)).ToList();

            input = input.Where(fm => !nonrelevant.Contains(fm.Name)).ToList();

            var html = InfraExtension.getComponentArrayFamilies();

            if (html == null)
                return input;
            else
            {
                // getDefaultFamilies may change the document, so input is checked for family
                // objects that are no longer valid.
                var families = getDefaultFamilies(rvtDoc, input, html);

                // If any is invalid, the list is queried again with the same filter instead of
                // appending; otherwise the returned defaults, when not null, are appended.
                if (input.Any(fm => !fm.IsValidObject))
                    input = rvtDoc.getAdaptiveFamilies(1, s_selectionRule).Where(fm => !nonrelevant.Contains(fm.Name)).ToList();
                else if (families != null)
                    input.AddRange(families);
            }

            return input;
        }
    }

    /// <summary>
    /// Command that creates a new component array on the picked axis.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CreateComponentArray : ComponentArrayCreator
    {
        protected override Result preprocess(ref string message)
        {
            if (m_element == null)
                return Result.Failed;

            m_isDependentAxis = AxisModeler.isDependentAxis(m_element);

            // For a dependent axis, m_element is replaced by its base axis, whose data is read and
            // linked back to the dependent-axis data.
            if (m_isDependentAxis)
            {
                m_dependentAxis = AxisModeler.readDependentAxisData(m_element);
                if (m_dependentAxis == null)
                {
                    message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA_DEPENDENT_AXIS");
                    return Result.Failed;
                }

                m_element = getRelatedAxis(m_dependentAxis);
                if (m_element == null)
                {
                    message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_BASE_AXIS");
                    return Result.Failed;
                }

                m_axisData = AxisModeler.readAxisData(m_element);
                if (m_axisData == null)
                {
                    message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA");
                    return Result.Failed;
                }

                m_dependentAxis.Axis = m_axisData;
            }
            else
            {
                m_axisData = AxisModeler.readAxisData(m_element);
                if (m_axisData == null)
                {
                    message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA");
                    return Result.Failed;
                }
            }
            // In both branches m_element is now the base axis element.
            AxisModeler.setLocation(m_axisData, m_element);

            var families = ComponentArrayCreator.getArrayFamilies(m_revitDocument);

            // Unlike the axis errors, this replaces any earlier message text instead of appending.
            if (!families.Any())
            {
                message = InfraResources.Instance.Provider.GetString("SIX_COMPONENT_ERROR_NO_FAMILIES");
                return Result.Failed;
            }

            // Related axes must be set before the dialog, which may narrow them after
            // confirmation.
            m_relatedAxisIds = searchRelatedAxis();
            var result = getAdaptiveFamilyData(families);

            // A missing result or missing selected family counts as a user cancel, not a failure.
            if (result == null || result.SelectedFamily == null)
                return Result.Cancelled;

            // Each new array gets a fresh Guid id, later reused as the generation name.
            m_componentData = result.RawData();
            ((ComponentArrayDefinition)m_componentData).Id = Guid.NewGuid().ToString();

            // Reattaches the dependent-axis data, which is linked to the base axis data above.
            if (m_isDependentAxis)
                ((ComponentArrayDefinition)m_componentData).DependentAxis = m_dependentAxis;

            m_op = new ParametricModelGenerationOptions
            {
                CombineElements = true,
                CrossSectionMode = CabdModel.ParametricCrossSectionMode.ReferencePoints,
                Material = m_revitDocument.getElement<Material>(new ElementId(((ComponentArrayDefinition)m_componentData).MaterialId)),
                UpdateElements = false,
                ProfilePath = m_loadableProfile,
                ProfileTypeName = result.SelectedFamily.Name,
                ProfileFamilySource = result.SelectedFamily,
                ComponentDocument = m_revitDocument,
                ComponentSource = m_component,
                Converter = SystemConverter,
                Name = ((ComponentArrayDefinition)m_componentData).Id
            };

            (m_parameterFields, m_extension) = defineAxisParameterFields();

            // The engine works from the dialog result and the confirmed definition; if
            // processAxisData fails, preprocess fails and run never creates items.
            m_engine = new ComponentArrayEngine(m_axisData, result, m_componentData as ComponentArrayDefinition, m_relatedAxisIds)
            {
                Fields = m_parameterFields
            };

            if (!m_engine.processAxisData())
                return Result.Failed;

            return Result.Succeeded;
        }
    }
}
