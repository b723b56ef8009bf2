/*
 * Extends a girder system definition with per-key lists of beam definitions and converts it to and
 * from a serializable form for storage. Going out, asSerializable wraps the girder part produced
 * by the base class together with the Beams dictionary. Coming back, toDefinition first rebuilds a
 * GirderSystemDefinition from that part, then copies its fields and Beams into a new
 * BeamsSystemDefinition.
 */
using brarerio.model.bridge;

using System;
using System.Collections.Generic;

namespace BrareRio.Revit.Infra
{
    public class BeamsSystemDefinition : GirderSystemDefinition
    {
        public Dictionary<string, List<BeamInSpanDefinition>> Beams;

        public BeamsSystemDefinition() : base()
        {           
            Beams = new Dictionary<string, List<BeamInSpanDefinition>>();
        }

        /// <summary>
        /// This hides the base method rather than overriding it, so a call through a
        /// GirderSystemDefinition reference returns only the girder form, without Beams. The Beams
        /// dictionary is handed over by reference, not copied.
        /// </summary>
        public new BeamsSystemSerializableDefinition asSerializable()
        {
            var serial = new BeamsSystemSerializableDefinition()
            {
                Beams = Beams,
                Definition = base.asSerializable()
            };
            return serial;
        }
    }

    [Serializable]
    public class BeamsSystemSerializableDefinition
    {
        public Dictionary<string, List<BeamInSpanDefinition>> Beams;
        public GirderSystemSerializableDefinition Definition;

        public BeamsSystemDefinition toDefinition()
        {
            var girder = Definition.toDefinition();
            // Locations are converted back to stationing data and wrapped in a fresh
            // ComponentLocationData instead of reusing the rebuilt girder's instance.
            var definition = new BeamsSystemDefinition()
            {
                Beams = Beams,

                ParameterizationMode = girder.ParameterizationMode,
                Offsets = girder.Offsets,
                Spans = girder.Spans,
                Name = girder.Name,
                Locations = new ComponentLocationData((ShopDrawingStationing)girder.Locations),
                CrossSectionMode = girder.CrossSectionMode,
                DependentAxis = girder.DependentAxis,
                Id = girder.Id,
                MaterialId = girder.MaterialId,
                MaxDistance = girder.MaxDistance,
                ProfileName = girder.ProfileName,
                SymbolName = girder.SymbolName,
                SymbolId = girder.SymbolId,
                Segment = girder.Segment,
                SelfIntersections = girder.SelfIntersections,
                LinearInterpolation = girder.LinearInterpolation,
                SectionOnDiscontinuities = girder.SectionOnDiscontinuities,
                IgnorePlacementLocations = girder.IgnorePlacementLocations,
                UseMaxDistance = girder.UseMaxDistance,
                VerticalSections = girder.VerticalSections,
            };
            return definition;
        }

        static public readonly string Sof_Key = "BEAMS_SYSTEM_ITEM_DATA";
    }
}
