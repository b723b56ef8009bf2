/*
 * Defines the data for a girder system laid out along an axis and split into spans, plus its
 * serializable counterpart. SpanDefinition holds one span's axis link, start and end placements
 * and stations, and the rule for distributing items along it. A span can be duplicated, re-keyed
 * as a girder or beams span, and refreshed from an axis's placements. GirderSystemDefinition adds
 * locations, offsets, spans and a name to ComponentDefinition. asSerializable flattens it with the
 * axis serialized to JSON, and GirderSystemSerializableDefinition.toDefinition rebuilds it from
 * the flattened component data.
 */
using Autodesk.Revit.DB;

using brarerio.model.bridge;

using BrareRio.Revit.ExtensionMethods;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.Infra.Dialogs;

using System;
using System.Collections.Generic;
using System.Linq;
using BrareRio.Utils;
using Axis = brarerio.model.bridge.Axis;

namespace BrareRio.Revit.Infra
{
    [Serializable]
    public class SpanDefinition
    {
        /// <summary>
        /// A new span gets a unique Guid Id, an invalid axis id, zero stations, empty placement ids
        /// and a fixed-number layout of two items.
        /// </summary>
        public SpanDefinition()
        {
            Id = Guid.NewGuid().ToString();
            AxisId = AxisModeler.InvalidId;
            AxisLabel = string.Empty;
            GirderSystemId = string.Empty;
            PlacementIdAtStart = new PlacementId();
            PlacementIdAtEnd = new PlacementId();
            StationAtStart = 0.0;
            StationAtEnd = 0.0;
            Layout = new DistributionRule()
            {
                Distance = 2.5.m2ft(), // 2.5 m
                LayoutRule = SpacingRuleLayout.FixedNumber,
                NumberOfItems = 2
            };
            Type = SpanType.GirderSystem;
        }
        /// <summary>
        /// The copy keeps the same Id, so it identifies the same span; the initializer overwrites
        /// the Guid the constructor makes. Layout is a new DistributionRule with the same values,
        /// and both placement ids are new PlacementId objects built from the originals, so the copy
        /// does not share those instances.
        /// </summary>
        public SpanDefinition Duplicate()
        {
            SpanDefinition copy = new SpanDefinition()
            {
                AxisId = AxisId,
                AxisLabel = AxisLabel,
                GirderSystemId = GirderSystemId,
                Id = Id,
                Layout = new DistributionRule()
                {
                    Distance = Layout.Distance,
                    JustificationRule = Layout.JustificationRule,
                    LayoutRule = Layout.LayoutRule,
                    NumberOfItems = Layout.NumberOfItems,
                },
                PlacementIdAtEnd = new PlacementId(PlacementIdAtEnd),
                PlacementIdAtStart = new PlacementId(PlacementIdAtStart),
                StationAtEnd = StationAtEnd,
                StationAtStart = StationAtStart,
                Type = Type,
            };
            return copy;
        }
        /// <summary>
        /// Works like Duplicate but assigns a fresh Id and the beams-system type, giving a separate
        /// span that keeps the source's axis, placements, stations and layout.
        /// </summary>
        public SpanDefinition CloneAsBeamsSystem()
        {
            var copy = Duplicate();
            copy.Id = Guid.NewGuid().ToString();
            copy.Type = SpanType.BeamsSystem;
            return copy;
        }
        public SpanDefinition CloneAsGirderSystem()
        {
            var copy = Duplicate();
            copy.Id = Guid.NewGuid().ToString();
            copy.Type = SpanType.GirderSystem;
            return copy;
        }
        /// <summary>
        /// Looks for the first axis placement that HasEqualId matches against each stored placement
        /// id and refreshes the stored id from it. An end with no match is left as it was. axis and
        /// its placements must not be null.
        /// </summary>
        public void UpdateFromAxis(Axis axis)
        {
            var startplacement = axis.placements.FirstOrDefault(p =>
                p.HasEqualId(PlacementIdAtStart));
            if (startplacement != null)
            {
                PlacementIdAtStart.UpdateFrom(startplacement);
            }

            var endplacement = axis.placements.FirstOrDefault(p =>
                p.HasEqualId(PlacementIdAtEnd));
            if (endplacement != null)
            {
                PlacementIdAtEnd.UpdateFrom(endplacement);
            }
        }

