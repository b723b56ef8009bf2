/*
 * Splits one component definition into a series of item definitions along an axis, and stores
 * repeater and item data on Revit elements. ComponentRepeaterDefinition adds placement locations
 * and an optional gap to a component definition, and converts to and from
 * ComponentRepeaterSerializableDefinition, which is written under a fixed key.
 * StructuralComponentRepeater.CreateItems orders the placements on the segment axis and makes one
 * item per consecutive pair, or subdivides each pair by the layout rule when interpolation is on.
 * Each item gets a family name that is unique among the document's families, except that a name
 * can be reused from an obsolete instance. Stations can be mapped to and from a dependent axis
 * offset from the main axis, and both curves are computed lazily and cached.
 */
using Autodesk.Revit.DB;
using BrareRio.Analysis.Import;
using BrareRio.DBUtils;
using BrareRio.Geometry;
using BrareRio.Revit;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.Utils;
using brarerio.model.bridge;
using brarerio.model.geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using static BrareRio.Revit.Infra.ComponentRepeaterDefinition;

namespace BrareRio.Revit.Infra
{
    public class ComponentRepeaterDefinition : ComponentDefinition
    {
        public ComponentLocationData Locations;
        /// <summary>
        /// Null means no gap; otherwise CreateItem pulls each inner item end back by half of this
        /// value.
        /// </summary>
        public double? Gap;

        public ComponentRepeaterDefinition() : base()
        {
            // A new definition points at an axis with the invalid id until a real axis is
            // assigned.
            Locations = new ComponentLocationData() { Axis = new Axis() { uid = AxisModeler.InvalidId } };
            Gap = null;
        }

        /// <summary>
        /// The location axis is stored as a separate JSON string beside the stationing data, and
        /// toDefinition reads it back with readAxisData.
        /// </summary>
        public ComponentRepeaterSerializableDefinition asSerializable()
        {
            ComponentRepeaterSerializableDefinition definition = new ComponentRepeaterSerializableDefinition()
            {
                Locations = Locations.asSerializable(),
                Axis = AxisModeler.serializeToJson(Locations.Axis),
                Definition = base.asSerializable(),
                Gap = Gap
            };

            return definition;
        }

        public ComponentDefinition DuplicateAsComponent()
        {
            // Builds a new ComponentDefinition from the base part's serializable form; resetting
            // Id lets SetComponentName give the copy its own name.
            ComponentDefinition definition = base.asSerializable().toComponentDefinition();
            // set Id to new empty instance
            if (definition != null)
            {
                definition.Id = AxisModeler.InvalidId;
            }
            return definition;
        }
    }

    [Serializable]
    public class ComponentRepeaterSerializableDefinition
    {
        /// <summary>
        /// Key under which repeater data is stored on an element; item data uses the second key,
        /// BRARERIO_SIX_AXIS_COMPONENT_DATA.
        /// </summary>
        public readonly static string Sof_Key = "COMPONENT_REPEATER_ITEM_DATA";

        public ShopDrawingStationing Locations;
        public ComponentSerializableDefinition Definition;
        public string Axis;
        public double? Gap;

        public ComponentRepeaterDefinition toDefinition()
        {
            // Definition must be non-null here; the base fields are copied into the new repeater
            // one by one, so any field not listed below is not carried over.
            ComponentDefinition definition = Definition.toComponentDefinition();
            ComponentRepeaterDefinition repeater = new ComponentRepeaterDefinition()
            {
                Locations = new ComponentLocationData(this.Locations)
                {
                    Axis = AxisModeler.readAxisData(this.Axis)
                },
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
                VerticalSections = definition.VerticalSections,
                Gap = Gap
            };
            // Locations and Segment are refreshed from the axis just read back; the segment takes
            // the location axis.
            repeater.Locations.UpdateFromAxis();
            repeater.Segment.UpdateFromAxis(repeater.Locations.Axis);

            return repeater;
        }
    }
    
    public class StructuralComponentRepeater
    {
        /// <summary>
        /// Cap on the numbered name candidates that makeNewName tries before falling back to a
        /// random suffix.
        /// </summary>
        private const int c_maxSegments = 100000;

