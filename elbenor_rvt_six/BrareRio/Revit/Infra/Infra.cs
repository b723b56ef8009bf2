/*
 * Holds data types for bridge components in a Revit add-in: a planar field function, a set of
 * three transforms, and a component definition in runtime and serializable forms. The serializable
 * form keeps the bridge segment as a JSON string and the dependent axis in its own serializable
 * form. toComponentDefinition parses those back and repairs the loaded segment data.
 * asSerializable does the reverse. The two field lists mirror each other, so a field added to one
 * must be copied in both conversions.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI.Events;

using System.Linq;

using System.Text;    // nur für die Konvertierung in CStrings


using System.Runtime.InteropServices;
using Autodesk.Revit.UI.Selection;
using System.Windows.Controls;

using Autodesk.Revit.ApplicationServices;
using System.Security.Policy;


using Bond;



using brarerio.model.bridge;
using brarerio.model.geometry;


using static BrareRio.Revit.Infra.DependentAxisDefinition;

namespace BrareRio.Revit.Infra
{
    public class FieldFunction
    {
        public int Idx { get; set; }
        public double Parameter { get; set; }
        public UV UV { get; set; } = UV.Zero;
        public List<XYZ> Nodes { get; set; } = new List<XYZ>();
        public List<int> DependentNodes { get; set; } = new List<int>();

        /// <summary>
        /// Evaluates a plane through the reference node Nodes[Idx], using its Y and Z as the (u, v)
        /// origin and UV as the gradient. Nodes from the given section are used in place of Nodes
        /// when the section returns a list. Example: Parameter 2, UV (0.5, 0), node Y 1 and Z 3, u
        /// 3 and v 5 gives 2 + 0.5 * 2 + 0 * 2 = 3.
        /// </summary>
        public double Eval(double u, double v, ElevationSection sec = null)
        {
            var nodes = sec?.getNodes() ?? Nodes;
            // An index past the end of the node list yields 0 instead of throwing.
            if (nodes.Count <= Idx) return 0;

            var uv0 = new UV(nodes[Idx].Y, nodes[Idx].Z);
            var val = Parameter + UV.U * (u - uv0.U) + UV.V * (v - uv0.V);
            return val;
        }
    }

    public class DeformationMatrix
    {
        public Transform BaseSystem { get; set; }
        public Transform DeformedSystem { get; set; }
        public Transform Shear { get; set; }
    }

    /// <summary>
    /// Stored form of a component, with plain public fields so the serializer picks them all up.
    /// </summary>
    [Serializable]
    public class ComponentSerializableDefinition
    {
        public double MaxDistance;
        public bool UseMaxDistance;
        public string Segment;
        public string Id;
        public string ProfileName;
        public string SymbolName;
        public int SymbolId;

        public bool VerticalSections;
        public bool SelfIntersections;
        public bool LinearInterpolation;
        public bool SectionOnDiscontinuities;
        public bool IgnorePlacementLocations;
        public CrossSectionTransformationMode CrossSectionMode;

        public int MaterialId;

        public DependentAxisSerializableDefinition DependentAxis;

        public ComponentDefinition toComponentDefinition()
        {
            // When the JSON does not parse to a segment, the whole conversion returns null, so
            // callers must check for null.
            var segment = AxisModeler.deserializeFromJson<BridgeSegment>(Segment);

            if (segment == null) return null;

            // Only DistancedByAxis parameters whose axis id is in the obsolete dependent-axis form
            // are rewritten. The new key combines the segment's own axis uid with the old id.
            foreach (var prm in segment.Parameters)
            {
                if (prm.type == ParameterVariation.DistancedByAxis && ReferencedAxis.IsObsoleteDependentAxisId(prm.axis_id))
                {
                    prm.axis_id = ReferencedAxis.MakeDependentAxisKey(segment.Axis.uid, prm.axis_id);
                }
            }

            // A placement that shares the axis uid gets a fresh random Guid. The result differs on
            // every call, so these uids do not stay the same between two loads of the same data.
            if (segment.start_placement.uid == segment.Axis.uid)
            {
                segment.start_placement.uid = Guid.NewGuid().ToString();
            }
            if (segment.end_placement.uid == segment.Axis.uid)
            {
                segment.end_placement.uid = Guid.NewGuid().ToString();
            }

            // A null DependentAxis stays null. All other values are copied field by field from the
            // stored form.
            var result = new ComponentDefinition
                         {
                             MaxDistance = MaxDistance, 
                             UseMaxDistance = UseMaxDistance,
                             Segment = segment, 
                             Id = Id,
                             ProfileName = ProfileName, 
                             VerticalSections = VerticalSections, 
                             CrossSectionMode = CrossSectionMode, 
                             MaterialId = MaterialId,
                             DependentAxis = DependentAxis?.toDependentAxisDefinition(),
                             SelfIntersections = SelfIntersections,
                             LinearInterpolation = LinearInterpolation,
                             SectionOnDiscontinuities = SectionOnDiscontinuities,
                             IgnorePlacementLocations = IgnorePlacementLocations,
                             SymbolId = SymbolId,
                             SymbolName = SymbolName
                         };
            return result;
        }
    }

    /// <summary>
    /// Runtime form of a component, holding the parsed BridgeSegment and the dependent axis
    /// definition instead of their stored forms.
    /// </summary>
    public class ComponentDefinition
    {
        public double MaxDistance;
        public bool UseMaxDistance;
        public BridgeSegment Segment;
        public string Id;
        public string ProfileName;
        public string SymbolName;
        public int SymbolId;

        public bool VerticalSections;
        public bool SelfIntersections;
        public bool LinearInterpolation;
        public bool SectionOnDiscontinuities;
        public bool IgnorePlacementLocations;
        public CrossSectionTransformationMode CrossSectionMode;

        public int MaterialId;

        public DependentAxisDefinition DependentAxis;

        /// <summary>
        /// Builds the stored form: the segment is written to JSON through AxisModeler, and the
        /// dependent axis, when present, goes through its own asSerializable.
        /// </summary>
        public ComponentSerializableDefinition asSerializable()
        {
            var result = new ComponentSerializableDefinition
                         {
                             MaxDistance = MaxDistance, 
                             UseMaxDistance = UseMaxDistance,
                             Segment = AxisModeler.serializeToJson(Segment), 
                             Id = Id,
                             ProfileName = ProfileName, 
                             VerticalSections = VerticalSections, 
                             CrossSectionMode = CrossSectionMode, 
                             MaterialId = MaterialId,
                             DependentAxis = DependentAxis?.asSerializable(),
                             SelfIntersections = SelfIntersections,
                             LinearInterpolation = LinearInterpolation,
                             SectionOnDiscontinuities = SectionOnDiscontinuities,
                             IgnorePlacementLocations = IgnorePlacementLocations,
                             SymbolId = SymbolId,
                             SymbolName = SymbolName
                         };

            return result;
        }
    }
}