        [Obsolete]
        public string PlacementAtStart;
        [Obsolete]
        public string PlacementAtEnd;
        public string Id;
        public string AxisId;
        public string AxisLabel;
        public string GirderSystemId;
        public PlacementId PlacementIdAtStart;
        public PlacementId PlacementIdAtEnd;
        public double StationAtStart;
        public double StationAtEnd;
        public DistributionRule Layout;
        public SpanType Type;

        static public readonly string Sof_Key = "SPAN_DEFINITION_ITEM_DATA";
    }

    public class GirderSystemDefinition : ComponentDefinition
    {
        /// <summary>
        /// Starts with a placeholder axis whose uid is the invalid id, empty offsets and spans,
        /// horizontal-projection parameterization and an empty name.
        /// </summary>
        public GirderSystemDefinition()
        {
            Locations = new ComponentLocationData()
            {
                Axis = new Axis()
                {
                    uid = AxisModeler.InvalidId
                }
            };
            Offsets = new LinearOffsetsData();
            Spans = new System.Collections.Generic.List<SpanDefinition>();
            ParameterizationMode = ParametrizationMode.HorizontalProjection;
            Name = string.Empty;
        }

        /// <summary>
        /// Segment.Axis is dereferenced here, so Segment must be set before this is called. Offsets
        /// and Spans are passed by reference, so the serial object shares them with this
        /// definition. The base component part goes into Definition.
        /// </summary>
        public GirderSystemSerializableDefinition asSerializable()
        {
            var serial = new GirderSystemSerializableDefinition()
            {
                Locations = Locations.asSerializable(),
                Axis = AxisModeler.serializeToJson(Segment.Axis),
                ParameterizationMode = ParameterizationMode,
                Offsets = Offsets,
                Spans = Spans,
                Name = Name,
                Definition = base.asSerializable()
            };
            return serial;
        }

        public ComponentLocationData Locations;
        public ParametrizationMode ParameterizationMode;
        public LinearOffsetsData Offsets;
        public System.Collections.Generic.List<SpanDefinition> Spans;
        public string Name;
    }

    [Serializable]
    public class GirderSystemSerializableDefinition
    {
        /// <summary>
        /// Locations are held in stationing form; toDefinition wraps them in a new
        /// ComponentLocationData.
        /// </summary>
        public ShopDrawingStationing Locations;
        public ComponentSerializableDefinition Definition;
        /// <summary>
        /// Holds the JSON that AxisModeler.serializeToJson produces from the segment's axis.
        /// </summary>
        public string Axis;
        public ParametrizationMode ParameterizationMode;
        public LinearOffsetsData Offsets;
        public List<SpanDefinition> Spans;
        public string Name;

        /// <summary>
        /// Restores the component fields from Definition, then applies this class's own fields on
        /// top; Definition must not be null. The initializer runs after the constructor, so a null
        /// Offsets, Spans or Name here replaces the constructor's default with null.
        /// </summary>
        public GirderSystemDefinition toDefinition()
        {
            var component_def = Definition.toComponentDefinition();
            var eval_unset_offsets = Offsets;
            var eval_unset_spans = Spans;
            var eval_unset_name = Name;
            var definition = new GirderSystemDefinition
            {
                ParameterizationMode = ParameterizationMode,
                Offsets = eval_unset_offsets,
                Spans = eval_unset_spans,
                Locations = new ComponentLocationData(Locations),
                CrossSectionMode = component_def.CrossSectionMode,
                DependentAxis = component_def.DependentAxis,
                Id = component_def.Id,
                MaterialId = component_def.MaterialId,
                MaxDistance = component_def.MaxDistance,
                ProfileName = component_def.ProfileName,
                SymbolName = component_def.SymbolName,
                SymbolId = component_def.SymbolId,
                Segment = component_def.Segment,
                SelfIntersections = component_def.SelfIntersections,
                LinearInterpolation = component_def.LinearInterpolation,
                SectionOnDiscontinuities = component_def.SectionOnDiscontinuities,
                IgnorePlacementLocations = component_def.IgnorePlacementLocations,
                UseMaxDistance = component_def.UseMaxDistance,
                VerticalSections = component_def.VerticalSections,
                Name = eval_unset_name
            };
            return definition;
        }

        static public readonly string Sof_Key = "GIRDER_SYSTEM_ITEM_DATA";
    }
}