        private Document m_revitDocument;
        private ComponentRepeaterDefinition m_definition;
        /// <summary>
        /// Station mappings between the main axis and the dependent axis; both are null for
        /// independent components, and mapToDependentAxis and mapFromDependentAxis then return the
        /// station unchanged.
        /// </summary>
        private Func<double, double> m_mapTo;
        private Func<double, double> m_mapFrom;
        private Curve3d m_alignment;
        private Curve3d m_mainAlignment;
        /// <summary>
        /// Cached document families and their names; ResetFamilies clears them and they are rebuilt
        /// on the next access.
        /// </summary>
        private List<Family> m_allAdaptive = null;
        private HashSet<string> m_allAdaptiveNames = null;


        /// <summary>
        /// Existing instances handed to CreateItems. A name matching one of their families counts
        /// as free, and that instance is removed, so each one gives up its name at most once.
        /// </summary>
        public List<FamilyInstance> ObsoleteItems
        {
            get;
            private set;
        } = new List<FamilyInstance>();


        #region Constructors

        public StructuralComponentRepeater(Document rvtDoc, ComponentRepeaterDefinition def)
        {
            m_revitDocument = rvtDoc;
            m_definition = def;

            // create mapping functions
            m_mapFrom = def.DependentAxis != null
                            ? new Func<double, double>((s) => InfraCurveFactory.mapFromDependentAxis(this.MainAxis, Axis, s, Curve3d.EvaluationMode.ConstDeltaDistance))
                            : null;
            m_mapTo = def.DependentAxis != null
                            ? new Func<double, double>((s) => InfraCurveFactory.mapToDependentAxis(Axis, this.MainAxis, s))
                            : null;
        }

        #endregion

        #region Properties

        private brarerio.model.bridge.Axis AxisData => m_definition.Segment.Axis;

        protected Curve3d Axis
        {
            get
            {
                // The cast to object makes this a reference null check, bypassing any == operator
                // defined on Curve3d.
                if ((object)m_alignment == null)
                {
                    // For a dependent component the curve is built from the segment axis with its
                    // U and V offsets against the main axis; otherwise it is the main axis itself.
                    m_alignment = IsDependentComponent
                                ? InfraCurveFactory.computeSofDependentCurve(AxisData,
                                                                             m_definition.DependentAxis.Offsets[DependentAxisDefinition.OffsetDirection.U],
                                                                             m_definition.DependentAxis.Offsets[DependentAxisDefinition.OffsetDirection.V],
                                                                             MainAxis)
                                : MainAxis;
                }
                return m_alignment;
            }
        }
        private Curve3d MainAxis
        {
            get
            {
                if ((object)m_mainAlignment == null)
                {
                    m_mainAlignment = InfraCurveFactory.computeSofGeoCurve(AxisData.geometry);
                }
                return m_mainAlignment;
            }
        }

        
        private bool IsDependentComponent => m_definition.DependentAxis != null;

        private List<Family> AllFamilies
        {
            get
            {
                if (m_allAdaptive == null)
                {
                    m_allAdaptive = m_revitDocument.collectElements<Family>();
                }
                return m_allAdaptive;
            }
        }

        private HashSet<string> AllFamilyNames
        {
            get
            {
                if (m_allAdaptiveNames == null)
                {
                    // Built from AllFamilies once; names added later by SetComponentName and
                    // AppendFamilyName exist only in this set.
                    m_allAdaptiveNames = new HashSet<string>(AllFamilies.Select(f => f.Name));
                }
                return m_allAdaptiveNames;
            }
        }

        #endregion

        #region Interface

        protected double mapToDependentAxis(double s)
        {
            // Falls back to the input station when no mapping exists.
            return m_mapTo?.Invoke(s) ?? s;
        }

        protected double mapFromDependentAxis(double s)
        {
            return m_mapFrom?.Invoke(s) ?? s;
        }

        private void SetComponentName(ComponentDefinition data)
        {
            string name = DefineComponentName(data);
            data.Id = name;
            // The name is reserved at once, so later items in the same run cannot take it.
            AllFamilyNames.Add(name);
        }

