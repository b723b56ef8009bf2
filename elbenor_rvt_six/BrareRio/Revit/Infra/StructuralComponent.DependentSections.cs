/*
 * Builds the ordered stations along a dependent axis and turns them into section locations.
 * createPseudoSectionsOnDependentAxis samples the alignment as a polygon, then adds stations at
 * interior elevation-view breaks, at the progression points of piecewise generic parameters
 * (through the two addContinuityPoints overloads), at placements and at interior offset points
 * without progression. Stations closer than the interpolation settings are merged, and placements
 * lost in that merge are added back. The sorted stations are then walked, building a frame for
 * each and calling defineDrivingVectors. Stations flagged C0 split the output into separate runs
 * of sections, and each placement station resets the start and end used for the driving vectors.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

using Bond;

using BrareRio.Analysis;
using BrareRio.Analysis.Import;
using BrareRio.Geometry;

using BrareRio.Revit.Geometry;

using Bridge = brarerio.model.bridge;

namespace BrareRio.Revit.Infra
{
    public partial class StructuralComponent : TaskReporter
    {
        #region Methods

        /// <summary>
        /// Add continuity points where necessary.
        /// </summary>
        public static void addContinuityPoints(ref List<CurveStation> interpolation,
            Bridge.VariableProgression param, Bridge.VariableProgression prev, Bridge.VariableProgression next,
            Curve3d alignment, Interval intrvl, bool isEnd = false, double tol = 0.1)
        {
            // Nothing is added when the point and both neighbours lie outside the interval, so a
            // progression wholly beyond this axis range leaves the list untouched.
            if (!intrvl.contains(param.station) && !intrvl.contains(prev.station) && !intrvl.contains(next.station))
                return;

            // The sampling limits run from the previous point to the next one when those lie
            // inside the interval, and otherwise fall back to an interval bound: prev at 5 and
            // param at 20 with the interval [10,50] give startLmt = Math.Min(20, 10) = 10.
            double startLmt = intrvl.contains(prev.station) ? prev.station
                : intrvl.contains(param.station) ? Math.Min(param.station, intrvl.minVal())
                : intrvl.contains(next.station) ? Math.Min(next.station, intrvl.minVal())
                : intrvl.minVal();
            // Mirror of startLmt on the end side: next.station if it is inside, otherwise the
            // interval maximum through the Math.Max choices.
            double endLmt = intrvl.contains(next.station) ? next.station
                : intrvl.contains(param.station) ? Math.Max(param.station, intrvl.maxVal())
                : intrvl.contains(prev.station) ? Math.Max(prev.station, intrvl.maxVal())
                : intrvl.maxVal();

            // The point's station is clamped into the interval, so 60 with [10,50] becomes 50, and
            // a point just beyond the range still adds a station at the range end.
            double actualStation = intrvl.contains(param.station) ? param.station
                : param.station < intrvl.minVal() ? intrvl.minVal() : intrvl.maxVal();

            Point3d ptDependent = new Point3d();
            Vector3d vxDependent = new Vector3d();
            // If the alignment cannot be evaluated at that station, the method adds nothing at
            // all, not even the base station.
            if (!alignment.eval(actualStation, ptDependent, vxDependent))
                return;

            Func<Point3d, XYZ> toXYZ = (geo) => new XYZ(geo.x(), geo.y(), geo.z());
            // Samples the alignment evenly from s0 to s1 and appends one smooth station for each
            // sample that lies inside the interval and evaluates.
            Action<double, double, List<CurveStation>> addExtra = (s0, s1, set) =>
            {
                double lngth = Math.Abs(s1 - s0);
                if (lngth < c_eps)
                    return;

                // The division count is the part of the span clipped to the interval divided by
                // tol, with at least 10 divisions. Span 0..5 inside [0,10] with tol 0.1 gives 50
                // divisions, a step of 0.1 and 51 samples. Span 0..0.5 gives 5, which is raised to
                // 10 for a step of 0.05.
                double diff = Math.Abs(Math.Min(s1, intrvl.maxVal()) - Math.Max(s0, intrvl.minVal())) / tol;
                int div = Math.Max(10, Math.Max(1, (int)Math.Floor(diff)));
                // The step uses the unclipped length, so samples past the interval ends are
                // produced and then dropped by the contains check below.
                double incr = lngth / div;
                for (int stepIx = 0; stepIx <= div; stepIx++)
                {
                    Point3d ptMapped = new Point3d();
                    Vector3d vxMapped = new Vector3d();
                    double st = s0 + (incr * stepIx);
                    if ((!intrvl.contains(st)) || (!alignment.eval(st, ptMapped, vxMapped)))
                        continue;

                    set.Add(new CurveStation() { Parameter = st, Point = toXYZ(ptMapped), C0 = false });
                }
            };

            // The clamped station itself is added as a smooth point before the
            // progression-specific samples.
            interpolation.Add(new CurveStation() { Parameter = actualStation, Point = toXYZ(ptDependent), C0 = false });

            // plmt limits how far from the point the one-sided sampling reaches when the
            // neighbouring segment has its own progression.
            double plmt = (endLmt - startLmt) * 0.5; // half the distance between the limits
            Bridge.Progression how = param.progression;
            switch (how)
            {
                case Bridge.Progression.Linear:
                    // For a linear progression, sampling runs back toward the previous point. It
                    // covers the whole stretch from startLmt when the previous point has no
                    // progression, and otherwise only half the limit span, clipped to the interval
                    // minimum.
                    if (prev.progression == Bridge.Progression.None)
                        addExtra(startLmt, actualStation, interpolation);
                    else
                        addExtra(Math.Max(actualStation - (plmt), intrvl.minVal()), actualStation, interpolation);

                    // A second copy of the point flagged C0 is added when a station just after
                    // startLmt is still inside the interval; that flag later splits the sections
                    // into separate runs at this station.
                    double pa = startLmt + 1e-4;
                    if (intrvl.contains(pa))
                        interpolation.Add(new CurveStation() { Parameter = actualStation, Point = toXYZ(ptDependent), C0 = true });

                    break;
                // EaseOut mirrors the linear case toward the next point, and marks the break when
                // a station just before endLmt is inside the interval.
                case Bridge.Progression.EaseOut:
                    if (next.progression == Bridge.Progression.None)
                        addExtra(actualStation, endLmt, interpolation);
                    else
                        addExtra(actualStation, Math.Min(actualStation + (plmt), intrvl.maxVal()), interpolation);
                    double pb = endLmt - 1e-4;
                    if (intrvl.contains(pb))
                        interpolation.Add(new CurveStation() { Parameter = actualStation, Point = toXYZ(ptDependent), C0 = true });
                    break;
                case Bridge.Progression.None: // final station, add it and embrace.
                    // A point without progression gets a second copy of itself that marks a break
                    // unless isEnd is set; createPseudoSectionsOnDependentAxis uses the default,
                    // so there it always marks a break.
                    interpolation.Add(new CurveStation() { Parameter = actualStation, Point = toXYZ(ptDependent), C0 = !isEnd });
                    break;
                // Eased progressions get smooth samples across the whole span between the
                // neighbours and no break.
                case Bridge.Progression.EaseIn:
                case Bridge.Progression.EaseInOut:
                    addExtra(startLmt, endLmt, interpolation);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Add continuity points where necessary.
        /// </summary>
        public void addContinuityPoints(List<CurveStation> interpolation, Bridge.Variable variable,
            Curve3d alignment, Interval axisIntrvl, double tol = 0.1)
        {
            Interval intrvl;
            Func<Point3d, XYZ> toXYZ = (geo) => new XYZ(geo.x(), geo.y(), geo.z());
            // When any axis variable carries points, the range is narrowed to the stations covered
            // by the variables named in the formula. It is still clipped to the axis interval, and
            // it stays the full axis interval if none of those variables has points.
            if (m_axis.variables.Any((v) => v.points.Any()))
            {
                // The variable names in the formula decide which axis variables bound the range.
                HashSet<string> eqVars = ComposedVariable.GetVariableNames(variable.formula);
                List<Bridge.Variable> inEq = m_axis.variables.Where((v) => eqVars.Contains(v.name) && v.points.Any()).ToList();
                // Formula variables with points spanning stations 5..80 on an axis interval
                // [10,60] give [10,60]; points spanning 20..40 give [20,40].
                intrvl = inEq.Any()
                    ? new Interval(Math.Max(inEq.Min((v) => v.points.Min((p) => p.station)), axisIntrvl.minVal()),
                        Math.Min(inEq.Max((v) => v.points.Max((p) => p.station)), axisIntrvl.maxVal()))
                    : axisIntrvl;
            }
            else
            {
                intrvl = axisIntrvl;
            }

            // The same even sampler as in the static overload, bounded here by the narrowed
            // interval; every station it adds is smooth, with no C0 flag.
            Action<double, double, List<CurveStation>> addExtra = (s0, s1, set) =>
            {
                double lngth = Math.Abs(s1 - s0);
                if (lngth < c_eps)
                    return;

                double diff = Math.Abs(Math.Min(s1, intrvl.maxVal()) - Math.Max(s0, intrvl.minVal())) / tol;
                int div = Math.Max(10, Math.Max(1, (int)Math.Floor(diff)));
                double incr = lngth / div;
                for (int stepIx = 0; stepIx <= div; stepIx++)
                {
                    Point3d ptMapped = new Point3d();
                    Vector3d vxMapped = new Vector3d();
                    double st = s0 + (incr * stepIx);
                    if ((!intrvl.contains(st)) || (!alignment.eval(st, ptMapped, vxMapped)))
                        continue;

                    set.Add(new CurveStation() { Parameter = st, Point = toXYZ(ptMapped), C0 = false });
                }
            };

            // The whole narrowed range is sampled once, so a composed parameter gets dense
            // stations wherever its inputs are defined, spaced by tol (the caller passes
            // InterpolationDistance).
            addExtra(intrvl.minVal(), intrvl.maxVal(), interpolation);
        }

        /// <summary>
        /// Returns runs of section locations for the dependent axis. mainAxIntrvl is in main-axis
        /// stations, and vertical is passed on to frame and section creation.
        /// </summary>
        private List<List<SectionLocation>> createPseudoSectionsOnDependentAxis(DependentAxisDefinition dependent,
          Curve3d alignment, Curve3d mainAx, List<Bridge.SectionParameter> parameters, Interval mainAxIntrvl, bool vertical,
          List<Bridge.Placement> allPlacements)
        {
            #region Adjust Stations

            log_process("Define Section Locations and orientation.");
            // The main-axis interval is mapped onto the dependent alignment; later contains checks
            // on intrvl use dependent-axis parameters, while checks on mainAxIntrvl use main-axis
            // stations.
            Interval intrvl = InfraCurveFactory.mapToDependentAxis(alignment, mainAx, mainAxIntrvl);

            // Base stations come from a polygonal approximation of the alignment. Each vertex's
            // x() is used as the alignment parameter, with a frame from getDerivativesAtStation.
            List<CurveStation> stations = alignment
                .getPolygonalApproximation(intrvl, InterpolationTolerance)
                .Select((pt) =>
                {
                    double st = InfraCurveFactory.mapFromDependentAxis(mainAx, alignment, pt.x());
                    Autodesk.Revit.DB.Transform sys = InfraCurveFactory.getDerivativesAtStation(alignment, pt.x(), false);
                    // Vertices without a frame, or whose parameter falls outside the mapped
                    // interval, become null and are removed by the Where filter below.
                    if (sys is null)
                        return null;

                    if (!intrvl.contains(pt.x()))
                    {
                        System.Diagnostics.Debug.WriteLine("Out of interval.");
                        return null;
                    }

                    return new CurveStation() { Parameter = pt.x(), Point = sys.Origin, Psys = null, Csys = sys, };
                })
                .Where((it)=>it != null).ToList();

            // With no base station there is nothing to build sections from, so an empty list of
            // runs is returned; this also keeps the later First() and Last() calls from failing.
            if (!stations.Any())
                return new List<List<SectionLocation>>();

            // The sampled stations are thinned by InterpolationDistance before any break or
            // placement station is added, so those later stations are not thinned here.
            stations = StructuralHelper.preprocessAccordingTolerance(stations, InterpolationDistance);

            #region Enlarge with breaks on elevation view

            updateProgress(BrareRio.Analysis.Import.ProcessManager.TaskType.ProcessData, 40);
            log_process("Set continuity points vertical allignment.");

            if (m_axis.geometry.elevation_view.points.Count > 2)
            {
                // Sorting and then Take(Count - 1).Skip(1) keeps only interior elevation points:
                // with 5 points, the 2nd to 4th are visited, so the ends never become break
                // stations here.
                foreach (Bridge.ElevationViewPoint vpt in m_axis.geometry.elevation_view.points.OrderBy((it) => it.station).Take(m_axis.geometry.elevation_view.points.Count - 1).Skip(1))
                {
                    if (mainAxIntrvl.contains(vpt.station))
                    {
                        double st = InfraCurveFactory.mapToDependentAxis(alignment, mainAx, vpt.station);
                        Autodesk.Revit.DB.Transform sys = InfraCurveFactory.getDerivativesAtStation(alignment, st, false);
                        if (sys is null) continue;

                        // A vertical break with no radius, or a radius near zero, is a kink in the
                        // profile and is marked C0 so sections split there; a rounded break only
                        // adds a smooth station.
                        bool isTangentDiscontinuity = !vpt.radius.HasValue || Math.Abs(vpt.radius.Value) < c_eps;
                        stations.Add(new CurveStation() { Parameter = st, Point = sys.Origin, Psys = null, Csys = sys, C0 = isTangentDiscontinuity });
                    }
                }
            }

            #endregion

            #region Enlarge by compound variables (too complex to include in axis.parameters...)

            updateProgress(BrareRio.Analysis.Import.ProcessManager.TaskType.ProcessData, 60);

            log_process("Set continuity points for parameters.");
            //! ensure there are points, for parameters that have more.
            var addParameterVariations = new Action<Bridge.Variable>((variable) =>
            {
                var points = variable.points;
                foreach (Bridge.VariableProgression pt in points)
                {
                    int ix = points.IndexOf(pt);
                    int count = points.Count;
                    // Neighbours are taken by list position; the first point acts as its own
                    // previous point and the last as its own next, so startLmt or endLmt then
                    // falls on the point itself.
                    Bridge.VariableProgression prev = count == 0 ? null : ix == 0 ? points[0] : points[ix - 1];
                    Bridge.VariableProgression next = count == 0 ? null : ix == count - 1 ? points[count - 1] : points[ix + 1];
                    // Each progression point adds its stations straight into the shared stations
                    // list, using the dependent-axis interval and the default tol and isEnd.
                    addContinuityPoints(ref stations, pt, prev, next, alignment, intrvl);
                }
            });

            // Only piecewise generic parameters add stations here; other variation types rely on
            // the base sampling.
            foreach (Bridge.SectionParameter p in parameters
              .Where((pm) => pm.type == Bridge.ParameterVariation.PARAMETER_PIECEWISE_GENERIC))
            {
                // A composed parameter gets dense sampling over the range of its inputs and also
                // the progression stations of every axis variable named in its formula; a plain
                // parameter gets only its own progression stations.
                if (ComposedVariable.isComposition(p.variable))
                {
                    // Need to consider pararameter as well as those it depends on for continuity/disc
                    addContinuityPoints(stations, p.variable, alignment, intrvl, InterpolationDistance);
                    HashSet<string> related = ComposedVariable.GetVariableNames(p.variable.formula);
                    foreach (Bridge.Variable var in m_axis.variables.Where((vr) => related.Contains(vr.name)))
                    {
                        addParameterVariations(var);
                    }
                }
                else
                {
                    addParameterVariations(p.variable);
                }
            }

            #endregion

            #region Enlarge by Placements locations

            log_process("Remove repeated interpolation points.");
            List<Bridge.Placement> allFilteredPlacements = new List<Bridge.Placement>();
            // Placement stations carry the placement frame in Psys and the alignment frame in
            // Csys, and are later used to reset the start and end for driving vectors.
            if (!m_ignorePlacementLocations)
            {
                foreach (Bridge.Placement p in allPlacements)
                {
                    if (mainAxIntrvl.contains(p.station))
                    {
                        Autodesk.Revit.DB.Transform sys = InfraCurveFactory.mapToDependentAxis(alignment, mainAx, p);
                        if (sys is null) continue;

                        double st = InfraCurveFactory.mapToDependentAxis(alignment, mainAx, p.station);
                        Autodesk.Revit.DB.Transform sysDeriv = InfraCurveFactory.getDerivativesAtStation(alignment, st, vertical);
                        stations.Add(new CurveStation()
                        {
                            Parameter = st,
                            Point = sys.Origin,
                            Psys = sys,
                            Csys = sysDeriv,
                            PlacamentId = new PlacementId(p),
                            PlacamentRotation = InfraCurveFactory.hasPlacementDistortion(p)
                        });
                        // Placements inside the main-axis range are recorded so the check after
                        // merging can tell which ones were lost.
                        allFilteredPlacements.Add(p);
                    }
                }
            }

            #endregion

            #region Enlarge by change point of progressions.

            // Offset variables add break stations only at interior points whose progression is
            // None.
            foreach (KeyValuePair<DependentAxisDefinition.OffsetDirection, Bridge.Variable> item in dependent.Offsets)
            {
                List<Bridge.VariableProgression> points = item.Value.points.OrderBy((it) => it.station).ToList();
                if (!points.Any()) continue;

                // An offset whose points lie wholly at or beyond one end of the main-axis interval
                // is skipped.
                if (points.First().station >= mainAxIntrvl.maxVal() || points.Last().station <= mainAxIntrvl.minVal())
                    continue;

                int count = points.Count;
                for (int ix = 0; ix < count; ix++)
                {
                    Bridge.VariableProgression pt = points[ix];
                    if ((pt.progression == Bridge.Progression.None) && (ix != 0) && (ix != count - 1) && (mainAxIntrvl.contains(pt.station)))
                    {
                        // it is not possible to add such point at the start or end cause that break the linear progression at the start, and the function used to fix those is going to make them Progression none.
                        double st = InfraCurveFactory.mapToDependentAxis(alignment, mainAx, pt.station);
                        Autodesk.Revit.DB.Transform sys = InfraCurveFactory.getDerivativesAtStation(alignment, st, false);
                        if (sys is null) continue;
                        stations.Add(new CurveStation() { Parameter = st, Point = sys.Origin, C0 = true });
                    }
                }
            }

            #endregion

            #region Evoid dependent sections at the same location, remain unique.

            // With m_considerAllDiscontinuities the merge uses both interpolation distance and
            // tolerance through ComponentStationComparer, and a second pass with c_tol follows.
            CurveStationcomparer comparer = m_considerAllDiscontinuities
                ? new ComponentStationComparer(InterpolationDistance, InterpolationTolerance)
                : new CurveStationcomparer(InterpolationDistance);

            // Stations that the comparer treats as equal are collapsed into one, preferring a
            // smooth one. A C0 copy and a smooth sample at the same parameter leave only the
            // smooth one, while a group made only of C0 stations keeps its first.
            stations = stations
                .OrderBy((it) => it.Parameter)
                .GroupBy((it) => it, comparer)
                .Select((it) => it.ToList())
                .Select((it) => it.Count == 1 ? it.First() : it.FirstOrDefault((longit) => longit.C0 == false) ?? it.First())
                .ToList();

            if (m_considerAllDiscontinuities)
            {
                CurveStationcomparer newComparer = new CurveStationcomparer(c_tol);
                stations = stations
                .OrderBy((it) => it.Parameter)
                .GroupBy((it) => it, newComparer)
                .Select((it) => it.ToList())
                .Select((it) => it.Count == 1 ? it.First() : it.FirstOrDefault((longit) => longit.C0 == false) ?? it.First())
                .ToList();
            }

            // The merge can remove placement stations that fall close to another station; the
            // remaining ones are counted here against the placements recorded earlier.
            List<CurveStation> included = stations.Where((it) => it.PlacamentId != null).ToList();
            Func<Vector3d, XYZ> toXYZ = (gr) => new XYZ(gr.x(), gr.y(), gr.z());
            if (!m_ignorePlacementLocations && included.Count < allFilteredPlacements.Count)
            {
                log_process("Some placements are missing due to accuracy settings, forcing to consider them.");
                // Each placement is matched by building a new PlacementId and comparing it with
                // the stored ones.
                List<Bridge.Placement> notIncluded = allFilteredPlacements.Where((it) => !included.Any((fnd) => fnd.PlacamentId == new PlacementId(it))).ToList();
                foreach (Bridge.Placement plc in notIncluded)
                {
                    double st = InfraCurveFactory.mapToDependentAxis(alignment, mainAx, plc.station);
                    // A lost placement is not added back when a remaining station is within
                    // InterpolationTolerance of its mapped parameter.
                    if (stations.Any((it) => InfraCurveFactory.pointsAreClose(it.Parameter, st, InterpolationTolerance))) continue;

                    Autodesk.Revit.DB.Transform sys = InfraCurveFactory.mapToDependentAxis(alignment, mainAx, plc);
                    if (sys is null) continue;

                    Autodesk.Revit.DB.Transform sysDeriv = InfraCurveFactory.getDerivativesAtStation(alignment, st, vertical);
                    stations.Add(new CurveStation()
                    {
                        Parameter = st,
                        Point = sys.Origin,
                        Csys = sysDeriv,
                        Psys = sys,
                        PlacamentId = new PlacementId(plc),
                        PlacamentRotation = InfraCurveFactory.hasPlacementDistortion(plc)
                    });
                }

                // Re-sorting keeps the list ordered by parameter after the added placements, which
                // the section loop and the pl_end lookup rely on.
                stations = stations.OrderBy((it) => it.Parameter).ToList();
            }

            // Clearing C0 on the first and last stations means no break is emitted at either end
            // of the alignment.
            stations.First().C0 = false;
            stations.Last().C0 = false;

            #endregion

            log_process("Remove repeated points.");

            updateProgress(BrareRio.Analysis.Import.ProcessManager.TaskType.ProcessData, 70);

            #endregion

            #region Prepare Sections

            List<List<SectionLocation>> results = new List<List<SectionLocation>>();

            // An abort requested during the station phase returns no runs.
            if (Abort)
                return results;

            // Frames at the two placements in m_placements are the default start and end for the
            // driving vectors.
            Autodesk.Revit.DB.Transform sys_pt_1 = InfraCurveFactory.mapToDependentAxis(alignment, mainAx, m_placements.Item1);
            Autodesk.Revit.DB.Transform sys_pt_2 = InfraCurveFactory.mapToDependentAxis(alignment, mainAx, m_placements.Item2);

            Autodesk.Revit.DB.Transform sysDeriv_pt_1 = InfraCurveFactory.getDerivativesAtStation(alignment,
                InfraCurveFactory.mapToDependentAxis(alignment, mainAx, m_placements.Item1.station), vertical);
            Autodesk.Revit.DB.Transform sysDeriv_pt_2 = InfraCurveFactory.getDerivativesAtStation(alignment,
                InfraCurveFactory.mapToDependentAxis(alignment, mainAx, m_placements.Item2.station), vertical);
            CurveStation curveStationStart = new CurveStation()
            {
                Parameter = InfraCurveFactory.mapToDependentAxis(alignment, mainAx, m_placements.Item1.station),
                Point = sys_pt_1.Origin,
                Psys = sys_pt_1,
                Csys = sysDeriv_pt_1,
                PlacamentRotation = InfraCurveFactory.hasPlacementDistortion(m_placements.Item1)
            };

            // The first end is the first station whose placement has distortion, found through
            // hasPlacementDistortion, or else a station built from the second placement.
            CurveStation placementEnd = stations.FirstOrDefault((it) => InfraCurveFactory.hasPlacementDistortion(it));
            CurveStation curveStationEnd = placementEnd ?? new CurveStation()
            {
                Parameter = InfraCurveFactory.mapToDependentAxis(alignment, mainAx, m_placements.Item2.station),
                Point = sys_pt_2.Origin,
                Psys = sys_pt_2,
                Csys = sysDeriv_pt_2,
                PlacamentRotation = InfraCurveFactory.hasPlacementDistortion(m_placements.Item2)
            };

            log_process("Defining Section's coordinate systems.");

            // results holds runs of sections. The loop appends to the last run and opens a new one
            // at each C0 station, so n C0 stations give n + 1 runs.
            results.Add(new List<SectionLocation>());

            foreach (CurveStation station in stations)
            {
                // Sections cannot be have two switching points at once, remaining those coallescents that are not the last one.
                Xform sys = new Xform();
                double st = station.Parameter;

                // The alignment frame is evaluated afresh here; the Csys stored on the station is
                // not used for the orientation check.
                alignment.eval(st, sys);
                double prm = InfraCurveFactory.mapFromDependentAxis(mainAx, alignment, st);
                Vector3d vx = mainAx.getFirstDerivAtParam(prm);

                // If the alignment's x axis points against the main-axis tangent at the matching
                // main-axis parameter, the frame is turned half a turn about its z axis so section
                // frames follow the main-axis direction.
                if (!GeomFunc.hasSameSense(toXYZ(vx), toXYZ(sys.x_axis()), 1e-11))
                    sys.rotate(Math.PI, sys.origin(), sys.z_axis());

                DeformationMatrix deformation = null;
                XYZ drive_X = null;
                XYZ drive_Y = null;
                // The driving vectors and deformation depend on the current start and end
                // stations, which placement stations update further down.
                defineDrivingVectors(station, sys, vertical, curveStationStart, curveStationEnd, ref drive_X, ref drive_Y, ref deformation);

                // A break station yields two sections 0.0001 apart at the same point: one closes
                // the current run and one opens the next. A break at 25.0 gives 24.9999 and
                // 25.0001.
                if (station.C0)
                {
                    st = station.Parameter - 0.0001;
                    results.Last().Add(SectionLocation.CreateSection(station.Point, drive_Y, drive_X, vertical, st, deformation));
                    results.Add(new List<SectionLocation>());
                    defineDrivingVectors(station, sys, vertical, curveStationStart, curveStationEnd, ref drive_X, ref drive_Y, ref deformation);
                    st = station.Parameter + 0.0001;
                }

                // A station without a break adds one section at its own parameter.
                results.Last().Add(SectionLocation.CreateSection(station.Point, drive_Y, drive_X, vertical, st, deformation));

                // Assign actual start station for prfl info
                if (station.Psys != null)
                {
                    // From a placement station onward, driving vectors are measured from it, and
                    // the end moves to the next distorted placement after it, or to the second
                    // placement in m_placements if there is none.
                    curveStationStart = station;
                    CurveStation pl_end = stations.FirstOrDefault((it) => it.Parameter > station.Parameter && InfraCurveFactory.hasPlacementDistortion(it));
                    curveStationEnd = pl_end ?? new CurveStation()
                    {
                        Parameter = InfraCurveFactory.mapToDependentAxis(alignment, mainAx, m_placements.Item2.station),
                        Point = sys_pt_2.Origin,
                        Psys = sys_pt_2,
                        Csys = sysDeriv_pt_2,
                        PlacamentRotation = InfraCurveFactory.hasPlacementDistortion(m_placements.Item2)
                    };
                }
            }

            log_process("Sections are defined.");

            #endregion

            updateProgress(BrareRio.Analysis.Import.ProcessManager.TaskType.ProcessData, 90);
            return results;
        }

        #endregion
    }
}
