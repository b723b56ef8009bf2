/*
 * Extension methods that decide whether two bridge-model objects (axes, alignments, curves,
 * placements, section parameters, component definitions) describe the same thing, plus helpers
 * that match placements by identifier, assign fresh identifiers and rebind a segment to an axis.
 * Each IsEqual overload checks cheap fields first and returns false at the first mismatch, then
 * descends into nested overloads, so an axis check flows from AxisGeometry to plan and elevation
 * views or to curves and points. Numeric fields are compared through Math.isEqual with the shared
 * tolerance Told rather than with exact equality. Lists whose order does not matter are sorted by
 * station or name before being paired with Zip.
 */
using System.CodeDom.Compiler;
using System.Data;
using System.Linq;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using BrareRio.Analysis;
using static BrareRio.Analysis.Import.Dialogs.AlignmentOptions;
using BrareRio.Geometry;
using brarerio.model.bridge;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.Infra;
using BrareRio.Utils;
using Point3d = brarerio.model.geometry.Point3d;
using ApiPolyCurve = brarerio.model.geometry.PolyCurve;
using AnyCurve = brarerio.model.geometry.AnyCurve;
using CurveKind = brarerio.model.geometry.CurveKind;
using Line = brarerio.model.geometry.Line;
using Arc = brarerio.model.geometry.Arc;
using NurbsCurve = brarerio.model.geometry.NurbsCurve;
using Placement = brarerio.model.bridge.Placement;
using Math = BrareRio.Utils.Math;
using System;

namespace BrareRio.Revit.ExtensionMethods
{
    /// <summary>
    /// Extension methods for the serialization infra data classes.
    /// </summary>
    public static class EqualityExtension
    {
        /// <summary>
        /// Compares only the information stored in the <see cref="Axis.geometry"/> field.
        /// </summary>
        public static bool IsGeometriyEqual (this Axis ax, Axis other)
        {
            return IsEqual(ax.geometry, other.geometry);
        }

        /// <summary>
        /// Both sides must agree on whether the geometry is curve-based and on geometry_type before
        /// any content is compared; alignment-based data is then checked through its plan and
        /// elevation views, and curve-based data through its poly-curve.
        /// </summary>
        public static bool IsEqual (this AxisGeometry geo, AxisGeometry other)
        {
            if (InfraCurveFactory.isGeometryBased(geo) != InfraCurveFactory.isGeometryBased(other))
                return false;

            if (geo.geometry_type != other.geometry_type)
                return false;

            if (!InfraCurveFactory.isGeometryBased(geo))
            {
                return IsEqual(geo.plan_view, other.plan_view)
                    && IsEqual(geo.elevation_view, other.elevation_view);
            }

            return IsEqual(geo.curve, other.curve);
        }

