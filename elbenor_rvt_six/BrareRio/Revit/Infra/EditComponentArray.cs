/*
 * Commands that edit, or detach, an array of adaptive component instances placed along an axis,
 * plus the data classes that store such an array on each instance. Each command picks a target
 * element, then preprocess reads the stored definition, brings its axis placements up to date,
 * gathers the instances already tagged with the same array id, and asks the user for new settings
 * before handing everything to the engine. The disconnect variant instead strips the stored array
 * data from every related instance. Definitions are converted to a serializable form, with the
 * axis as a JSON string, and back, and each load re-keys placements by axis uid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;

using BrareRio.DBUtils;
using BrareRio.Analysis.Import.Dialogs;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.Revit.Infra.Dialogs;
using brarerio.model.geometry;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Edits an existing array in place: the target is picked with a filter that admits only
    /// elements carrying array data, and its stored settings seed the dialog.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class EditComponentArray : ComponentArrayCreator
    {
        private const String s_ComponentArrayEditorData = "BRARERIO_SIX_COMPONENTARRAY_EDITOR_DATA";

        /// <summary>
        /// Kept separate from the creator's key so edit replays do not read or overwrite creation
        /// replays.
        /// </summary>
        protected override String getReplayStorageKey()
        {
            return s_ComponentArrayEditorData;
        }

        protected override ChangeType getChangeType()
        {
            return ChangeType.Component | ChangeType.Modify | ChangeType.ComponentArray;
        }

        protected override Element getTargetElement()
        {
            var el = SelectComponentArrayItem(m_UIDocument);
            if (el == null)
                return null;

            return el;
        }

        /// <summary>
        /// Revit's PickObject throws when the user cancels the pick, so every exception,
        /// cancellation included, is turned into a null result.
        /// </summary>
        public static Element SelectComponentArrayItem(UIDocument uiDoc)
        {
            var SelectionFilter = new ComponentArraySelectionFilter();
            Reference ref_;

            try
            {
                ref_ = uiDoc.Selection.PickObject(
                    ObjectType.Element,
                    SelectionFilter,
                    InfraResources.Instance.Provider.GetString("SIX_COMPONENTARRAY_SELECT"));

            }
            catch (Exception)
            {
                ref_ = null; return null;
            }

            var element = uiDoc.Document.getElement(ref_);

            return element;
        }

        /// <summary>
        /// Order matters here: the axis is refreshed before the dependent axis is tied to it, and
        /// m_componentData is set before preprocessComponents collects the instances that share its
        /// id.
        /// </summary>
        protected override Result preprocess(ref String message)
        {
            if (m_element == null)
                return Result.Failed;

            ComponentArrayDefinition componentData = ComponentArrayEngine.ReadComponentArrayData(m_element);
            if (componentData == null)
            {
                message +=
                    InfraResources.Instance.Provider.GetString("SIX_COMPONENT_ERROR_NO_DATA");
                return Result.Failed;
            }

            // A definition built with the default constructor carries an axis whose uid is
            // AxisModeler.InvalidId, so the refresh below runs only for arrays that were bound to
            // a real axis.
            m_axisData = componentData.Locations.Axis;
            if (m_axisData.uid != AxisModeler.InvalidId)
            {
                m_axisData = checkCurrentAxisData(m_axisData);
                // Both the locations and the segment re-key their placements against the refreshed
                // axis, so placements whose stations have moved are picked up.
                componentData.Locations.UpdateFromAxis(m_axisData);
                componentData.Segment.UpdateFromAxis(m_axisData);

            }

            m_isDependentAxis = componentData.DependentAxis != null;
            if (m_isDependentAxis)
            {
                // The dependent axis is re-linked to the refreshed main axis before it is checked
                // itself, and the result is kept so it can be put back after the dialog replaces
                // m_componentData.
                componentData.DependentAxis.Axis = m_axisData;
                componentData.DependentAxis = checkCurrentAxisData(componentData.DependentAxis);
                m_dependentAxis = componentData.DependentAxis;
            }


            var families = getArrayFamilies(m_revitDocument, true);
            if (families.Any() == false)
            {
                message = InfraResources.Instance.Provider.GetString("SIX_COMPONENT_ERROR_NO_FAMILIES");
                return Result.Failed;
            }
            m_relatedAxisIds = searchRelatedAxis();

            m_componentData = componentData;
           
            preprocessComponents();

            ComponentArrayCreatorData dialogData = getAdaptiveFamilyData(families, componentData);

            if (dialogData == null ||
                dialogData.SelectedFamily == null)
                return Result.Cancelled;

            // The dialog's raw data replaces the stored definition, but the id is copied back so
            // the edited array keeps the identity that preprocessComponents used to find its
            // instances.
            m_componentData = dialogData.RawData();
            m_componentData.Id = componentData.Id;
            if (m_isDependentAxis)
            {
                m_componentData.DependentAxis = m_dependentAxis;
            }
       
            // Create component
            m_op = new ParametricModelGenerationOptions()
            {
                CombineElements = true,
                CrossSectionMode = BrareRio.Analysis.Import.CabdModel.ParametricCrossSectionMode.ReferencePoints,
                Material = m_revitDocument.getElement<Material>(new ElementId(m_componentData.MaterialId)),
                UpdateElements = false,
                ProfilePath = m_loadableProfile,
                ProfileTypeName = dialogData.SelectedFamily.Name,
               ProfileFamilySource = dialogData.SelectedFamily,
                ComponentDocument = m_revitDocument,
                ComponentSource = m_component,
                Converter = SystemConverter,
                Name = m_componentData.Id,
            };

            // Item1 holds the parameter fields handed to the engine and Item2 the extension value
            // kept in m_extension.
            var axisFields = defineAxisParameterFields();
            m_parameterFields = axisFields.Item1;
            m_extension = axisFields.Item2;

            m_engine = new ComponentArrayEngine(m_axisData,dialogData,m_componentData as ComponentArrayDefinition,m_relatedAxisIds) { Fields = m_parameterFields };
            if (!m_engine.processAxisData())
                return Result.Failed;

            // Passes the instances already tagged with this array's id to the engine, so it starts
            // from the items that exist in the model.
            if (m_relatedElements != null && m_relatedElements.Any())
                m_engine.SetExistingInstances(m_relatedElements);
            
            return Result.Succeeded;
        }

        /// <summary>
        /// Admits generic forms only inside family documents, with no data check, and admits
        /// adaptive component instances only when they carry array data; any other element is
        /// rejected.
        /// </summary>
        internal class ComponentArraySelectionFilter : ISelectionFilter
        {
            public bool AllowElement(Autodesk.Revit.DB.Element elem)
            {
                if (elem == null)
                    return false;

                if (elem.Document.IsFamilyDocument && elem is GenericForm)
                    return true;
                if ((elem is FamilyInstance) && AdaptiveComponentInstanceUtils.IsAdaptiveComponentInstance(elem as FamilyInstance))
                {
                    ComponentArrayDefinition d = ComponentArrayEngine.ReadComponentArrayData(elem);
                    if (d == null)
                        return false;

                    return true;
                }
                return false;
            }

            /// <summary>
            /// Every reference is accepted, so filtering is decided entirely by AllowElement.
            /// </summary>
            public bool AllowReference(Reference r, XYZ p)
            {
                return true;
            }
        }


        /// <summary>
        /// Reads the array data from each adaptive instance that matches the selection rule and
        /// keeps only those whose stored id equals ComponentArray.Id; instances without data or
        /// with another id are dropped, and an empty list results when none match.
        /// </summary>
        protected void preprocessComponents()
        {
            var families = m_revitDocument.getAdaptiveFamilyInstances(1, ComponentArrayCreator.s_selectionRule);
            var assigned_items = families.Select(it =>
            {
                ComponentArrayDefinition d = ComponentArrayEngine.ReadComponentArrayData(it);
                if (d == null || d.Id != ComponentArray.Id)
                    return null;

                return new RelatedComponentArrayItem
                {
                    Instance = it,
                    Definition = d
                };
            }).Where(it => it != null).ToList();
            m_relatedElements = assigned_items;
        }
    }


    /// <summary>
    /// Skips the interactive pick when exactly one element is already selected and the filter
    /// accepts it; otherwise, for an empty, multiple or rejected selection, it falls back to
    /// picking.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ContextualEditComponentArray : EditComponentArray
    {
        protected override Autodesk.Revit.DB.Element getTargetElement()
        {
            
            var selection = m_UIDocument.Selection.GetElementIds();
            if (selection.Count == 1)
            {
                var filter = new EditComponentArray.ComponentArraySelectionFilter();
                var component = m_UIDocument.Document.getElement(selection.First());
                if (filter.AllowElement(component))
                    return component;

            }

            return base.getTargetElement();
        }
    }

    /// <summary>
    /// Detaches the instances of an array: they stay in the model, but the key that ties them to
    /// the array is removed from each one.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class DisconnectComponentArray : EditComponentArray
    {
        protected override ChangeType getChangeType()
        {
            return ChangeType.Component | ChangeType.Disconnect | ChangeType.ComponentArray;
        }

        /// <summary>
        /// Unlike the edit path, no dialog is shown and no engine is built; the axis is taken from
        /// the segment and copied into the locations so both refer to the same object.
        /// </summary>
        protected override Result preprocess(ref String message )
        {
            if (m_element == null)
                return Result.Failed;

            ComponentArrayDefinition componentData = ComponentArrayEngine.ReadComponentArrayData(m_element);
            if (componentData == null)
            {
                message +=
                    InfraResources.Instance.Provider.GetString("SIX_COMPONENT_ERROR_NO_DATA");
                return Result.Failed;
            }

            m_component = m_element;
            m_componentData = componentData;
            m_axisData = componentData.Segment.Axis;
            componentData.Locations.Axis = m_axisData;
            preprocessComponents();
            return Result.Succeeded;
        }

        protected override Autodesk.Revit.UI.Result run(ref String message)
        {
            if (m_component == null || m_componentData == null)
                return Result.Failed;
            // Marks the shared axis object as unbound by setting its uid to AxisModeler.InvalidId.
            m_axisData.uid = AxisModeler.InvalidId;

            // Removing Sof_Key from an instance makes it fail the selection filter from then on.
            foreach (var child in m_relatedElements)
            {
                InfraElementDictionaryAccess dictionary = new InfraElementDictionaryAccess(child.Instance);

                dictionary.removeFromDictionary(ComponentArraySerializableDefinition.Sof_Key);
            }

            return Result.Succeeded;
        }
        /// <summary>
        /// Overridden with an empty body, so the base finalization does not run after a disconnect.
        /// </summary>
        protected override void finalize()
        {
        }
    }

    public class ComponentLocationData :  ShopDrawingStationing
    {
        public brarerio.model.bridge.Axis Axis;

        public ComponentLocationData() : base() { }

        /// <summary>
        /// The placement dictionary is copied into a new instance, but the placement items
        /// themselves are the same objects, so UpdateFromAxis on the copy also changes the items
        /// seen through the source.
        /// </summary>
        public ComponentLocationData(ShopDrawingStationing other)
        {
            Layout = other.Layout;
            CreateEnvelope = other.CreateEnvelope;
            CreatePlacements = other.CreatePlacements;
            Interpolation = other.Interpolation;
            PlacementIds = other.PlacementIds != null ? new Dictionary<string, AlignmentOptions.PlacementItem>(other.PlacementIds) : new Dictionary<string, AlignmentOptions.PlacementItem>();
            ApplyRotations = other.ApplyRotations;
            StartStationIncrement = other.StartStationIncrement;
            ConsiderInterpolationPoints = other.ConsiderInterpolationPoints;
            Orientation = other.Orientation;
        }

        // Call this whenever the axis is updated to ensure all placement ids are verified.
        // Also fixes legacy problems where placement names are not unique.
        public void UpdateFromAxis(brarerio.model.bridge.Axis ax = null)
        {
            if (ax != null) Axis = ax;
            // Returns early when there is no axis or no placements, leaving the keys untouched.
            if (Axis == null || !PlacementIds.Any()) return;
            var placementsByUid = new Dictionary<string, AlignmentOptions.PlacementItem>();
            foreach (var placement in PlacementIds)
            {
                var axisPlacement = Axis.placements.FirstOrDefault(pl => pl.HasEqualId(placement.Value));
                if (axisPlacement != null)
                {
                    placement.Value.Name = axisPlacement.id;
                    placement.Value.Uid = axisPlacement.uid;
                    placement.Value.Station = axisPlacement.station;
                }

                // Matched entries are re-keyed by axis uid, unmatched ones keep their old key;
                // e.g. key "P1" matching an axis placement with uid "u7", id "A" and station 120
                // becomes key "u7" with Name "A", Uid "u7", Station 120. When two entries resolve
                // to the same key, the later one replaces the earlier, so the result can be
                // smaller.
                placementsByUid[axisPlacement?.uid ?? placement.Key] = placement.Value;
            }

            PlacementIds = placementsByUid;
        }

        /// <summary>
        /// Leaves out Axis, which is stored separately as JSON, and passes along the same
        /// PlacementIds dictionary rather than a copy.
        /// </summary>
        public ShopDrawingStationing asSerializable()
        {
            var output = new ShopDrawingStationing
            {
                Layout = Layout,
                CreateEnvelope = CreateEnvelope,
                CreatePlacements = CreatePlacements,
                Interpolation = Interpolation,
                PlacementIds = PlacementIds,
                ApplyRotations = ApplyRotations,
                StartStationIncrement = StartStationIncrement,
                ConsiderInterpolationPoints = ConsiderInterpolationPoints,
                Orientation = Orientation
            };
            return output;
        }

    }

    public class RelatedComponentArrayItem
    {
        public FamilyInstance Instance;
        public ComponentArrayDefinition Definition;
    }

    public class ComponentArrayDefinition : ComponentDefinition
    {
        /// <summary>
        /// Holds the axis the placements are resolved against, alongside the stationing settings.
        /// </summary>
        public ComponentLocationData Locations;

        public double Station;

        public bool IsSupplemental;

        public ComponentArrayDefinition() : base()
        {
            // The placeholder axis uses AxisModeler.InvalidId, which the edit preprocess treats as
            // "no axis to refresh".
            Locations = new ComponentLocationData() { Axis = new brarerio.model.bridge.Axis() { uid = AxisModeler.InvalidId } };
            Station = 0;
            IsSupplemental = false;
        }

        public ComponentArraySerializableDefinition asSerializable()
        {
            // The axis is serialized to a JSON string because the stationing object passed as
            // Locations has no axis field.
            var output = new ComponentArraySerializableDefinition
            {
                Locations = Locations.asSerializable(),
                Axis = AxisModeler.serializeToJson(Locations.Axis),
                Station = Station,
                IsSupplemental = IsSupplemental,
                Definition = base.asSerializable()
            };
            return output;
        }
    }



    [Serializable]
    public class ComponentArraySerializableDefinition
    {
        public ShopDrawingStationing Locations;

        public double Station;

        public bool IsSupplemental;

        public ComponentSerializableDefinition Definition;

        public String Axis;

        /// <summary>
        /// Dictionary key under which an instance's array data is stored; the disconnect command
        /// removes it.
        /// </summary>
        public static readonly String Sof_Key = "COMPONENTARRAY_ITEM_DATA";

        /// <summary>
        /// Rebuilds the runtime definition from the base component data plus the array fields,
        /// restoring the axis from its JSON string.
        /// </summary>
        public ComponentArrayDefinition toDefinition()
        {
            var definition = Definition.toComponentDefinition();
            var temp = new ComponentArrayDefinition
            {
                Station = Station,
                IsSupplemental = IsSupplemental,
                Locations = new ComponentLocationData(Locations) { Axis = AxisModeler.readAxisData(Axis) },
                CrossSectionMode = definition.CrossSectionMode,
                DependentAxis = definition.DependentAxis,
                Id = definition.Id,
                MaterialId = definition.MaterialId,
                MaxDistance = definition.MaxDistance,
                ProfileName = definition.ProfileName,
                SymbolName = definition.SymbolName,
                SymbolId = definition.SymbolId,
                Segment = definition.Segment,
                SelfIntersections = definition.SelfIntersections,
                LinearInterpolation = definition.LinearInterpolation,
                SectionOnDiscontinuities = definition.SectionOnDiscontinuities,
                IgnorePlacementLocations = definition.IgnorePlacementLocations,
                UseMaxDistance = definition.UseMaxDistance,
                VerticalSections = definition.VerticalSections
            };
            // UpdateFromAxis is called with no argument so it uses the axis just read, and the
            // segment is then re-keyed against that same axis, so placements are keyed by uid on
            // every load.
            temp.Locations.UpdateFromAxis();
            temp.Segment.UpdateFromAxis(temp.Locations.Axis);
            return temp;
        }
    }
}