        public string DefineComponentName(ComponentDefinition data)
        {
            string prefix = InfraResources.Instance.Provider.GetString("SIX_COMPONENT_PREFIX");
            if (data.Segment.Axis.id!=0) // check if the axis is not loaded from story data
            {
                prefix += InfraExtension.decodeAxisId(data.Segment.Axis.id) + "-";
            }
            // Example: with prefix P, decoded axis text A and placement ids 3 and 7, the name is
            // PA-3-7.
            string Name = prefix + data.Segment.start_placement.id + "-" + data.Segment.end_placement.id;

            // On a clash, numbered variants are tried, such as "PA-3-7 (0)" and then "PA-3-7 (1)".
            if (!isUnique(Name))
            {
                Name = makeNewName(Name);
            }
            return Name;
        }

        private bool isUnique(string tName)
        {
            // isUnique also changes ObsoleteItems: a name owned by an obsolete instance is
            // accepted even though the family exists, and that instance is consumed.
            if (ObsoleteItems != null)
            {
                int index = ObsoleteItems.FindIndex(it => it.Symbol.Family.Name == tName);
                if (index >= 0)
                {
                    ObsoleteItems.RemoveAt(index);
                    return true;
                }
            }
            return !AllFamilyNames.Contains(tName);
        }

        private string makeNewName(string name)
        {
            for (int k = 0; k < c_maxSegments; k++)
            {
                // Numbering starts at 0, and every candidate goes through isUnique, so each try
                // can also consume an obsolete instance.
                string resultingName = String.Format("{0} ({1})", name, k);
                if (isUnique(resultingName))
                {
                    return resultingName;
                }
            }
            return makeUnique(name);
        }
        private static string makeUnique(string tName)
        {
            Random random = new Random();
            // The random number is padded to six digits, so 42 becomes "_000042".
            string tempName = tName + "_" + random.Next(0, 1000000).ToString("D6");
            return tempName;
        }

        public void ResetFamilies()
        {
            // n.b. as new items are created when updating component. Avoid name collision by resetting AllFamilyNames
            m_allAdaptive = null;
            m_allAdaptiveNames = null;
        }

        public void AppendFamilyName(string name)
        {
            AllFamilyNames.Add(name);
        }

        public List<ComponentDefinition> CreateItems(IEnumerable<RelatedComponent> existing = null)
        {
            // The obsolete list is rebuilt on each call from the instances of the given related
            // components.
            ObsoleteItems.Clear();
            if (existing != null && existing.Any())
            {
                ObsoleteItems.AddRange(existing.Select(e => e.Instance));
            }
            // With neither placement creation nor interpolation selected, no items are made.
            if (!m_definition.Locations.CreatePlacements && !m_definition.Locations.Interpolation)
            {
                return new List<ComponentDefinition>();
            }

            // independent item creation: define axis between placements from place_stations - asSegment
            List<Placement> PlacementsOfInterest = m_definition.Locations.CreatePlacements
                                                 ? AxisData.placements.Where(pl => m_definition.Locations.PlacementIds.ContainsKey(pl.uid))
                                                                      .ToList()
                                                 : new List<Placement>();
            // Two or more selected placements are used in station order. Otherwise the span runs
            // from the single selected placement, or from the first axis placement, to the last
            // axis placement.
            if (PlacementsOfInterest.Count >= 2)
            {
                PlacementsOfInterest = PlacementsOfInterest.OrderBy(pl => pl.station).ToList();
            }
            else if (AxisData.placements.Count >= 2)
            {
                var orderedPlacements = AxisData.placements.OrderBy(pl => pl.station).ToList();
                PlacementsOfInterest = new List<Placement>() { PlacementsOfInterest.Any() ? PlacementsOfInterest.First() : orderedPlacements.First(), // use at least one placement
                                                               orderedPlacements.Last() }; // ... if none selected use all 
            } 
            // Fewer than two placements, or a span of zero length where the first and last
            // stations are equal, is logged and gives no items.
            if (PlacementsOfInterest.Count < 2
            || BrareRio.Utils.Math.isEqual(PlacementsOfInterest.First().station, PlacementsOfInterest.Last().station))
            {
                Application.Instance.logError("StructuralComponentRepeater: No placements in axis.");
                return new List<ComponentDefinition>();
            }

            // k is the number of pairs. Index 1 is flagged First and index k Last, and every pair
            // is Middle: with three placements, pair 1 is First|Middle and pair 2 is Middle|Last.
            int k = PlacementsOfInterest.Count - 1;
            List<ComponentDefinition> components = PlacementsOfInterest.Incremental((p0, p1, idx) => CreateItems(p0, p1, new Func<int, SegmentAtRepeat>(i =>
            {
                SegmentAtRepeat repeat = SegmentAtRepeat.Middle;
                if (i == 1) repeat |= SegmentAtRepeat.First;
                if (i == k) repeat |= SegmentAtRepeat.Last;
                return repeat;
            }).Invoke(idx))).SelectMany(it => it).ToList();

            return components;
        }

