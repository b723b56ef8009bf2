/*
 * Pairs Revit elements with bridge axis models and stored definitions, and provides an abstract
 * editor whose three subclasses differ only in category and change flags, chosen through a
 * factory. For a constrained definition, CreateAssociatedAxisData finds the named placement on the
 * source axis and on the host axis, and builds a coordinate system at each. It derives a transform
 * from the two systems: a plain translation, or an alignment followed by optional rotations. It
 * applies that transform to a clone of the source axis. Any other definition goes to the base
 * EditAxis. The circular-reference checks walk stored definitions recursively through host axes
 * found among AllDirectShapes.
 */
using System;
using System.Linq;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;

using BrareRio.Geometry;
using BrareRio.Revit.ExtensionMethods;

using brarerio.model.bridge;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// That is an extended version of an Axis. 
    /// We expand the Axis class with a Revit Element and its definitions.
    /// </summary>
    public class ExtendenAxis
    {
        /// <summary>
        /// Revit Element that is representing this axis.
        /// </summary>
        public Element Element { get; set; }

        /// <summary>
        /// AxisDefinition from extensible storage.
        /// </summary>
        public AssociatedAxisDefinition Definition { get; set; }

        /// <summary>
        /// brarerio.model.bridge.Axis
        /// </summary>
        public brarerio.model.bridge.Axis Axis { get; set; }

        /// <summary>
        /// CreateAssociatedAxisData copies this definition's coordinate system,
        /// placement-representation flag and stationing beginning onto the supplementary definition
        /// it returns.
        /// </summary>
        public SupplementaryAxisDefinition Supplementary { get; set; }
    }

    /// <summary>
    /// AssociatedAxis derives from ExtendedAxis
    /// And it holds the two Axes that this Axis depends on.
    /// </summary>
    public class AssociatedAxis : ExtendenAxis
    {
        public brarerio.model.bridge.Axis HostAxis { get; set; }
        public brarerio.model.bridge.Axis SecondaryHost { get; set; }
    }

    /// <summary>
    /// Base class for the storage definition for all sub classes.
    /// </summary>
    [Serializable]
    public class AssociatedAxisDefinition
    {
        public static readonly string Sof_Key = "BRARERIO_ASSOCIATED_AXIS_DATA";

        /// <summary>id</summary>
        public string Id;

        /// <summary>axis id</summary>
        public string AxisId;

        /// <summary>host axis id</summary>
        public string HostAxis;

        /// <summary>secondary host axis id</summary>
        public string SecondaryHostAxis;

        /// <summary>
        /// ConstrainedAxisDefinition reuses these two fields as its constrained and host placement
        /// ids rather than adding new ones.
        /// </summary>
        public PlacementId PlacementAtStart;
        public PlacementId PlacementAtEnd;

        /// <summary>start placement station</summary>
        public double StationAtStart;
        /// <summary>end placement station</summary>
        public double StationAtEnd;

        /// <summary>match lines</summary>
        public bool BestFitLine;
    }

    /// <summary>
    /// Definition class for the constrained axis.
    /// </summary>
    [Serializable]
    public class ConstrainedAxisDefinition : AssociatedAxisDefinition
    {
        /// <summary>
        /// This field hides the base Sof_Key, so the key a caller gets depends on the static type
        /// it names.
        /// </summary>
        public static readonly string Sof_Key = "BRARERIO_CONSTRAINED_AXIS_DATA";

        /// <summary>
        /// These aliases store the constrained placement in PlacementAtStart and the host placement
        /// in PlacementAtEnd. A constrained definition therefore serializes exactly the base fields
        /// plus the three rotations.
        /// </summary>
        public PlacementId ConstrainedPlacement { get { return PlacementAtStart; } set { PlacementAtStart = value; } }
        public PlacementId HostPlacement { get { return PlacementAtEnd; } set { PlacementAtEnd = value; } }

        /// <summary>
        /// The stations are aliased the same way: constrained station in StationAtStart, host
        /// station in StationAtEnd.
        /// </summary>
        public double ConstrainedStation { get { return StationAtStart; } set { StationAtStart = value; } }
        public double HostStation { get { return StationAtEnd; } set { StationAtEnd = value; } }

        /// <summary>Rotation over X accross track axis</summary>
        public double RotationX;

        /// <summary>Rotation over Y along track axis</summary>
        public double RotationY;

        /// <summary>Rotation over Z vertical profiel axis</summary>
        public double RotationZ;

        /// <summary>
        /// When Align is false, ComputeConstraintsMatrix ignores all three rotations and returns a
        /// pure translation.
        /// </summary>
        public bool Align { get { return BestFitLine; } set { BestFitLine = value; } }
    }

    [TransactionAttribute(TransactionMode.Manual)]
    public abstract class AssociatedAxisEditor : EditAxis
    {
        #region Constructor and Factory
        /// <summary>
        /// Any category not listed yields null, so callers must check the result before use.
        /// </summary>
        public static AssociatedAxisEditor CreateAssociatedAxisEditor(AxisCategory category)
        {
            switch (category)
            {
                case Infra.AxisCategory.Constrained: return new ConstrainedAxisEditor();
                case Infra.AxisCategory.BetweenPlacements: return new AxisBetweenPlacementsEditor();
                case Infra.AxisCategory.Rail: return new RailAxisEditor();
            }

            return null;
        }
        #endregion

        #region Implementation

        /// <summary>
        /// The three flags are OR-combined, so ChangeType acts as a bit set; each subclass
        /// overrides this and swaps in its own flag.
        /// </summary>
        protected override ChangeType getChangeType()
        {
            return ChangeType.Axis | ChangeType.Modify | ChangeType.Associated;
        }

        protected override Autodesk.Revit.DB.ElementId GetGraphicalAxisStyle()
        {
            return GraphicsStyleAssociatedAxis;
        }

        /// <summary>
        /// If the constraints cannot be resolved, this logs a warning and returns the source axis
        /// and its existing supplementary definition unchanged, with the curve recomputed from the
        /// source geometry.
        /// </summary>
        public override (brarerio.model.bridge.Axis, SupplementaryAxisDefinition, Curve3d) CreateAssociatedAxisData(AssociatedAxisDefinition def, ExtendenAxis source, ExtendenAxis host,
            ExtendenAxis secondary = null, bool matchStation = true)
        {
            ConstrainedAxisDefinition cAxisDef = def as ConstrainedAxisDefinition;

            if (cAxisDef == null)
                return base.CreateAssociatedAxisData(def, source, host, secondary, matchStation);

            // The result is null when either axis, either curve or either referenced placement is
            // missing.
            Transform xform = ComputeConstraintsMatrix(source.Axis, host.Axis, cAxisDef);

            if (xform == null)
            {
                Application.Instance.logWarning(String.Format("Missing Constraints in Axis {0} : {1}-{2}", source.Axis.uid, cAxisDef.ConstrainedPlacement, cAxisDef.HostPlacement));
                return (source.Axis, source.Supplementary, InfraCurveFactory.computeSofGeoCurve(source.Axis.geometry));
            }

            // The category comes from the concrete editor, not from the source, so the result is
            // tagged with this editor's kind.
            var supplementaryAxis = new SupplementaryAxisDefinition()
            {
                AxisUid = source.Axis.uid,
                CoordinateSystem = source.Supplementary.CoordinateSystem,
                CreatePlacementRepresentation = source.Supplementary.CreatePlacementRepresentation,
                StationingBeginning = source.Supplementary.StationingBeginning,
                Category = GetAssociatedAxisCategory()
            };

            // The transform is applied to the result of CloneAxis rather than to source.Axis
            // itself.
            var newAxis = InfraCurveFactory.CloneAxis(source.Axis).Xform(xform);

            Curve3d curve = InfraCurveFactory.computeSofGeoCurve(newAxis.geometry);

            return (newAxis, supplementaryAxis, curve);
        }

        /// <summary>
        /// sys0 is the coordinate system at the constrained placement and sys1 the one at the host
        /// placement. Without Align, the result only moves sys0's origin onto sys1's. For example,
        /// origins (1,2,0) and (4,6,0) give a translation of (3,4,0) and leave orientation
        /// untouched. With Align, the result starts from matchTransformation and then adds
        /// rotations about the host axes through the host origin. Each rotation is skipped when its
        /// angle is within 1e-06 of zero.
        /// </summary>
        public static Transform ComputeConstraintsMatrix(Transform sys0, Transform sys1, ConstrainedAxisDefinition definition)
        {
            if (!definition.Align)
            {
                XYZ diff = sys1.Origin - sys0.Origin; 
                return Transform.CreateTranslation(diff);
            }

            Transform ori_transform = Geometry.GeomFunc.matchTransformation(sys0, sys1);

            if (!(BrareRio.Utils.Math.isEqual(definition.RotationX, 0, 1e-06)))
            {
                Transform rotateX = Transform.CreateRotationAtPoint(sys1.BasisX, definition.RotationX, sys1.Origin);
                // Left-multiplying applies the alignment first and the rotation after it. The
                // order is X, then Y, then Z, and each rotation turns about sys1's original bases,
                // not about axes already rotated.
                ori_transform = rotateX.Multiply(ori_transform);
            }

            if (!(BrareRio.Utils.Math.isEqual(definition.RotationY, 0, 1e-06)))
            {
                Transform rotateY = Transform.CreateRotationAtPoint(sys1.BasisY, definition.RotationY, sys1.Origin);
                ori_transform = rotateY.Multiply(ori_transform);
            }

            if (!(BrareRio.Utils.Math.isEqual(definition.RotationZ, 0, 1e-06)))
            {
                Transform rotateZ = Transform.CreateRotationAtPoint(sys1.BasisZ, definition.RotationZ, sys1.Origin);
                ori_transform = rotateZ.Multiply(ori_transform);
            }

            return ori_transform;
        }

        /// <summary>
        /// On each axis, the first placement whose id equals the stored id is used.
        /// </summary>
        public static Transform ComputeConstraintsMatrix(brarerio.model.bridge.Axis source, brarerio.model.bridge.Axis hostAxis, ConstrainedAxisDefinition cad)
        {
            if (source == null || hostAxis == null)
                return null;

            Curve3d c0 = InfraCurveFactory.computeSofGeoCurve(source.geometry);
            Curve3d c1 = InfraCurveFactory.computeSofGeoCurve(hostAxis.geometry);
  
            var pl0 = source.placements.FirstOrDefault<brarerio.model.bridge.Placement>(pl => pl.HasEqualId(cad.ConstrainedPlacement));
            var pl1 = hostAxis.placements.FirstOrDefault<brarerio.model.bridge.Placement>(pl => pl.HasEqualId(cad.HostPlacement));
            // Returning null here makes CreateAssociatedAxisData fall back to the unmodified
            // source axis.
            if (c0 == null || c1 == null || pl0 == null || pl1 == null)
                return null;

            Transform cs0 = InfraCurveFactory.getPlacementCoordinateSystem(c0, pl0);
            Transform cs1 = InfraCurveFactory.getPlacementCoordinateSystem(c1, pl1);

            return ComputeConstraintsMatrix(cs0, cs1, cad);
        }

        /// <summary>
        /// Returns true if axisId appears as a host or secondary host anywhere up the chain of
        /// stored definitions. Both hosts are followed. A branch ends when its id has no related
        /// shape or the shape holds no definition. Example: A is hosted on B and B on A. Checking A
        /// with host B reads B's definition, finds host A, and returns true.
        /// </summary>
        protected bool HasAssociatedAxisCircularReferences(string axisId, string hostAxis, string secondaryHost)
        {
            if (axisId == hostAxis || axisId == secondaryHost)
                return true;

            Tuple<DirectShape, brarerio.model.bridge.Axis> host = AxisModeler.getRelatedAxis(hostAxis, AllDirectShapes);

            if (host != null)
            {
                AssociatedAxisDefinition hDef = AxisModeler.readAssociatedAxisData(host.Item1);
                if (hDef != null && HasAssociatedAxisCircularReferences(axisId, hDef.HostAxis, hDef.SecondaryHostAxis))
                    return true;
            }

            Tuple<DirectShape, brarerio.model.bridge.Axis> secondary = AxisModeler.getRelatedAxis(secondaryHost, AllDirectShapes);

            if (secondary != null)
            {
                AssociatedAxisDefinition sDef = AxisModeler.readAssociatedAxisData(secondary.Item1);
                if (sDef != null && HasAssociatedAxisCircularReferences(axisId, sDef.HostAxis, sDef.SecondaryHostAxis))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// This single-host variant only follows constrained definitions. A host whose stored
        /// definition is of another kind ends the search with false.
        /// </summary>
        protected bool HasAssociatedAxisCircularReferences(string axisId, string hostAxis)
        {
            if (axisId == hostAxis)
                return true;

            Tuple<DirectShape, brarerio.model.bridge.Axis> host = AxisModeler.getRelatedAxis(hostAxis, AllDirectShapes);

            if (host == null)
                return false;

            ConstrainedAxisDefinition hDef = AxisModeler.readAssociatedAxisData(host.Item1) as ConstrainedAxisDefinition;

            if (hDef == null)
                return false;

            return HasAssociatedAxisCircularReferences(axisId, hDef.HostAxis);
        }
        #endregion
    }

    /// <summary>
    /// RailAxisEditor reports the same Associated flag as the base class, while the other two
    /// subclasses report their own specific flags.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    public class RailAxisEditor : AssociatedAxisEditor
    {
        protected override AxisCategory GetAssociatedAxisCategory()
        {
            return Infra.AxisCategory.Rail;
        }

        protected override ChangeType getChangeType()
        {
            return ChangeType.Axis | ChangeType.Modify | ChangeType.Associated;
        }
    }

    [TransactionAttribute(TransactionMode.Manual)]
    public class ConstrainedAxisEditor : AssociatedAxisEditor
    {
        protected override AxisCategory GetAssociatedAxisCategory()
        {
            return Infra.AxisCategory.Constrained;
        }

        protected override ChangeType getChangeType()
        {
            return ChangeType.Axis | ChangeType.Modify | ChangeType.Constrained;
        }
    }

    [TransactionAttribute(TransactionMode.Manual)]
    public class AxisBetweenPlacementsEditor : AssociatedAxisEditor
    {
        protected override AxisCategory GetAssociatedAxisCategory()
        {
            return Infra.AxisCategory.BetweenPlacements;
        }

        protected override ChangeType getChangeType()
        {
            return ChangeType.Axis | ChangeType.Modify | ChangeType.BetweenPlacements;
        }
    }
}
