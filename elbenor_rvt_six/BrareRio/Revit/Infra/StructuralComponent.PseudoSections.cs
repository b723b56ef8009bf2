/*
 * Builds the ordered cross-section locations for a component along an alignment interval and picks
 * each section's orientation. createPseudoSections gathers candidate stations from a polygonal
 * approximation of the alignment, vertical-alignment break points, profiled and offset-axis
 * parameters, and placements. It merges near-duplicates with comparers, restores any placements
 * lost in that merge, and walks the sorted stations to emit SectionLocation runs, starting a new
 * run after every station flagged C0. For each station it calls defineDrivingVectors, passing the
 * placement stations that bracket it. That method returns x/z vectors and, depending on
 * m_xFormMode, an optional shear DeformationMatrix. Both methods read shared state: m_axis,
 * m_relatedAxes, m_placements, m_xFormMode and the tolerance fields.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB.Structure;
using BrareRio.DBUtils;
using BrareRio.Utils;
using variableDependencies = System.Collections.Generic.KeyValuePair<BrareRio.Revit.Infra.DependentAxisDefinition.OffsetDirection, brarerio.model.bridge.Variable>;
using BrareRio.Geometry;
using System.Collections.Generic;

using BrareRio.Analysis;
using BrareRio.Analysis.Import;


using XYZ = Autodesk.Revit.DB.XYZ;
using BrareRio.Revit.Geometry;
using GeomFunc = BrareRio.Revit.Geometry.GeomFunc;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.Infra
{
    public partial class StructuralComponent : TaskReporter
    {
        /// <summary>
        /// Returns a list of runs: each inner list holds consecutive sections, and a C0 station
        /// ends one run and opens the next. The result is empty when the approximation yields no
        /// stations or when Abort is set.
        /// </summary>
        private List<List<SectionLocation>> createPseudoSections(
          Curve3d alignment,
          List<brarerio.model.bridge.SectionParameter> parameters,
          BrareRio.Geometry.Interval intrvl, bool vertical,
          List<brarerio.model.bridge.Placement> allPlacements)
        {
            log_process("Define Section Locations and orientation.");
            // Points of the polygonal approximation are mapped back to alignment stations, and any
            // point that does not map (null) is dropped.
            var stations = alignment.getPolygonalApproximation(intrvl, InterpolationTolerance)
              .Select(it => getCurvestationAtpoint(alignment, it))
              .Where(it => it != null)
              .ToList();
            // Without base stations nothing else is attempted, so vertical breaks and placements
            // alone never produce sections.
            if (!stations.Any())
            {
                return new List<List<SectionLocation>>();
            }

            // Thinning by InterpolationDistance happens before the explicit points below are
            // added, so those points are never removed by this call; duplicates among them are
            // merged later by the comparers.
            stations = stations.preprocessAccordingTolerance(InterpolationDistance);

            updateProgress(ProcessManager.TaskType.ProcessData, 40);
            log_process("Set continuity points vertical allignment.");
            // Vertical Alignment
            var centroidal = new List<CurveStation>();
            // The first and last elevation points are excluded after ordering by station, so only
            // interior break points count. With 5 points, Take(4).Skip(1) keeps the 2nd, 3rd and
            // 4th.
            if (m_axis.geometry.elevation_view.points.Count > 2)
            {
                foreach (var point in m_axis.geometry.elevation_view.points.OrderBy(it => it.station).Take(m_axis.geometry.elevation_view.points.Count - 1).Skip(1))
                {
                    if (intrvl.contains(point.station))
                    {
                        var derivatives = InfraCurveFactory.getDerivativesAtStation(alignment, point.station, vertical);
                        if (derivatives != null)
                        {
                            // A break with no radius, or a radius below c_eps, is a sharp kink and
                            // gets C0 = true. A C0 station later splits the sections into two
                            // runs.
                            var valueC0 = point.radius != null ? System.Math.Abs((double)point.radius) < c_eps : true;
                            var ni = new CurveStation()
                            {
                                Parameter = point.station,
                                Point = derivatives.Origin,
                                Psys = null,
                                Csys = derivatives,
                                C0 = valueC0
                            };
                            // Kept separately so that a placement station falling on a vertical
                            // break can be recognised when frames are evaluated.
                            centroidal.Add(ni);
                            stations.Add(ni);
                        }
                    }
                }
            }

            updateProgress(ProcessManager.TaskType.ProcessData, 60);
            log_process("Set continuity points for parameters.");
            // Piecewise constant and polygonal parameters
            // Each point of a variable adds its continuity points, its neighbours (itself at the
            // ends) bounding them.
            void varBuilder(brarerio.model.bridge.Variable variable)
            {
                var points = variable.points;
                for (int i = 0, c = points.Count; i < c; i++)
                    addContinuityPoints(ref stations, points[i], points[i == 0 ? i : i - 1], points[i == c - 1 ? i : i + 1], alignment, intrvl);
            }
            // Wraps the local function in a delegate; calling it is the same as calling varBuilder
            // directly.
            var getDiscontinuitiesFromVariableExp = new Action<brarerio.model.bridge.Variable>(varBuilder);

            //mulitvariable
            foreach (var parameter in parameters.Where(pm => pm.type == brarerio.model.bridge.ParameterVariation.Profiled))
            {
                // For a composed variable, its own continuity points are added, then every axis
                // variable named in its formula is treated as an ordinary variable. The continue
                // stops the composed variable from also going through the ordinary path.
                if (ComposedVariable.isComposition(parameter.variable))
                {
                    addContinuityPoints(
                        stations,
                        parameter.variable,
                        alignment, intrvl,
                        InterpolationDistance);

                    var related = ComposedVariable.GetVariableNames(parameter.variable.formula);
                    foreach (var variable in m_axis.variables.Where(it => related.Contains(it.name)))
                    {
                        getDiscontinuitiesFromVariableExp(variable);
                    }
                    continue;
                }

                getDiscontinuitiesFromVariableExp(parameter.variable);
            }

            // offset related parameters.
            HashSet<string> defIds = new HashSet<string>();
            // Parameters whose axis_id is not in m_relatedAxes are skipped without any message.
            foreach (var parameter in parameters.Where(pm => pm.type == brarerio.model.bridge.ParameterVariation.OffsetAxisRelated))
            {
                Tuple<Curve3d, ReferencedAxis> axis;
                if (!m_relatedAxes.TryGetValue(parameter.axis_id, out axis))
                {
                    continue;
                }

                // defIds makes each referenced axis contribute points only once, even when several
                // parameters point to it.
                if (!defIds.Add(axis.Item2.Id))
                    continue;

                if (axis.Item2.IsAxis)
                {
                    var ax = axis.Item1;
                    // Maps both ends of the interval onto the related axis's parameter space.
                    var ra0 = InfraCurveFactory.mapToReferenceAxis(ax, alignment, intrvl.start());

                    var ra1 = InfraCurveFactory.mapToReferenceAxis(ax, alignment, intrvl.end());

                    // If neither end maps, the axis adds nothing.
                    if (!ra0.HasValue && !ra1.HasValue)
                    {
                        continue;
                    }

                    var currentDomain = ax.domain();

                    // A missing end falls back to the axis point nearest the alignment start (or
                    // end, below). If that also fails, the axis domain bound is used instead.
                    if (!ra0.HasValue)
                    {
                        double ra00 = 0d, dist00 = 0d;
                        if (ax.nearest(alignment.startPoint(), ref ra00, ref dist00))
                        {
                            ra0 = ra00;
                        }
                    }
                    if (!ra1.HasValue)
                    {
                        double ra01 = 0d, dist01 = 0d;
                        if (ax.nearest(alignment.endPoint(), ref ra01, ref dist01))
                        {
                            ra1 = ra01;
                        }
                    }

                    var iv = Interval.create(ra0 ?? currentDomain.start(), ra1 ?? currentDomain.end());

                    var civ = new BrareRio.Geometry.Interval(iv.I0, iv.I1);

                    // The related axis is approximated over the mapped interval, and each of its
                    // points is then projected back onto the alignment (next statement). The added
                    // stations are therefore alignment parameters, and points that do not project
                    // are dropped.
                    var additional_sLocs_a = ax.getPolygonalApproximation(civ, InterpolationTolerance)
                        .Select(it => getCurvestationAtpoint(ax, it))
                        .Where(it => it != null)
                        .ToList();

                    additional_sLocs_a = additional_sLocs_a
                        .Select(pt => getCurvestationAtpoint(alignment, pt.Point))
                        .Where(pt => pt != null)
                        .ToList();

                    if (additional_sLocs_a.Any())
                    {
                        stations.AddRange(additional_sLocs_a);
                    }

                    continue;
                }

                // Not a plain axis: its offset variables each add continuity points along the
                // alignment.
                var da = axis.Item2.DependentAxis;

                foreach (variableDependencies variables in da.Offsets)
                {
                    List<brarerio.model.bridge.VariableProgression> points = variables.Value.points
                        .OrderBy(it => it.station)
                        .ToList();

                    if (!points.Any())
                    {
                        continue;
                    }

                    // Skips variables lying wholly outside the interval. With interval 10..50 and
                    // points from 50 to 80, the first station 50 >= 50, so the variable is
                    // skipped.
                    if (points.First().station >= intrvl.maxVal() || points.Last().station <= intrvl.minVal())
                    {
                        continue;
                    }

                    // The neighbours repeat the point itself at the ends, and the boolean flags
                    // the first and last points as ends.
                    for (int i = 0, c = points.Count; i < c; i++)
                    {
                        var current = points[i];
                        var prev = i == 0 ? current : points[i - 1];
                        var next = (i < c - 1) ? points[i + 1] : current;
                        addContinuityPoints(
                            ref stations,
                            current,
                            prev,
                            next,
                            alignment, intrvl,
                            i == 0 || i == c - 1,
                            InterpolationDistance);
                    }
                }
            }

            log_process("Remove repeated interpolation points.");
            List<brarerio.model.bridge.Placement> placements = new List<brarerio.model.bridge.Placement>();
            // Placements inside the interval become stations that carry their own frame (Psys) and
            // id. The placements list records which ones were added so they can be checked after
            // merging.
            if (!m_ignorePlacementLocations)
            {
                // Always addplacement for aid of sectional configuration
                foreach (brarerio.model.bridge.Placement placement in allPlacements)
                {
                    if (intrvl.contains(placement.station))
                    {
                        var phi = InfraCurveFactory.getPlacementCoordinateSystem(alignment, placement);
                        if (phi != null)
                        {
                            // Csys is the alignment frame at the station and Psys is the placement
                            // frame; defineDrivingVectors uses the angle between them for rotation
                            // and shear.
                            var basis = InfraCurveFactory.getDerivativesAtStation(alignment, placement.station, vertical);

                            stations.Add(new CurveStation()
                            {
                                Parameter = placement.station,
                                Point = phi.Origin,
                                Csys = basis,
                                Psys = phi,
                                PlacamentId = new PlacementId(placement),
                                PlacamentRotation = InfraCurveFactory.hasPlacementDistortion(placement)
                            });

                            placements.Add(placement);
                        }
                    }
                }
            }

            // With m_considerAllDiscontinuities, grouping uses both distance and tolerance;
            // otherwise it uses InterpolationDistance only.
            CurveStationcomparer comparer = m_considerAllDiscontinuities ?
                    (CurveStationcomparer)new ComponentStationComparer(InterpolationDistance, InterpolationTolerance) :
                        new CurveStationcomparer(InterpolationDistance);

            // Stations are sorted, grouped by the comparer as equal, and each group is reduced to
            // one station by stripForPlacements.
            var inc = stations
                .OrderBy(it => it.Parameter)
                .GroupBy(it => it, comparer)
                .Select(it => it.ToList())
                .Select(it => stripForPlacements(it))
                .ToList();

            if (m_considerAllDiscontinuities)
            {
                // A second merge with the tighter c_tol collapses discontinuity points that are
                // still nearly coincident.
                var pseudo_comparer = new CurveStationcomparer(c_tol);
                inc = inc
                    .OrderBy(it => it.Parameter)
                    .GroupBy(it => it, pseudo_comparer)
                    .Select(it => it.ToList())
                    .Select(it => stripDiscontinuityPoints(it))
                    .ToList();
            }

            // Placement stations that survived the merging.
            var snap = inc
                .Where(it => it.PlacamentId != null)
                .ToList();

            // check all placements are included otherwise give the placements a new chance.
            if (!m_ignorePlacementLocations && snap.Count < placements.Count)
            {
                log_process("Some placements are missing due to accuracy settings, forcing to consider them.");
                // Placements not matched by a surviving station, where a match needs equal
                // local_xform and a station within c_tol.
                var accepted_p = placements.Where(v => !snap.Any(
                        pt => pt.PlacamentId.Transform == v.local_xform &&
                        BrareRio.Utils.Math.isEqual(pt.PlacamentId.Station, v.station, c_tol))).ToList();

                foreach (var pl in accepted_p)
                {
                    // A missed placement is added only when no station lies within c_tol of it, so
                    // a placement absorbed into a nearby station is not duplicated.
                    if (!inc.Any(it => BrareRio.Utils.Math.isEqual(it.Parameter, pl.station, c_tol)))
                    {
                        var phi = InfraCurveFactory.getPlacementCoordinateSystem(alignment, pl);
                        if (phi != null)
                        {
                            var basis = InfraCurveFactory.getDerivativesAtStation(alignment, pl.station, vertical);
                            var c = new CurveStation()
                            {
                                Parameter = pl.station,
                                Point = phi.Origin,
                                Csys = basis,
                                Psys = phi,
                                PlacamentId = new PlacementId(pl),
                                PlacamentRotation = InfraCurveFactory.hasPlacementDistortion(pl)
                            };
                            inc.Add(c);
                        }
                    }
                }

                // Re-sorted because the forced placements were appended at the end.
                inc = inc.OrderBy(it => it.Parameter).ToList();
            }

            // The interval ends are never treated as breaks, so no run is split at the first or
            // last station.
            inc.First().C0 = false;
            inc.Last().C0 = false;

            log_process("Remove repeated points.");
            updateProgress(ProcessManager.TaskType.ProcessData, 70);

            var sections = new List<List<SectionLocation>>();

            if (Abort)
            {
                return sections;
            }

            // Starting bracket: pl_0 is built from the pMin placement but has no PlacamentId, so
            // it is never taken for a real placement station.
            var pl_0_phi = InfraCurveFactory.getPlacementCoordinateSystem(alignment, m_placements.Item1); // pMin
            var pl_1_phi = InfraCurveFactory.getPlacementCoordinateSystem(alignment, m_placements.Item2); // pMax

            var csysAtp0 = InfraCurveFactory.getDerivativesAtStation(alignment, m_placements.Item1.station, vertical);
            var csysAtp1 = InfraCurveFactory.getDerivativesAtStation(alignment, m_placements.Item2.station, vertical);
            CurveStation pl_0 = new CurveStation()
            {
                Parameter = m_placements.Item1.station,
                Point = pl_0_phi.Origin,
                Csys = csysAtp0,
                Psys = pl_0_phi,
                PlacamentRotation = InfraCurveFactory.hasPlacementDistortion(m_placements.Item1)
            };
            // The initial upper bracket is the first surviving placement station, or the pMax
            // placement when there is none.
            var pl_1 = inc.FirstOrDefault(v => v.PlacamentId != null) ?? new CurveStation()
            {
                Parameter = m_placements.Item2.station,
                Point = pl_1_phi.Origin,
                Csys = csysAtp1,
                Psys = pl_1_phi,
                PlacamentRotation = InfraCurveFactory.hasPlacementDistortion(m_placements.Item2),
            };

            log_process("Defining Section's coordinate systems.");

            sections.Add(new List<SectionLocation>());
            foreach (var item in inc)
            {
                var xForm = new Xform();

                // By default the frame is evaluated exactly at the station parameter.
                var adaptedS = item.Parameter;
                alignment.eval(adaptedS, xForm);

                // At a C0 placement with distortion that also lies on a vertical break, the frame
                // is evaluated 1e-4 before the station, which takes the incoming side of the kink.
                if (item.C0
                    && item.Psys != null
                    && item.PlacamentRotation == true
                    && centroidal.Any(v => BrareRio.Utils.Math.isEqual(v.Parameter, item.Parameter, c_tol)))
                {
                    adaptedS = item.Parameter - 1E-04;
                    alignment.eval(adaptedS, xForm);
                }

                DeformationMatrix deformation = null;
                XYZ xVec = null, zVec = null;
                // prev and next are the current bracketing placement stations.
                defineDrivingVectors(item, xForm, vertical, pl_0, pl_1, ref xVec, ref zVec, ref deformation);

                // A C0 station is emitted twice at the same point. With station 100, the section
                // at 99.9999 closes the current run and the one at 100.0001 opens the new one.
                if (item.C0)
                {
                    adaptedS = item.Parameter - 1E-04;
                    sections.Last().Add(SectionLocation.CreateSection(item.Point, zVec, xVec, vertical, adaptedS, deformation));
                    sections.Add(new List<SectionLocation>());
                    defineDrivingVectors(item, xForm, vertical, pl_0, pl_1, ref xVec, ref zVec, ref deformation);
                    adaptedS = item.Parameter + 1E-04;
                }

                sections.Last().Add(SectionLocation.CreateSection(item.Point, zVec, xVec, vertical, adaptedS, deformation));

                // Once a placement is passed, it becomes the lower bracket. The upper bracket
                // becomes the next station carrying Psys, or pMax if there is none.
                if (item.Psys != null)
                {
                    pl_0 = item;
                    pl_1 = inc.FirstOrDefault(it => it.Parameter > item.Parameter && it.Psys != null) ??
                        new CurveStation()
                        {
                            Parameter = m_placements.Item2.station,
                            Point = pl_1_phi.Origin,
                            Csys = csysAtp1,
                            Psys = pl_1_phi,
                            PlacamentRotation = InfraCurveFactory.hasPlacementDistortion(m_placements.Item2)
                        };
                }
            }

            log_process("Sections are defined.");
            updateProgress(ProcessManager.TaskType.ProcessData, 90);
            return sections;
        }

        /// <summary>
        /// Outputs go through the ref parameters; deformation is assigned only on the shear paths.
        /// prev and next are the placement stations bracketing item.
        /// </summary>
        private void defineDrivingVectors(CurveStation item, Xform xForm, bool vertical, CurveStation prev, CurveStation next, ref XYZ xVec, ref XYZ zVec, ref DeformationMatrix deformation)
        {
            // Linear position of a station between the brackets. With prev 100, next 140 and
            // station 110, the ratio is 0.25.
            var aRatio = new Func<double, double>(
                (s) => (s - prev.Parameter) / (next.Parameter - prev.Parameter));

            var id = InfraCurveFactory.toRvtTransform(xForm);
            Transform vyErr = null;
            // In vertical mode, a frame whose Z is not parallel to the global Z within c_rad_eps
            // is kept in vyErr, then rotated so its Z matches the global Z. vyErr is passed on to
            // the shear computation.
            if (vertical && !GeometryHelper.isParallel(id.BasisZ, InfraCurveFactory.CoordinateSystem.BasisZ, c_rad_eps))
            {
                vyErr = new Transform(id);
                var _v = GeomFunc.matchTransformation(id.BasisZ, InfraCurveFactory.CoordinateSystem.BasisZ, id.Origin);
                // override base z axis
                id = _v.Multiply(id);
            }

            // When neither bracket has placement distortion, the undeformed frame vectors are
            // used.
            var exErr = prev.PlacamentRotation == false &&
                        next.PlacamentRotation == false;

            // switch(true) tests the guarded cases in order, and the first guard that holds wins.
            switch (true)
            {
                case bool _ when exErr:
                case bool _ when m_xFormMode == CrossSectionTransformationMode.Udeformed:
                    xVec = id.BasisX;
                    zVec = id.BasisZ;
                    return;

                // Stations without a placement frame get vectors interpolated between the
                // brackets.
                case bool _ when item.Psys == null:
                    {
                        // In AtPlacements mode only placement stations are deformed, so other
                        // stations keep the frame.
                        if (m_xFormMode.HasFlag(CrossSectionTransformationMode.AtPlacements))
                        {
                            xVec = id.BasisX;
                            zVec = id.BasisZ;
                            return;
                        }

                        var s = aRatio(item.Parameter);

                        // Signed angle from left to right about the plane normal, flipped to agree
                        // with the given normal. Parallel vectors give 0, and angles above π are
                        // shifted down by 2π.
                        var angleOnPlane = new Func<XYZ, XYZ, XYZ, double>((left, right, normal) =>
                        {
                            var wpn = left.CrossProduct(right).Normalize();
                            if (!GeomFunc.hasSameSense(wpn, normal, 1e-11))
                            {
                                wpn = -wpn;
                            }

                            var angle = wpn.IsZeroLength() ? 0d : left.AngleOnPlaneTo(right, wpn);
                            if (BrareRio.Utils.Math.isGreater(angle, System.Math.PI))
                            {
                                angle -= 2 * System.Math.PI;
                            }

                            return angle;
                        });

                        // Angle from alignment X to placement X at each bracket, interpolated
                        // linearly. With 0.1 and 0.3 and s = 0.25, the result is 0.15.
                        var dAngleX0 = angleOnPlane(prev.Csys.BasisX, prev.Psys.BasisX, id.BasisZ);
                        var dAngleX1 = angleOnPlane(next.Csys.BasisX, next.Psys.BasisX, id.BasisZ);
                        var dAngleX = dAngleX0 + (dAngleX1 - dAngleX0) * s;

                        // The same interpolation for Z, measured about the current X axis.
                        var dAngleZ0 = angleOnPlane(prev.Csys.BasisZ, prev.Psys.BasisZ, id.BasisX);
                        var dAngleZ1 = angleOnPlane(next.Csys.BasisZ, next.Psys.BasisZ, id.BasisX);
                        var dAngleZ = dAngleZ0 + (dAngleZ1 - dAngleZ0) * s;

                        // Angles within c_rad_eps of zero use the identity instead of a rotation.
                        var tR_X = BrareRio.Utils.Math.isEqual(dAngleX, 0d, c_rad_eps) ?
                                        Transform.Identity : Transform.CreateRotation(id.BasisZ, dAngleX);
                        var tR_Z = BrareRio.Utils.Math.isEqual(dAngleZ, 0d, c_rad_eps) ?
                                        Transform.Identity : Transform.CreateRotation(id.BasisX, dAngleZ);

                        // Rotation mode returns the rotated vectors and creates no deformation.
                        if (m_xFormMode.HasFlag(CrossSectionTransformationMode.Rotation))
                        {
                            xVec = tR_X.OfVector(id.BasisX);
                            zVec = tR_Z.OfVector(id.BasisZ);
                            return;
                        }

                        // In the remaining modes the section keeps the frame vectors; Shear only
                        // adds a deformation matrix.
                        xVec = id.BasisX;
                        zVec = id.BasisZ;

                        if (!m_xFormMode.HasFlag(CrossSectionTransformationMode.Shear))
                        {
                            break;
                        }

                        // The base system takes the frame bases with the origin of
                        // Transform.Identity.
                        var baseSystem = Transform.Identity;
                        baseSystem.BasisX = id.BasisX;
                        baseSystem.BasisY = id.BasisY;
                        baseSystem.BasisZ = id.BasisZ;

                        var deformedSystem = Transform.Identity;
                        deformedSystem.BasisZ = tR_Z.OfVector(id.BasisZ);
                        deformedSystem.BasisX = tR_X.OfVector(id.BasisX);
                        // The deformed Y is Z × X of the rotated axes.
                        deformedSystem.BasisY = deformedSystem.BasisZ.CrossProduct(deformedSystem.BasisX);

                        var shear = GeomFunc.computeShearMatrix4DeformedSystems(baseSystem, deformedSystem, vyErr);

                        deformation = new DeformationMatrix()
                        {
                            BaseSystem = baseSystem,
                            DeformedSystem = deformedSystem,
                            Shear = shear
                        };
                        break;
                    }

                // Placement stations: the vectors must follow the placement's own frame.
                default:
                    // else we have to provide the same vector as the placement uses.
                    switch (true)
                    {
                        // Rotation mode takes the placement bases directly.
                        case bool _ when m_xFormMode.HasFlag(CrossSectionTransformationMode.Rotation):
                            xVec = item.Psys.BasisX;
                            zVec = item.Psys.BasisZ;
                            break;

                        default:
                            xVec = id.BasisX;
                            zVec = id.BasisZ;

                            if (!m_xFormMode.HasFlag(CrossSectionTransformationMode.Shear))
                            {
                                break;
                            }

                            var s = Transform.Identity;
                            s.BasisX = id.BasisX;
                            s.BasisY = id.BasisY;
                            s.BasisZ = id.BasisZ;
                            // Shear is computed from the frame to the placement frame itself, not
                            // from interpolated angles.
                            var n = GeomFunc.computeShearMatrix4DeformedSystems(s, item.Psys, vyErr);

                            deformation = new DeformationMatrix()
                            {
                                BaseSystem = s,
                                DeformedSystem = item.Psys,
                                Shear = n
                            };
                            break;
                    }
                    break;
            }
        }
    }
}