        /// <summary>
        /// Flags combine, so a single pair gets First|Middle|Last.
        /// </summary>
        [Flags]
        private enum SegmentAtRepeat { First =1, Middle = 2, Last =4 }

        private List<ComponentDefinition> CreateItems(Placement p0, Placement p1, SegmentAtRepeat repeatIndex)
        {
            // interpolated item creation - asMember
            List<ComponentDefinition> components = new List<ComponentDefinition>();

            // Without interpolation, each placement pair gives one item built on copies of the two
            // placements.
            if (!m_definition.Locations.Interpolation)
            {
                ComponentDefinition comp = CreateItem(p0.Duplicate(), p1.Duplicate(), repeatIndex, false);
                if (comp != null)
                {
                    components.Add(comp);
                }
                else
                {
                    Application.Instance.logError("StructuralComponentRepeater: Cannot define item at " + p0.id + "-" + p1.id);
                }

                return components;
            }

            // The pair's stations are mapped onto the dependent axis before subdividing, so the
            // layout rule splits the dependent-axis interval.
            Interval interp = Interval.create(mapToDependentAxis(p0.station), mapToDependentAxis(p1.station));
            List<double> subdivisions = interp.subdivide(m_definition.Locations.Layout);
            if (subdivisions == null)
            {
                Application.Instance.logError("StructuralComponentRepeater: Cannot define interpolated components.");
                return components;
            }
            // Fewer than two points would leave no sub-interval to build an item from.
            if (subdivisions.Count < 2)
            {
                Application.Instance.logError("StructuralComponentRepeater: Invalid LayoutRule.");
                return components;
            }
            // k counts the sub-intervals. The sub-items keep First only on the first one and Last
            // only on the last one, so inner ends get half gaps. Example: a First|Middle pair
            // split in three gives First|Middle, Middle, Middle.
            int k = subdivisions.Count-1;
            components = subdivisions.Incremental((s0, s1, idx) => {
                Placement start_pl = p0.Duplicate(),
                          end_pl = p1.Duplicate();
                // Sub-part stations replace the copied stations; they come from the mapped
                // interval, so they are mapped back to main-axis stations.
                start_pl.station = mapFromDependentAxis(s0);
                end_pl.station = mapFromDependentAxis(s1);

                return CreateItem(start_pl, end_pl, new Func<int, SegmentAtRepeat>(i =>
                {
                    SegmentAtRepeat repeat = repeatIndex;
                    if (repeatIndex.HasFlag(SegmentAtRepeat.First) && i != 1)
                    {
                        repeat &= ~SegmentAtRepeat.First;
                    }
                    if (repeatIndex.HasFlag(SegmentAtRepeat.Last) && i != k)
                    {
                        repeat &= ~SegmentAtRepeat.Last;
                    }
                    return repeat;
                }).Invoke(idx), true);
            }).Where(it => it != null).ToList();

            return components;
        }

