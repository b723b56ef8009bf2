#region Namespaces
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.DB;
using BrareRio.Geometry;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.Infra.Dialogs;
using BrareRio.Revit;
using BrareRio.DBUtils;
using BrareRio.Utils;
using bridge = brarerio.model.bridge;
#endregion

namespace BrareRio.Revit.Infra
{
    #region Classes

    /// <summary>
    /// Class containing base definition of a component
    /// </summary>
    public class RelatedComponent
    {
        /// <summary>
        /// Framework instance
        /// </summary>
        public FamilyInstance Instance;

        /// <summary>
        /// Profile definition
        /// </summary>
        public FamilySymbol Profile;

        /// <summary>
        /// Loadable Family name
        /// </summary>
        public string LoadableFamily;

        /// <summary>
        /// Reference to definition containing definition
        /// </summary>
        public ComponentDefinition Definition;

        /// <summary>
        /// Field providing parameters for components family
        /// </summary>
        public Dictionary<string, FieldFunction> ParameterFields;

        /// <summary>
        /// Model dependent extension
        /// </summary>
        public double? Extension;

        /// <summary>
        /// Change triggers hat lead to model build
        /// The changes will then selectively be rebuild
        /// </summary>
        public ChangeType Trigger;

        /// <summary>
        /// Is repeating component. 
        /// Only valid for noded components
        /// </summary>
        public ComponentRepeaterDefinition Repeater;
    }

    /// <summary>
    /// Class containing dependent axis definition
    /// </summary>
    public class DependentAxisDefinition
    {
        /// <summary>
        /// Index specifying definition in case of sub-cross-sections
        /// </summary>
        public string Id;

        /// <summary>
        /// uid of model axis
        /// </summary>
        public string AxisId;

        /// <summary>
        /// Normal shift from corresponding axis in UV-Axis-Coordinate-System
        /// A station of PlanViewCurve has to be applied
        /// Values are recalculated to be always perpendicular
        /// </summary>
        public Dictionary<OffsetDirection, bridge.Variable> Offsets;

        /// <summary>
        /// underlying axis of the model
        /// </summary>
        public bridge.Axis Axis;

        /// <summary>
        /// Returns key used for serialization
        /// </summary>
        public String Key { get { return ReferencedAxis.MakeDependentAxisKey(AxisId, Id); } }

        /// <summary>
        /// Serializable definition
        /// </summary>
        public DependentAxisSerializableDefinition asSerializable()
        {
            // AxisId is taken from Axis.uid, not from the AxisId field. Axis must therefore be
            // set, and both U and V offsets must exist, or indexing throws.
            var ser = new DependentAxisSerializableDefinition()
            {
                Id = Id,
                AxisId = Axis.uid,

                Axis = AxisModeler.serializeToJson<bridge.Axis>(Axis),

                Offsets = new Dictionary<OffsetDirection, string>
                {
                    { OffsetDirection.U, AxisModeler.serializeToJson<bridge.Variable>(Offsets[OffsetDirection.U])},
                    { OffsetDirection.V, AxisModeler.serializeToJson<bridge.Variable>(Offsets[OffsetDirection.V])}
                }
            };

            // The axis and each offset are stored as JSON strings, so the definition can be
            // serialized without the model types being serializable themselves.
            return ser;
        }

        public enum OffsetDirection { U, V };
    }

    [Serializable]
    public class DependentAxisSerializableDefinition
    {
        /// <summary>
        /// Index specifying definition in case of sub-cross-sections
        /// </summary>
        public string Id;

        /// <summary>
        /// Guid of global axis
        /// </summary>
        public string AxisId;

        /// <summary>
        /// Axis dependent on
        /// </summary>
        public string Axis;

        /// <summary>
        /// Normal shift from corresponding axis in UV-Axis-Coordinate-System
        /// A station of PlanViewCurve has to be applied
        /// Values are recalculated to be always perpendicular
        /// </summary>
        public Dictionary<DependentAxisDefinition.OffsetDirection, string> Offsets;

