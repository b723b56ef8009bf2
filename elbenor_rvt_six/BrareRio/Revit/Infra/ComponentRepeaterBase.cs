/*
 * Creates and edits a repeated adaptive component laid out along an alignment axis, through one
 * shared abstract base and two commands built on it. ComponentRepeaterBase prepares the repeater
 * definition shown in the input window. Its run step then passes that definition, the related
 * axes, the parameter fields and any existing components to ComponentRepeaterProcessManager, which
 * generates the model. RepeateComponent saves and restores its definition as journal replay data
 * under its own key, while EditRepeater reads the definition from a picked element, refreshes the
 * axis data in preprocess, gathers matching existing instances and reuses the same generation
 * path. EditComponentManger picks an element and hands it to EditRepeater or EditComponent,
 * depending on whether the element is a repeater item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.Xml.Serialization;
using BrareRio.Revit.Infra.Dialogs;
using static BrareRio.Analysis.Import.Dialogs.AlignmentOptions;
using static BrareRio.Analysis.Import.CabdModel;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.DBUtils;
using brarerio.model.bridge;

namespace BrareRio.Revit.Infra
{
    public abstract class ComponentRepeaterBase : CreateComponent
    {
        /// <summary>
        /// Existing repeater item instances to update. Only EditRepeater.preprocessComponents sets
        /// it, so on creation it stays null when passed to the process manager as Existing.
        /// </summary>
        protected List<RelatedComponent> m_relatedComponents;

        /// <summary>
        /// Direct cast, so any non-null m_componentData is assumed to be a
        /// ComponentRepeaterDefinition; yields null only when no component data is set.
        /// </summary>
        protected ComponentRepeaterDefinition RepeaterDefinition => m_componentData != null ? (ComponentRepeaterDefinition)m_componentData : null;

        protected override ComponentWindowBase CreateInputWindow(ComponentDefinition source, List<FamilySymbol> symbols)
        {
            var sourceRepeater = source as ComponentRepeaterDefinition;
            if (sourceRepeater == null)
            {
                // Groups placements by uid so duplicates collapse into one item keyed by that uid,
                // taking id and station from the first entry; e.g. placements with uids a, a, b
                // give two items. Every item starts exported and non-supplementary.
                var placements = m_axisData.placements.GroupBy(pl => pl.uid).ToDictionary(pl => pl.First().uid, pl => new PlacementItem()
                {
                    Axis = m_axisData.getAxisName(),
                    Name = pl.First().id,
                    Uid = pl.First().uid,
                    Station = pl.First().station,
                    Export = true,
                    IsSuplementary = false
                });
                // Default definition for a first run. Orientation comes from the first placement's
                // default, or UNSPECIFIED when there are none. VerticalSections is true when the
                // first placement with a default orientation is ON_AXIS, or when no placement has
                // one. symbols.First() throws on an empty list, so at least one symbol is
                // required.
                sourceRepeater = new ComponentRepeaterDefinition()
                {
                    Locations = new ComponentLocationData()
                    {
                        Axis = m_axisData,
                        CreatePlacements = true,
                        PlacementIds = placements,
                        Orientation = m_axisData.placements.Any() ? (m_axisData.placements.First().default_orientation ?? PlacementOrientation.UNSPECIFIED) : PlacementOrientation.UNSPECIFIED,
                        ApplyRotations = true,
                    },
                    CrossSectionMode = CrossSectionTransformationMode.Udeformed,
                    DependentAxis = m_dependentAxis,
                    Id = string.Empty,
                    MaterialId = -1,
                    MaxDistance = 1.0,
                    Segment = new BridgeSegment()
                    {
                        Axis = m_axisData,
                        Parameters = new List<SectionParameter>()
                    },
                    VerticalSections = (m_axisData.placements.FirstOrDefault(pl => pl.default_orientation.HasValue)?.default_orientation.Value ?? PlacementOrientation.ON_AXIS) == PlacementOrientation.ON_AXIS,
                    ProfileName = symbols.First().FamilyName,
                    SymbolName = symbols.First().Name,
                    SymbolId = symbols.First().Id.IntegerValue,
                    SectionOnDiscontinuities = true
                };
            }
            else
            {
                // When the stored symbol is not among the available symbols, the definition falls
                // back to the first symbol's family, name and id.
                if (InfraExtension.getFamilySymbol(source, symbols) == null)
                {
                    sourceRepeater.ProfileName = symbols.First().FamilyName;
                    sourceRepeater.SymbolName = symbols.First().Name;
                    sourceRepeater.SymbolId = symbols.First().Id.IntegerValue;
                }
                // Drops supplementary placements and rekeys the rest by their own Uid.
                // ToDictionary throws if two kept items share a Uid.
                sourceRepeater.Locations.PlacementIds = sourceRepeater.Locations.PlacementIds.Where(pl => !pl.Value.IsSuplementary)
                    .ToDictionary(pl => pl.Value.Uid, pl => pl.Value );
            }
            // The window receives either the new default definition or the adjusted stored one.
            var window = new IxComponentRepeaterWindow(m_UIDocument, m_axisData, symbols, m_isDependentAxis, sourceRepeater, m_relatedAxisIds);
            return window;
        }

        protected override string DefineComponentName(ComponentDefinition data = null)
        {
            // Ignores its argument and returns a fresh GUID, so every call yields a different
            // name.
            return Guid.NewGuid().ToString();
        }

        protected override Autodesk.Revit.UI.Result run(ref string message)
        {
            // Both the axis and a repeater definition must be present. Otherwise the command
            // reports Failed before any generation.
            if (m_axisData == null || RepeaterDefinition == null)
            {
                return Autodesk.Revit.UI.Result.Failed;
            }

            if (!createGeometryElement(m_op))
            {
                return Autodesk.Revit.UI.Result.Failed;
            }
            return Autodesk.Revit.UI.Result.Succeeded;
        }

        
        protected override bool createGeometryElement(ParametricModelGenerationOptions op)
        {
            // The using declaration disposes the builder when the method returns. Existing is null
            // when creating and holds the matched instances when editing.
            using var builder = new ComponentRepeaterProcessManager(m_app, m_revitDocument, RepeaterDefinition, op)
            {
                RelatedAxes = m_relatedAxisIds,
                ParameterFields = m_parameterFields,
                Extension = m_extension,
                Existing = m_relatedComponents
            };
            // An initialization failure returns false, which run turns into Failed.
            if (!builder.initialize())
            {
                return false;
            }

            // The message from generation is discarded; only Succeeded counts as success.
            var res = builder.processModelGeneration(out string _);
            return res == Autodesk.Revit.UI.Result.Succeeded;
        }





        /// <summary>
        /// Interactive pick limited by RepeaterSelectionFilter. Any exception from PickObject,
        /// including the one Revit raises when the user cancels, yields null.
        /// </summary>
        public static Element SelectComponentRepeater(UIDocument uiDoc)
        {
            Element element;
            Reference reference;
            RepeaterSelectionFilter filter = new RepeaterSelectionFilter();
            try
            {
                reference = uiDoc.Selection.PickObject(ObjectType.Element, filter
                    , InfraResources.Instance.Provider.GetString("SIX_COMPONENT_SELECT"));
            }
            catch (Exception)
            {
                reference = null;
                return null;
            }

            element = uiDoc.Document.getElement(reference);
            return element;
        }



        
        /// <summary>
        /// Accepts only adaptive family instances that StructuralComponentRepeater recognises as
        /// repeater items.
        /// </summary>
        private class RepeaterSelectionFilter : Autodesk.Revit.UI.Selection.ISelectionFilter
        {
            public RepeaterSelectionFilter() { }
            public bool AllowElement(Element elem)
            {
                // Null elements are rejected before the type test.
                if (elem == null) return false;

                if ((elem is FamilyInstance) && AdaptiveComponentInstanceUtils.IsAdaptiveComponentInstance(elem as FamilyInstance)
                    && StructuralComponentRepeater.IsRepeaterItem(elem))
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Accepts every reference, so element-level filtering in AllowElement decides what can
            /// be picked.
            /// </summary>
            public bool AllowReference(Reference r, XYZ p)
            {
                return true;
            }
        }
    }
    /**
     * Create a component repeater along an axis
     */
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class RepeateComponent : ComponentRepeaterBase
    {
        /// <summary>
        /// Journal key for replay data of the create command. It differs from the editor's key, so
        /// the two commands' replay data stay apart.
        /// </summary>
        private const string s_ComponentRepeaterData = "BRARERIO_SIX_COMPONENT_REPEATER_DATA";

        protected override string getReplayStorageKey() { return s_ComponentRepeaterData; }
        protected override void setReplayComponentCreatrorData(ComponentDefinition def)
        {
            var rep = def as ComponentRepeaterDefinition;
            if (rep == null) { return; }
            // Only repeater definitions are written, in their serializable form; any other
            // definition type is ignored silently.
            this.writeReplayDataToJournal(getReplayStorageKey(), rep.asSerializable());
        }


        protected override (ComponentDefinition, FamilySymbol) getReplayComponentCreatrorData(List<Family> families)
        {
            // Replay needs both journal data and at least one family. Otherwise, or when no stored
            // definition is found, (null, null) is returned.
            if (RevitJournalData.Any() && families != null && families.Any())
            {
                var serializableDef = this.getReplayData<ComponentRepeaterSerializableDefinition>(getReplayStorageKey());
                if (serializableDef == null)
                {
                    return (null, null);
                }
                var def = serializableDef.toDefinition();
                // The family symbol is resolved from the given families and returned with the
                // rebuilt definition.
                var symbol = def.setFamilySymbol(families);
                return (def, symbol);
            }
            return (null, null);
        }
        protected override ChangeType getChangeType()
        {
            // Flags are combined with bitwise OR to mark a component creation.
            return ChangeType.Component | ChangeType.Create;
        }
    }

    /// <summary>
    /// Modify a component repeater based on its stored data
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class EditRepeater : ComponentRepeaterBase
    {
        private const string s_ComponentRepeaterEditorData = "BRARERIO_SIX_COMPONENT_REPEATER_EDITOR_DATA";

        protected override string getReplayStorageKey() { return s_ComponentRepeaterEditorData; }
        protected override ChangeType getChangeType()
        {
            return ChangeType.Component | ChangeType.Modify;
        }

        protected override Autodesk.Revit.UI.Result select(ref string message)
        {

            // A preselected element, set through SetPreselectedElement, is reused; only when none
            // exists is the user asked to pick.
            m_element = m_element ?? SelectComponentRepeater(m_UIDocument);
            if (m_element == null)
            {
                return Autodesk.Revit.UI.Result.Cancelled;
            }
            // An element without stored repeat data ends the command as Cancelled rather than
            // Failed.
            m_componentData = m_element.ReadRepeatData();
            if (m_componentData == null)
            {
                return Autodesk.Revit.UI.Result.Cancelled;
            }
            m_component = m_element;
            return Autodesk.Revit.UI.Result.Succeeded;
        }

        protected override Autodesk.Revit.UI.Result preprocess(ref string message)
        {
            // Requires select to have run successfully first.
            if (m_element == null || m_componentData == null)
            {
                return Autodesk.Revit.UI.Result.Failed;
            }
            var serializableDef = RepeaterDefinition;
            if (serializableDef == null)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_COMPONENT_ERROR_NO_DATA");
                return Result.Failed;
            }
            // The axis comes from the stored segment. It is refreshed from the current document
            // only when its uid is valid, and then both the segment and the locations are updated
            // so they match the refreshed axis.
            m_axisData = serializableDef.Segment.Axis;
            if (m_axisData.uid != AxisModeler.InvalidId)
            {
                m_axisData = checkCurrentAxisData(m_axisData);
                serializableDef.Segment.UpdateFromAxis(m_axisData);
                serializableDef.Locations.UpdateFromAxis(m_axisData);
            }
            m_isDependentAxis = serializableDef.DependentAxis != null;
            // The dependent axis is first pointed at the refreshed main axis and then refreshed
            // itself.
            if (m_isDependentAxis)
            {
                serializableDef.DependentAxis.Axis = m_axisData;
                serializableDef.DependentAxis = checkCurrentAxisData(serializableDef.DependentAxis);
                m_dependentAxis = serializableDef.DependentAxis;
            }
            // At least one adaptive family must exist in the document, or the edit fails with a
            // message.
            var families = AxisComponentCreator.getAdaptiveFamilies(m_revitDocument, true);
            if (!families.Any())
            {
                message = InfraResources.Instance.Provider.GetString("SIX_COMPONENT_ERROR_NO_FAMILIES");
                return Result.Failed;
            }

            // Related axes must be found before generation, since createGeometryElement passes
            // them to the builder.
            m_relatedAxisIds = searchRelatedAxis();

            (var def, var symbol) = getAdaptiveFamilyData(families, serializableDef);

            // A missing definition or symbol returns Cancelled, not Failed.
            if (def == null || symbol == null)
            {
                return Result.Cancelled;
            }
            // The returned definition replaces the stored one, and the refreshed dependent axis is
            // copied back onto it.
            m_componentData = def;
            if (m_isDependentAxis)
            {
                m_componentData.DependentAxis = m_dependentAxis;
            }

            // An empty profile path means the family could not be accessed, and the edit fails.
            m_loadableProfile = m_app.generateLoadableProfile(symbol.Family);
            if (string.IsNullOrEmpty(m_loadableProfile))
            {
                message = InfraResources.Instance.Provider.GetString("SIX_COMPONENT_ERROR_NO_ACCESS_FAMILY");
                return Result.Failed;
            }
            // Options for updating in place: UpdateElements is on, the picked element is the
            // component source, and the name is the definition's Id. preprocessComponents later
            // uses that Id to match instances.
            m_op = new ParametricModelGenerationOptions()
            {
                CombineElements = true,
                CrossSectionMode = ParametricCrossSectionMode.ReferencePoints,
                Material = m_revitDocument.getElement<Material>(new ElementId(m_componentData.MaterialId)),
                UpdateElements = true,
                ProfilePath = m_loadableProfile,
                ProfileTypeName = symbol.Name,
                ProfileFamilySource = symbol,
                ComponentDocument = m_revitDocument,
                ComponentSource = m_element,
                Converter = SystemConverter,
                Name = m_componentData.Id
            };



            (var paramFields, var extension) = defineAxisParameterFields();

            // Stored in fields because both createGeometryElement and each RelatedComponent read
            // them.
            m_parameterFields = paramFields;
            m_extension = extension;

            // Must run last, since each RelatedComponent copies m_loadableProfile,
            // m_op.ProfileFamilySource, m_parameterFields and m_extension.
            preprocessComponents();
            return Autodesk.Revit.UI.Result.Succeeded;
        }

        protected virtual void preprocessComponents()
        {
            // Every adaptive instance in the document is checked, not only those under the picked
            // element.
            var items = InfraExtension.getAdaptiveFamilyInstances(m_revitDocument);
            var relatedComponents = items.Select((it) =>
                {
                    (var rep, var itemDef) = it.ReadRepeatItemData();
                    // Keeps only instances whose stored repeater Id equals this definition's Id;
                    // the rest become null and are filtered out.
                    if (rep == null || itemDef == null || rep.Id != m_componentData.Id)
                    {
                        return null;
                    }
                    var comp = new RelatedComponent()
                    {
                        Instance = it,
                        Definition = itemDef,
                        LoadableFamily = m_loadableProfile,
                        Profile = m_op.ProfileFamilySource,
                        ParameterFields = m_parameterFields,
                        Extension = m_extension,
                        Trigger = getChangeType(),
                        Repeater = RepeaterDefinition
                    };
                    return comp;
                }).Where(it => it != null).GroupBy(it => it.Instance.Symbol.Family.Id.IntegerValue)
                .Select(gp => gp.First()).OrderBy(it => it.Definition.Segment.start_placement.station).ToList()
                ;
            m_relatedComponents = relatedComponents;
        }
    }

    /// <summary>
    /// External Command Of Modify
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class EditComponentManger : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Cancels when no element was picked or accepted.
            var element = GetElement(commandData.Application.ActiveUIDocument);
            if (element == null)
            {
                return Result.Cancelled;
            }
            // The chosen command runs with the same command data, message and element set.
            var cmd = GenerateCommand(element);
            return cmd.Execute(commandData, ref message, elements);
        }

        protected virtual IExternalCommand GenerateCommand(Element target)
        {
            AxisComponentCreator res;
            // Elements that are not repeater items go to the general component editor.
            if (!StructuralComponentRepeater.IsRepeaterItem(target))
            {
                res = new EditComponent();
            }
            else
            {
                res = new EditRepeater();
            }
            // Preselecting the element lets the command's select step skip the pick.
            res.SetPreselectedElement(target);
            return res;
        }

        protected virtual Element GetElement(UIDocument UiDoc)
        {
            // Picks any model component the EditComponent filter allows, so both plain and
            // repeater components can be chosen.
            var element = EditComponent.selectModelComponent(UiDoc, true);
            return element;
        }
    }

    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class ContextualEditComponentManger : EditComponentManger
    {
        protected override Element GetElement(UIDocument UiDoc)
        {
            var ids = UiDoc.Selection.GetElementIds();
            // A single current selection is reused only if the component filter accepts it. With
            // zero or several selected elements, or a rejected one, the user picks instead.
            if (ids.Count == 1)
            {
                var filter = new EditComponent.ComponentSelectionFilter(true);
                var element = UiDoc.Document.getElement(ids.First());
                if (filter.AllowElement(element))
                {
                    return element;
                }
            }
            var res = EditComponent.selectModelComponent(UiDoc, true);
            return res;
        }
    }

    /// <summary>
    /// Serializable editor data for an axis curve, with a static key and a string-to-string
    /// CurveMap.
    /// </summary>
    [Serializable]
    class AxisCurveEditorData : GeometryEditorData
    {
        public static readonly string Sof_Key = "BRARERIO_SIX_AXIS_CURVE_EDITOR";
        public Dictionary<string, string> CurveMap;
    }
}