        private ComponentDefinition CreateItem(Placement p0, Placement p1, SegmentAtRepeat repeatIndex, bool isInterpolated)
        {
            // Each item starts from the repeater's base definition with its Id reset, then takes
            // the pair's placements and a fresh name.
            ComponentDefinition data = m_definition.DuplicateAsComponent();
            data.Segment.start_placement = p0;
            data.Segment.end_placement = p1;
            this.SetComponentName(data);

            // Ends on the repeater's outer boundary keep the original segment offsets, while inner
            // ends get plus half the gap at the start and minus half at the end. Example: Gap 0.2
            // gives start_offset 0.1 and end_offset -0.1; with no Gap both are null.
            double? halfGap = m_definition.Gap != null ? m_definition.Gap * 0.5 : null;
            data.Segment.start_offset = repeatIndex.HasFlag(SegmentAtRepeat.First) ? m_definition.Segment.start_offset : halfGap;
            data.Segment.end_offset = repeatIndex.HasFlag(SegmentAtRepeat.Last) ? m_definition.Segment.end_offset : -halfGap;
            if (isInterpolated)
            {
                // otherwise member will be considered the same
                data.Segment.start_placement.uid = Guid.NewGuid().ToString();
                data.Segment.end_placement.uid = Guid.NewGuid().ToString();
                // The name was already set from the copied placement ids, so interpolated items
                // from one pair share a base name and receive numbered variants.
                data.Segment.start_placement.id = data.Segment.start_placement.uid;
                data.Segment.end_placement.id = data.Segment.end_placement.uid;
            }
            return data;
        }

        public static ComponentRepeaterDefinition ReadRepeatData(Element element)
        {
            InfraElementDictionaryAccess dictionaryAccess = new InfraElementDictionaryAccess(element);
            dictionaryAccess.deserializeFromDictionary(ComponentRepeaterSerializableDefinition.Sof_Key, out ComponentRepeaterSerializableDefinition data);
            // A null result means the element carries no repeater data.
            if (data == null)
            {
                return null;
            }
            return data?.toDefinition();
        }

        public static ComponentDefinition ReadComponentData(Element element)
        {
            return AxisComponentCreator.deserialize(element);
        }

        public static (ComponentRepeaterDefinition, ComponentDefinition) ReadRepeatItemData(Element element)
        {
            ComponentRepeaterDefinition repeat = ReadRepeatData(element);
            // Item data is read only when repeater data is present; otherwise both values in the
            // tuple are null.
            ComponentDefinition data = repeat != null ? ReadComponentData(element) : null;
            return (repeat, data);
        }

        public static bool IsRepeaterItem(Element element)
        {
            InfraElementDictionaryAccess dictionaryAccess = new InfraElementDictionaryAccess(element);
            dictionaryAccess.deserializeFromDictionary(ComponentRepeaterSerializableDefinition.Sof_Key, out ComponentRepeaterSerializableDefinition data);
            return data != null;
        }

        public static bool IsStructuralComponent(Element element)
        {
            InfraElementDictionaryAccess dictionaryAccess = new InfraElementDictionaryAccess(element);
            // This key literal matches the one written for item data in SetRepeatItemData.
            dictionaryAccess.deserializeFromDictionary("BRARERIO_SIX_AXIS_COMPONENT_DATA", out ComponentSerializableDefinition data);
            return data != null;
        }

        public static void SetRepeatData(ComponentRepeaterDefinition definition, Element element)
        {
            // A null definition or element leaves the element untouched.
            if (definition == null || element == null)
            {
                return;
            }
            InfraElementDictionaryAccess dictionaryAccess = new InfraElementDictionaryAccess(element);
            dictionaryAccess.serializeToDictionary(ComponentRepeaterSerializableDefinition.Sof_Key, definition.asSerializable());
        }

        public static void SetRepeatItemData(ComponentRepeaterDefinition repeater, ComponentDefinition item, Element element)
        {
            if (repeater == null || item == null || element == null)
            {
                return;
            }
            InfraElementDictionaryAccess dictionaryAccess = new InfraElementDictionaryAccess(element);
            // An item element stores both the repeater data and its own component data, the pair
            // that ReadRepeatItemData reads back.
            dictionaryAccess.serializeToDictionary(ComponentRepeaterSerializableDefinition.Sof_Key, repeater.asSerializable());
            dictionaryAccess.serializeToDictionary("BRARERIO_SIX_AXIS_COMPONENT_DATA", item.asSerializable());
        }
        #endregion
    }
}