        /// <summary>
        /// Creates non-serializable definition
        /// </summary>
        public DependentAxisDefinition toDependentAxisDefinition()
        {
            // This mirrors asSerializable. Both offset keys must be present in the dictionary,
            // otherwise indexing throws.
            var def = new DependentAxisDefinition()
            {
                Id = this.Id,
                AxisId = this.AxisId,
                Axis = AxisModeler.readAxisData(this.Axis),
                Offsets = new Dictionary<DependentAxisDefinition.OffsetDirection, bridge.Variable>
                {
                    { DependentAxisDefinition.OffsetDirection.U, AxisModeler.deserializeFromJson<bridge.Variable>(Offsets[DependentAxisDefinition.OffsetDirection.U]) },
                    { DependentAxisDefinition.OffsetDirection.V, AxisModeler.deserializeFromJson<bridge.Variable>(Offsets[DependentAxisDefinition.OffsetDirection.V]) }
                }
            };
            return def;
        }
    }

    [Serializable]
    public class SupplementaryAxisDefinition
    {
        #region Constructors
        public SupplementaryAxisDefinition()
        {
            // These are the defaults for a fresh axis: global coordinates, main category,
            // stationing from zero, and a placement representation created.
            AxisUid = String.Empty;
            StationingBeginning = 0;
            CreatePlacementRepresentation = true;
            CoordinateSystem = CoordinateSystemType.Global;
            Category = AxisCategory.Main;
        }
        #endregion Constructors

        /// <summary>
        /// This is the dictionary key under which this record is stored on the axis element.
        /// Changing it would leave previously stored data unreadable.
        /// </summary>
        public static readonly string Sof_Key = "BRARERIO_SUPPLEMENTARY_AXIS_DATA";
        public string AxisUid;
        public int StationingBeginning;
        public bool CreatePlacementRepresentation;
        public CoordinateSystemType CoordinateSystem;
        public AxisCategory Category;
    }

    /// <summary>
    /// Serializable source containing all original data required for reloading
    /// </summary>
    public class AxisCreatorSource
    {
        /// <summary>
        /// Source axis from which all other axes are calculated
        /// </summary>
        public bridge.Axis Source;

        /// <summary>
        /// supplementary data
        /// </summary>
        public SupplementaryAxisDefinition SupplementaryData;

        /// <summary>
        /// Dependent axes
        /// </summary>
        public List<DependentAxisDefinition> DependentAxes;

        /// <summary>
        /// Creates serializable definition
        /// </summary>
        public AxisCreatorSerializableSource asSerializable()
        {
            var def = new AxisCreatorSerializableSource()
            { 
                Source = AxisModeler.serializeToJson(Source),
                SupplementaryData = this.SupplementaryData,
                DependentAxes = new List<DependentAxisSerializableDefinition>()
            };

            // A null dependent list serializes to an empty list, so a round trip never yields
            // null.
            DependentAxes?.ForEach(ax => def.DependentAxes.Add(ax.asSerializable()));

            return def;
        }
    }

    [Serializable]
    public class AxisCreatorSerializableSource
    {
        /// <summary>
        /// Serialized source axis from which all other axes are calculated
        /// </summary>
        public string Source;

        /// <summary>
        /// supplementary data
        /// </summary>
        public SupplementaryAxisDefinition SupplementaryData;

        /// <summary>
        /// Dependent axes
        /// </summary>
        public List<DependentAxisSerializableDefinition> DependentAxes;

        /// <summary>
        /// Creates full Source
        /// </summary>
        public AxisCreatorSource toAxisCreatorSource()
        {
            var def = new AxisCreatorSource()
            {
                Source = AxisModeler.readAxisData(Source),
                SupplementaryData = this.SupplementaryData,
                DependentAxes = new List<DependentAxisDefinition>()
            };

            // A null list becomes empty after deserialization. The supplementary data object is
            // shared, not copied.
            DependentAxes?.ForEach(ax => def.DependentAxes.Add(ax.toDependentAxisDefinition()));

            return def;
        }
    }
    #endregion
}