        /// <summary>
        /// Origin point, origin direction and start station must match first; the plan curves are
        /// then paired in list order, so the same curves in a different sequence count as unequal.
        /// </summary>
        public static bool IsEqual (this PlanView hdata, PlanView other)
        {
            if (!IsEqual(hdata.origin.point, other.origin.point)
                || !IsCodirectional(hdata.origin.direction, other.origin.direction))
                return false;

            if (!Math.isEqual(hdata.station, other.station, Told))
                return false;

            // Zip stops at the shorter list, so this count check is what makes the loop cover
            // every curve on both sides.
            if (hdata.curves.Count != other.curves.Count)
                return false;

            foreach (var it in hdata.curves.Zip(other.curves, (a, b) => { return new { a, b }; }))
            {
                if (!IsEqual(it.a, it.b))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Shared tolerance for the numeric comparisons in this class, passed to Math.isEqual and
        /// used as the default of the tolerance-taking overloads.
        /// </summary>
        internal const double Told = 0.0001;

        /// <summary>
        /// Segments match when kind, length and both optional radii agree, the radii going through
        /// the nullable overload below.
        /// </summary>
        public static bool IsEqual (this PlanViewCurve cv, PlanViewCurve other)
        {
            if (cv.kind != other.kind)
                return false;

            if (!Math.isEqual(cv.length, other.length, Told))
                return false;

            if (!IsEqual(cv.start_radius, other.start_radius))
                return false;

            if (!IsEqual(cv.end_radius, other.end_radius))
                return false;

            return true;
        }

        /// <summary>
        /// Two optional values are equal when both are missing, or both are present and within tol.
        /// For example, null and 2.0 give false because HasValue differs, and null and null give
        /// true.
        /// </summary>
        static bool IsEqual (double? a, double? b, double tol = Told)
        {
            if (a.HasValue != b.HasValue)
                return false;

            // Once HasValue is known to match, checking a alone is enough; b.Value is only read
            // when both values exist.
            if (a.HasValue && !Math.isEqual(a.Value, b.Value, tol))
                return false;

            return true;
        }

        /// <summary>
        /// Profile points are sorted by station on both sides before pairing, so the stored order
        /// of points does not affect the result.
        /// </summary>
        public static bool IsEqual (this ElevationView vdata, ElevationView other)
        {
            if (!Math.isEqual(vdata.start_elevation, other.start_elevation, Told))
                return false;

            if (vdata.points.Count != other.points.Count)
                return false;

            foreach (var it in vdata.points.OrderBy(pt => pt.station)
                .Zip(other.points.OrderBy(pt => pt.station), (a, b) => { return new { a, b }; }))
            {
                if (!IsEqual(it.a, it.b))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// A vertical point matches on station, height and its optional radius, the last treating
        /// two missing radii as equal.
        /// </summary>
        public static bool IsEqual (this ElevationViewPoint pt, ElevationViewPoint other)
        {
            if (!Math.isEqual(pt.station, other.station, Told))
                return false;

            if (!Math.isEqual(pt.height, other.height, Told))
                return false;

            if (!IsEqual(pt.radius, other.radius))
                return false;

            return true;
        }


        public static bool IsEqual (this brarerio.model.geometry.Point2 pt, brarerio.model.geometry.Point2 other, double tol = Told)
        {
            return Math.isEqual(pt.x, other.x, tol) && Math.isEqual(pt.y, other.y, tol);
        }

        /// <summary>
        /// Wraps both vectors in Revit UV values so the direction test can be delegated to
        /// DBUtils.GeometryHelper.isCodirectional with the given tolerance.
        /// </summary>
        public static bool IsCodirectional (this brarerio.model.geometry.Vector2 vec, brarerio.model.geometry.Vector2 other, double tol = Told)
        {
            return DBUtils.GeometryHelper.isCodirectional(new UV(vec.x, vec.y), new UV(other.x, other.y), tol);
        }

        public static bool IsEqual (this brarerio.model.geometry.Point3d pt, brarerio.model.geometry.Point3d other, double tol = Told)
        {
            return Math.isEqual(pt.x, other.x, tol) && Math.isEqual(pt.y, other.y, tol) && Math.isEqual(pt.z, other.z, tol);
        }

        /// <summary>
        /// Member curves are paired in list order after kind and count match, so the count check
        /// keeps Zip from skipping any curve.
        /// </summary>
        public static bool IsEqual (this ApiPolyCurve curve, ApiPolyCurve other)
        {
            if (curve.kind != other.kind)
                return false;

            if (curve.curves.Count != other.curves.Count)
                return false;

            foreach (var it in curve.curves.Zip(other.curves, (a, b) => { return new { a, b }; }))
            {
                if (!IsEqual(it.a, it.b))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The curve kind comes from InfraCurveFactory.getKind rather than from a stored field;
        /// only the member that matches that kind is compared.
        /// </summary>
        public static bool IsEqual (this AnyCurve curve, AnyCurve other)
        {
            var kind = InfraCurveFactory.getKind(curve);
            var kind_other = InfraCurveFactory.getKind(other);

            if (kind != kind_other)
                return false;

            switch (kind)
            {
                case CurveKind.LINE:
                    return IsEqual(curve.line, other.line);
                case CurveKind.ARC:
                    return IsEqual(curve.arc, other.arc);
                case CurveKind.NURBS:
                    return IsEqual(curve.nurbs, other.nurbs);
                // Any kind other than line, arc or NURBS reports inequality, even when both curves
                // are the same object.
                default:
                    return false;
            }
        }

        public static bool IsEqual (this Line ln, Line other)
        {
            return ln.from.IsEqual(other.from) && ln.to.IsEqual(other.to);
        }

        /// <summary>
        /// An arc is fixed by its start, end and a third point, so comparing those three points
        /// compares the whole arc.
        /// </summary>
        public static bool IsEqual (this Arc arc, Arc other)
        {
            return arc.from.IsEqual(other.from)
                && arc.to.IsEqual(other.to)
                && arc.third_point.IsEqual(other.third_point);
        }

        /// <summary>
        /// Degree and the lengths of the control point, knot and weight lists are checked first,
        /// which lets each Zip below pair every element.
        /// </summary>
        public static bool IsEqual (this NurbsCurve nurbs, NurbsCurve other)
        {
            if (nurbs.degree != other.degree)
                return false;

            if (nurbs.control_points.Count != other.control_points.Count
                || nurbs.knots.Count != other.knots.Count
                || nurbs.weights.Count != other.weights.Count)
            {
                return false;
            }

            if (nurbs.control_points.Zip(other.control_points, (a, b) => { return new { a, b }; }).Any(it=>!it.a.IsEqual(it.b)))
                return false;

            if (nurbs.knots.Zip(other.knots, (a, b) => { return new { a, b }; }).Any(it => !Math.isEqual(it.a, it.b, Told)))
                return false;

            if (nurbs.weights.Zip(other.weights, (a, b) => { return new { a, b }; }).Any(it => !Math.isEqual(it.a, it.b, Told)))
                return false;



            return true;
        }

        /// <summary>
        /// Nullable orientation comparison: both missing counts as equal, one missing does not,
        /// otherwise the enum values must be identical.
        /// </summary>
        static bool IsEqual (this PlacementOrientation? a, PlacementOrientation? b)
        {
            if (a.HasValue != b.HasValue)
                return false;

            if (a.HasValue && a.Value != b.Value)
                return false;

            return true;
        }

        /// <summary>
        /// Each local offset axis is compared through the nullable double overload with the default
        /// tolerance.
        /// </summary>
        static bool IsEqual (this PlacementLocalXform xform, PlacementLocalXform other)
        {
            if (!IsEqual(xform.x, other.x))
                return false;

            if (!IsEqual(xform.y, other.y))
                return false;

            if (!IsEqual(xform.z, other.z))
                return false;

            return true;
        }

        /// <summary>
        /// Placements match on station, both optional orientations and the local transform;
        /// identifiers are not compared here, for which the HasEqualId overloads exist.
        /// </summary>
        public static bool IsEqual (this Placement pl, Placement other)
        {
            if (!Math.isEqual(pl.station, other.station))
                return false;

            if (!IsEqual(pl.default_orientation, other.default_orientation))
                return false;

            if (!IsEqual(pl.layout_direction, other.layout_direction))
                return false;

            if (!IsEqual(pl.local_xform, other.local_xform))
                return false;

            return true;
        }

        /// <summary>
        /// The comparison depends on the variation type: constants by value, bridge-dependent
        /// properties by axis id, and functions only by the variable name, the full variable being
        /// compared by the BridgeSegment overload.
        /// </summary>
        public static bool IsEqual (this SectionParameter param, SectionParameter other)
        {
            if (param.type != other.type)
                return false;


            switch (param.type)
            {
                case ParameterVariation.CONST:
                    return Math.isEqual(param.value, other.value, Told);
                case ParameterVariation.BRIDGE_DEPENDENT_PROPERTY:
                    return param.axis_id == other.axis_id;
                case ParameterVariation.FUNCTION:
                    return param.variable.name == other.variable.name;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A progression point matches on progression kind, station, optional inclination and
        /// value.
        /// </summary>
        public static bool IsEqual (this VariableProgression pt, VariableProgression other)
        {
            if (pt.progression != other.progression)
                return false;

            if (!Math.isEqual(pt.station, other.station, Told))
                return false;

            if (!IsEqual(pt.inclination, other.inclination))
                return false;

            if (!Math.isEqual(pt.value, other.value, Told))
                return false;

            return true;
        }

        /// <summary>
        /// Composed variables are compared by formula text only; other variables fall through to a
        /// station-sorted comparison of their points.
        /// </summary>
        public static bool IsEqual (this Variable variable, Variable other)
        {
            if (variable.name != other.name)
                return false;

            if (variable.unit != other.unit)
                return false;

            var isComposition = ComposedVariable.isComposition(variable);
            if (isComposition)
            {
                // Only the first variable decides which branch runs, so a plain variable against a
                // composed one still goes on to compare points.
                if (!ComposedVariable.isComposition(other))
                    return false;

                return variable.formula == other.formula;
            }


            if (variable.points.Count != other.points.Count)
                return false;

            foreach (var it in variable.points.OrderBy(p => p.station).Zip(other.points.OrderBy(p => p.station), (a,b)=> { return new { a, b }; }))
            {
                if (!IsEqual(it.a, it.b))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Segment comparison checks axis geometry, the placements, the optional offsets and then
        /// the parameter set.
        /// </summary>
        public static bool IsEqual (this BridgeSegment seg, BridgeSegment other)
        {
            if (!IsGeometriyEqual(seg.Axis, other.Axis))
                return false;

            if (!IsEqual(seg.start_placement, other.start_placement))
                return false;

            if (!IsEqual(seg.end_placement, other.end_placement))
                return false;

            if (!IsEqual(seg.start_offset, other.start_offset))
                return false;

            if (!IsEqual(seg.end_offset, other.end_offset))
                return false;

            if (!IsEqual(seg.end_placement, other.end_placement))
                return false;

            if (seg.Parameters.Count != other.Parameters.Count)
                return false;

            // Sorting by name makes the comparison independent of parameter order. OrderBy is
            // stable, so parameters that share a name keep their original relative order on each
            // side.
            var parameters0 = seg.Parameters.OrderBy(p => p.name).ToList();
            var parameters1 = other.Parameters.OrderBy(p => p.name).ToList();

            foreach (var it in parameters0.Zip(parameters1, (a, b) => { return new { a, b }; }))
            {
                if (!IsEqual(it.a, it.b))
                    return false;
            }

            // Function parameters were matched only by variable name above; here their full
            // variables (unit, formula or progression points) are compared as well.
            var params_var0 = parameters0.Where(p => p.type == ParameterVariation.FUNCTION).ToList();
            var params_var1 = parameters1.Where(p => p.type == ParameterVariation.FUNCTION).ToList();

            if (params_var0.Count != params_var1.Count)
                return false;


            foreach (var it in params_var0.OrderBy(v => v.name)
                .Zip(params_var1.OrderBy(v => v.name), (a, b) => { return new { a, b }; }))
            {
                if (!IsEqual(it.a.variable, it.b.variable))
                    return false;
            }

            var params_axis0 = parameters0.Where(p => p.type == ParameterVariation.BRIDGE_DEPENDENT_PROPERTY).ToList();
            var params_axis1 = parameters1.Where(p => p.type == ParameterVariation.BRIDGE_DEPENDENT_PROPERTY).ToList();

            if (params_axis0.Count != params_axis1.Count)
                return false;

            if (params_axis0.Any())
                return false;


            return true;
        }

        /// <summary>
        /// Definitions must agree on profile, symbol, every generation flag and material before
        /// their segments are compared.
        /// </summary>
        public static bool IsEqual (this ComponentDefinition component, ComponentDefinition other)
        {
            if (component.ProfileName != other.ProfileName ||
                component.SymbolId != other.SymbolId ||
                component.VerticalSections != other.VerticalSections ||
                component.CrossSectionMode != other.CrossSectionMode ||
                component.SelfIntersections != other.SelfIntersections ||
                component.LinearInterpolation != other.LinearInterpolation ||
                component.SectionOnDiscontinuities != other.SectionOnDiscontinuities ||
                component.IgnorePlacementLocations != other.IgnorePlacementLocations)
            {
                return false;
            }

            if (component.MaterialId != other.MaterialId)
                return false;

            if (component.DependentAxis != null)
                return false;

            if (!IsEqual(component.Segment, other.Segment))
                return false;

            return true;
        }

        /// <summary>
        /// Repeater-specific data (locations and gap rule) is checked first, then the shared
        /// definition fields through the ComponentDefinition overload.
        /// </summary>
        public static bool IsEqual (this ComponentRepeaterDefinition component, ComponentRepeaterDefinition other)
        {
            if (!IsEqual(component.Locations, other.Locations))
                return false;

            if (!IsEqual(component.Gap, other.Gap))
                return false;

            return IsEqual(component as ComponentDefinition, other as ComponentDefinition);
        }

        /// <summary>
        /// The location axis is compared only by uid, not by geometry.
        /// </summary>
        public static bool IsEqual (this ComponentLocationData locations, ComponentLocationData other)
        {
            if (locations.CreatePlacements != other.CreatePlacements)
                return false;

            if (locations.Interpolation != other.Interpolation)
                return false;

            if (locations.ApplyRotations != other.ApplyRotations)
                return false;

            if (locations.Axis.uid != other.Axis.uid)
                return false;

            if (locations.ConsiderInterpolationPoints != other.ConsiderInterpolationPoints)
                return false;

            if (locations.CreateEnvelope != other.CreateEnvelope)
                return false;

            if (locations.Orientation != other.Orientation)
                return false;

            if (!IsEqual(locations.Layout, other.Layout))
                return false;

            if (locations.PlacementIds.Count != other.PlacementIds.Count)
                return false;

            // Placement id entries are sorted by key on both sides, so dictionary enumeration
            // order does not matter; entries are paired by position after sorting.
            foreach (var it in locations.PlacementIds.OrderBy(p => p.Key).Zip(other.PlacementIds.OrderBy(p => p.Key), (a, b) => { return new { a, b }; }))
            {
                if (!IsEqual(it.a.Value, it.b.Value))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Distribution rules must match on every enum and count field; only Distance uses the
        /// tolerance.
        /// </summary>
        public static bool IsEqual (this DistributionRule rule, DistributionRule other)
        {
            if (rule.BorderItems != other.BorderItems)
                return false;

            if (rule.LayoutRule != other.LayoutRule)
                return false;

            if (rule.JustificationRule != other.JustificationRule)
                return false;

            if (rule.NumberOfItems != other.NumberOfItems)
                return false;

            if (!Math.isEqual(rule.Distance, other.Distance, Told))
                return false;

            return true;
        }

        /// <summary>
        /// Family symbols are treated as equal when both family name and type name match, whatever
        /// their element ids.
        /// </summary>
        public static bool IsEqual (this FamilySymbol symbol, FamilySymbol other)
        {
            return symbol.FamilyName == other.FamilyName && symbol.Name == other.Name;
        }

        /// <summary>
        /// Placement items must share name, uid, station and both flags.
        /// </summary>
        public static bool IsEqual (this PlacementItem pl, PlacementItem other)
        {
            if (pl.Name != other.Name)
                return false;

            if (pl.Uid != other.Uid)
                return false;

            if (!Math.isEqual(pl.Station, other.Station))
                return false;

            if (pl.IsSuplementary != other.IsSuplementary)
                return false;

            if (pl.Export != other.Export)
                return false;

            return true;
        }

        /// <summary>
        /// The public HasEqualId overloads map each type's identifier fields onto a (name, uid)
        /// pair and forward to the private helpers at the end of the class.
        /// </summary>
        public static bool HasEqualId (this Placement p0, Placement p1)
        {
            return p0.HasEqualId(p1.id, p1.uid);
        }

        public static bool HasEqualId (this Placement p0, PlacementItem p1)
        {
            return p0.HasEqualId(p1.Name, p1.Uid);
        }

        public static bool HasEqualId (this PlacementItem p0, PlacementItem p1)
        {
            return p0.HasEqualId(p1.Name, p1.Uid);
        }

        internal static bool HasEqualId (this Placement p0, BrareRio.Analysis.Placement p1)
        {
            return p0.HasEqualId(p1.Id, p1.UId);
        }

        public static bool HasEqualId(this Placement p0, PlacementId id)
        {
            return p0.HasEqualId(id.Name, id.Guid);
        }

        /// <summary>
        /// Either identifier is enough: two ids with the same Name but different Guids still count
        /// as the same placement.
        /// </summary>
        public static bool HasEqualId (this PlacementId p0, PlacementId p1)
        {
            return p0.Guid == p1.Guid || p0.Name == p1.Name;
        }

        public static bool HasEqualId (this PlacementId p0, PlacementItem p1)
        {
            return p0.HasEqualId(p1.Name, p1.Uid);
        }

        /// <summary>
        /// The match holds when the uid or the id agrees. For example, placement (id "P1", uid
        /// "u1") against ("P1", "u2") gives true through the id.
        /// </summary>
        static bool HasEqualId (this Placement p0, string id, string uid)
        {
            return p0.uid == uid || p0.id == id;
        }

        static bool HasEqualId (this PlacementId p0, string id, string uid)
        {
            return p0.Guid == uid || p0.Name == id;
        }

        static bool HasEqualId (this PlacementItem p0, string id, string uid)
        {
            return p0.Uid == uid || p0.Name == id;
        }

        /// <summary>
        /// Gives a fresh GUID to every placement whose uid is empty or repeats the axis uid, so
        /// placements can be told apart from each other and from their axis by uid. A null axis or
        /// placement list leaves nothing to do.
        /// </summary>
        public static void CleanPlacementsIds (this Axis axis)
        {

            if (axis == null || axis.placements == null)
                return;

            foreach (var pl in axis.placements)
            {
                if (String.IsNullOrEmpty(pl.uid) || pl.uid == axis.uid)
                    pl.uid = Guid.NewGuid().ToString();
            }
        }

        /// <summary>
        /// Builds a new Placement with its own PlacementLocalXform, so changing the copy's
        /// transform leaves the source's transform unchanged.
        /// </summary>
        public static Placement Duplicate(this Placement p0, bool reset = false)
        {
            Placement p1 = new Placement()
            {
                uid = p0.uid,
                id = p0.id,
                type = p0.type,
                station = p0.station,
                default_orientation = p0.default_orientation,
                layout_direction = p0.layout_direction,
                local_xform = new PlacementLocalXform()
                {
                   x = p0.local_xform.x,
                   y = p0.local_xform.y,
                   z = p0.local_xform.z
                }
            };

            // With reset, the copy gets a new GUID used as both uid and id, so HasEqualId no
            // longer ties it to the source.
            if (reset)
            {
                p1.uid = Guid.NewGuid().ToString();
                p1.id = p1.uid;
            }

            return p1;
        }


        /// <summary>
        /// Points the segment at the axis and swaps its start and end placements for the axis's own
        /// instances that match by uid or id; a placement without a match keeps its current object.
        /// </summary>
        public static void UpdateFromAxis(this BridgeSegment Segment, Axis axis)
        {
            if (axis == null)
                return;

            Segment.Axis = axis;
            // The lookup reads the segment's current start placement before it is replaced, so its
            // identifiers decide which axis placement is picked.
            var p0 = axis.placements.FirstOrDefault(p => p.HasEqualId(Segment.start_placement));
            if (p0 != null)
                Segment.start_placement = p0;

            var p1 = axis.placements.FirstOrDefault(p => p.HasEqualId(Segment.end_placement));
            if (p1 != null)
                Segment.end_placement = p1;

        }
    }

}
