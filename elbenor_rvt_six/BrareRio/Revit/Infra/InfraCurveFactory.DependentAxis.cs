/*
 * Builds curves that follow a base alignment at station-dependent offsets, u along each frame's
 * BasisY and v along its BasisZ, and maps parameters between a base axis and such a dependent
 * curve. computeDependentCurvePoints collects stations from the linearized alignment, interior
 * elevation breakpoints, placements and u/v breakpoints, merges stations closer than c_eps, and
 * emits an offset point with a unit direction for each. C0 stations end one point list and start
 * the next. computeDependentCurveU and computeDependentCurveV pick the base curve, hold the other
 * offset at zero and turn each list into curves. The mapping methods intersect or project between
 * axes, falling back to linear scaling of the domains.
 */
using brarerio.model.bridge;
using BrareRio.DBUtils;
using BrareRio.Geometry;
using BrareRio.Revit.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RvtTrans = Autodesk.Revit.DB.Transform;
using SOFGeometry = BrareRio.Geometry;
using static BrareRio.Analysis.StructuralHelper;


namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Contains convenient functions that help to convert between 2D/3D curves and XYZ collections.
    /// </summary>
    public static partial class InfraCurveFactory
    {
        /// <summary>
        /// Returns one or more point lists whose tuples are (station, offset point, unit
        /// direction); each list is a smooth run between C0 breaks. Stations outside the alignment
        /// domain are dropped, except the polygonal points, which are always inside.
        /// </summary>
        static List<List<Tuple<double, XYZ, XYZ>>> computeDependentCurvePoints(Curve3d algnmt, Variable u, Variable v,
            double startStation, double endStation, ElevationView vdata = null, List<Placement> placements = null)
        {
            // A variable with fewer than two points becomes a constant from startStation to
            // endStation, using its single value or 0. Only the local reference is replaced; the
            // caller's Variable keeps its points.
            if (u.points.Count < 2)
            {
                var uval = u.points.Any() ? u.points.First().value : 0.0;
                u = new Variable();
                u.points.Add(new VariableProgression() { progression = Progression.Schubus, station = startStation, value = uval });
                u.points.Add(new VariableProgression() { progression = Progression.Schubus, station = endStation, value = uval });
            }
            if (v.points.Count < 2)
            {
                var vval = v.points.Any() ? v.points.First().value : 0.0;
                v = new Variable();
                v.points.Add(new VariableProgression() { progression = Progression.Schubus, station = startStation, value = vval });
                v.points.Add(new VariableProgression() { progression = Progression.Schubus, station = endStation, value = vval });
            }
            var uCurve = computeSofGeoCurve(u);
            var vCurve = computeSofGeoCurve(v);
            // Stations are clamped to c_eps below the end of the offset curve's x range, so
            // evaluating at or past the last station reads just inside the range.
            Func<double, double> uFunc = (s) => uCurve.eval(Math.Min(s, uCurve.x_range().maxVal() - c_eps));
            Func<double, double> vFunc = (s) => vCurve.eval(Math.Min(s, vCurve.x_range().maxVal() - c_eps));

            // collect all curve stations
            // - linearize base curve, begin and end of u/v curves
            var intrvl = algnmt.domain();
            var dom = new BrareRio.Geometry.Interval(intrvl.minVal(), intrvl.maxVal());
            // The alignment is sampled as a polygon, thinned by the interpolation distance, and
            // each sample's parameter is recovered by projecting it back onto the alignment.
            var poly = algnmt.getPolygonalApproximation(StructuralComponent.s_DefaultinterpolationTolerance);
            var ptVecs = poly.Select((pt) => new XYZ(pt.x(), pt.y(), pt.z())).ToList();
            ptVecs = GeomFunc.preprocessAccordingTolerance(ptVecs, StructuralComponent.s_DefaultInterpolationDistance);
            List<CurveStation> ptsInline = ptVecs.Select((pt) => {
                double utl = algnmt.getParamAtPoint(new BrareRio.Geometry.Point3d(pt.X, pt.Y, pt.Z));
                return new CurveStation
                {
                    Parameter = utl,
                    Point = pt,
                    C0 = false
                };
            }).ToList();
            // Thinned a second time on the parameter-carrying stations.
            ptsInline = preprocessAccordingTolerance(ptsInline, StructuralComponent.s_DefaultInterpolationDistance);
            // - insert stations from elevation data
            if (vdata != null && vdata.points.Count > 2)
            {
                // After sorting by station only interior elevation points are used: with 5 points,
                // Take(4).Skip(1) keeps the 2nd to 4th.
                foreach (var pt in vdata.points.OrderBy(it => it.station).Take(vdata.points.Count - 1).Skip(1))
                {
                    if (dom.contains(pt.station))
                    {
                        var rvtcsys = getDerivativesAtStation(algnmt, pt.station, false);
                        if (rvtcsys != null)
                        {
                            // An interior elevation point without a radius, or with a near-zero
                            // one, is a slope kink. It becomes a C0 break and gets a Psys, so it
                            // wins the later merge.
                            bool bindToStart = !pt.radius.HasValue || Math.Abs(pt.radius.Value) < c_rad_eps;
                            ptsInline.Add(new CurveStation
                            {
                                Parameter = pt.station,
                                Point = rvtcsys.Origin,
                                Psys = bindToStart ? rvtcsys : null,
                                Csys = rvtcsys,
                                C0 = bindToStart
                            });
                        }
                    }
                }
            }
            // Placement stations carry the placement frame as Psys and the plain axis frame as
            // Csys, so they always take precedence when merging.
            if (placements != null)
            {
                foreach (var pt in placements)
                {
                    if (dom.contains(pt.station))
                    {
                        var refTrans = getPlacementCoordinateSystem(algnmt, pt);
                        if (refTrans != null)
                        {
                            var axisTrans = getDerivativesAtStation(algnmt, pt.station, false);
                            ptsInline.Add(new CurveStation
                            {
                                Parameter = pt.station,
                                Point = refTrans.Origin,
                                Csys = axisTrans,
                                Psys = refTrans,
                                PlacamentRotation = hasPlacementDistortion(pt)
                            });
                        }
                    }
                }
            }
            // - for each point station:
            //   - add stations for u boundaries
            //   - add stations for v boundaries
            foreach (var vr in new Variable[] { u, v })
            {
                // Breakpoints of u and then v add continuity stations. A variable lying entirely
                // at or beyond either end of the domain adds none.
                var sortpts = vr.points.OrderBy((it) => it.station).ToList();
                if (!sortpts.Any()) continue;
                // if the whole curve is outside the domain, ignore it
                if (sortpts.First().station >= dom.maxVal() || sortpts.Last().station <= dom.minVal()) continue;
                int count = sortpts.Count;
                for (int i = 0; i < count; i++)
                {
                    var currentPt = sortpts[i];
                    var prevPt = i == 0 ? currentPt : sortpts[i - 1];
                    var nextPt = i >= count - 1 ? currentPt : sortpts[i + 1];
                    // The first and last breakpoints are flagged as ends; a single-point variable
                    // passes itself as previous and next.
                    StructuralComponent.addContinuityPoints(ref ptsInline, currentPt, prevPt, nextPt, algnmt, dom, i == 0 || i == count - 1, StructuralComponent.s_DefaultInterpolationDistance);
                }
            }
            // sort and filter points (reduce each group of close stations to a single one,
            // preferring stations with placement system, then stations with C0-Continuity)
            ptsInline = ptsInline.OrderBy(it => it.Parameter)
                .GroupBy(it => it, new CurveStationcomparer(c_eps)). // Groupy by according comparer
                Select(it => it.ToList())
                .Select(it => {
                    // Within a group of close stations, those with a Psys are preferred, then C0
                    // stations, otherwise the whole group.
                    var candidates = it.Any(p => p.Psys != null)
                    ? it.Where(p => p.Psys != null).ToList()
                    : it.Any(p => p.C0)
                    ? it.Where(p => p.C0).ToList()
                    : it;
                    // A group near the domain end keeps its last candidate, so the curve reaches
                    // the true end; any other group keeps its first. For example, candidates at
                    // 99.9999999 and 100 with dom.max 100 keep 100.
                    var end = it.Count == 1
                    ? it.First()
                    : BrareRio.Utils.Math.isEqual(candidates.Last().Parameter, dom.maxVal(), c_eps)
                    ? candidates.Last()
                    : candidates.First();
                    // The merged station is C0 if any member was, and takes the rotation flag of
                    // the first member that has one.
                    var pt = new CurveStation()
                    {
                        Parameter = end.Parameter,
                        Point = end.Point,
                        C0 = it.Any(s => s.C0),
                        Csys = end?.Csys,
                        Psys = end?.Psys,
                        PlacamentRotation = it.Any(p => p.PlacamentRotation.HasValue) ?
                        it.First(p => p.PlacamentRotation.HasValue).PlacamentRotation.Value : (bool?) null
                    };
                    return pt;
                })
                .ToList(); // select single station
            // Clearing C0 at both ends prevents a one-point list. A C0 first station would close
            // list 0 after one point, and a C0 last station would open a final list holding only
            // itself.
            ptsInline.First().C0 = false;
            ptsInline.Last().C0 = false;
            Func<Vector3d, XYZ> toVec = (d) => new XYZ(x: d.x(), y: d.y(), z: d.z());

            // vectors build up the target of dependent curve
            var slopes = ptsInline.Select(p =>
            {
                // Each station's frame comes from the alignment derivatives; if that yields null,
                // an orthonormal system is built from the first derivative alone.
                var sys = getDerivativesAtStation(algnmt, p.Parameter, false);
                if (sys != null)
                {
                    return Tuple.Create(sys.BasisX, sys.BasisY, sys.BasisZ);
                }
                else
                { // use fallback to compute from derivatives
                    var e0Vec = toVec(algnmt.getFirstDerivAtParam(p.Parameter));
                    var localh = GeomFunc.createOrthoNormalSystem(e0Vec);
                    return Tuple.Create(localh.BasisX, localh.BasisY, localh.BasisZ);
                }
            }).ToList();
            // Starts with one empty list. Every C0 station appends another, so the result always
            // has at least one list.
            var res = new List<List<Tuple<double, XYZ, XYZ>>>();
            // allocate new list
            res.Add(new List<Tuple<double, XYZ, XYZ>>());
            for (int i = 0; i < ptsInline.Count; i++)
            {
                var utlUpd = ptsInline[i].Parameter;
                var pt = ptsInline[i].Point;
                var localh = slopes[i];
                bool isLastPt = i == ptsInline.Count - 1;
                // apply c0 stations with offset
                if (ptsInline[i].C0)
                {
                    // At a C0 station the offset point 1e-4 before the station gives the incoming
                    // direction. That point closes the current list, and the same station then
                    // opens the next list below with its outgoing direction, so the break point
                    // appears in both lists.
                    const double c_really_small = 1e-4;
                    var trafo = new Xform();
                    var eps = utlUpd - c_really_small;
                    algnmt.eval(eps, trafo);
                    var rvttrans = toRvtTransform(trafo);
                    var prept = rvttrans.Origin + rvttrans.BasisY * uFunc(eps) + rvttrans.BasisZ * vFunc(eps);
                    var dir = ((pt + (localh.Item2 * uFunc(utlUpd) + localh.Item3 * vFunc(utlUpd))) - prept).normalizeVector(10000);
                    // Add end of current polycurve
                    res.Last().Add(Tuple.Create(utlUpd, pt + localh.Item2 * uFunc(utlUpd) + localh.Item3 * vFunc(utlUpd), dir));
                    // Create next polycurve
                    res.Add(new List<Tuple<double, XYZ, XYZ>>());
                }
                // Add endpoint after lastPt with tranform at utlUpd - GeomFunc_EPS_ANGLE to prevent exception
                pt = pt + localh.Item2 * uFunc(utlUpd) + localh.Item3 * vFunc(utlUpd);
                // Directions come from a second offset point just ahead of the station. At the
                // last station that point is taken just behind, at GeomFunc_EPS_ANGLE before, and
                // the vector is negated below so it still points forward.
                var dT = isLastPt ? utlUpd - GeomFunc.GeomFunc_EPS_ANGLE : utlUpd + c_eps;
                var n = new Xform();
                algnmt.eval(dT, n);
                var nxt = toRvtTransform(n);
                var v2 = ((nxt.Origin + nxt.BasisY * uFunc(dT) + nxt.BasisZ * vFunc(dT)) - pt).normalizeVector(10000);
                // Add current point to polycurve
                res.Last().Add(Tuple.Create(utlUpd, pt, isLastPt ? -v2 : v2));
            }
            return res;
        }

        /// <summary>
        /// Builds the horizontally offset curve. The base curve is the plan alignment when
        /// alignment data exists, otherwise the horizontal projection of the 3D axis curve, and v
        /// is zero over its whole domain.
        /// </summary>
        public static IGeoCurve computeDependentCurveU(Axis axis, Variable u)
        {
            var pv = axis.geometry.plan_view;
            // use alignment if given or compute reference 2D curve from 3D curve
            IFCurve3d algnmt = hasAlignmentData(pv) ? computeSofGeoCurve(pv) : CreateHorizontalProjection(axis.geometry.curve, pv?.station ?? 0d, ParametrizationMode.HorizontalProjection);
            if (algnmt == null)
                return null;
            var dom = new { max = algnmt.domain().maxVal(), min = algnmt.domain().minVal() };
            var v = new Variable();
            v.points.Add(new VariableProgression() { progression = Progression.Schubus, station = dom.min, value = 0 });
            v.points.Add(new VariableProgression() { progression = Progression.Schubus, station = dom.max, value = 0 });

            // With alignment data, u is extended over pv.station to pv.station plus the summed
            // plan curve lengths; otherwise over the base curve domain. No elevation breakpoints
            // are passed, so only placements and u break the curve.
            var res = hasAlignmentData(pv)
                ? computeDependentCurvePoints(algnmt, u, v, pv.station, pv.station + pv.curves.Sum(cv => cv.length), null, axis.placements)
                : computeDependentCurvePoints(algnmt, u, v, dom.min, dom.max, null, axis.placements);
            if (res == null)
                return null;
            var curves = new List<Curve>();
            foreach (var itm in res)
            {
                // Each point list is interpolated through its points using the computed directions
                // and stations as parameters; a single failed interpolation makes the whole method
                // return null.
                var curve = CurveFactory.createByInterpolation(itm.Select(it => it.Item2).ToList(), 
                    itm.Select(it => it.Item3).ToList(), 
                    itm.Select(it => it.Item1).ToList());
                if (curve == null) 
                {
                    return null;
                }
                curves.Add(curve);
            }
            // One list gives a single curve; several C0-separated lists are joined as parts.
            if (curves.Count == 1)
                return RvtCurve.create(curves.First());
            else
                return CurveByParts.create(curves);
        }

        /// <summary>
        /// Builds the vertical offset as a 2D profile curve. The base is the 3D alignment with
        /// elevation when alignment data exists, otherwise the 3D axis curve. u is zero, and the
        /// elevation view supplies the C0 stations.
        /// </summary>
        public static IGeoCurve computeDependentCurveV(Axis axis, Variable v)
        {
            var pv = axis.geometry.plan_view;
            // use alignment if given or z coordinate of 3D curve
            var has_alignment = hasAlignmentData(pv);
            Curve3d algnmt = has_alignment ?
                computeSofGeoCurve(pv, axis.geometry.elevation_view) :
                computeSofGeoCurve(axis.geometry.curve, pv?.station ?? 0d);
            if (algnmt == null)
                return null;
            var dom = new { max = algnmt.domain().maxVal(), min = algnmt.domain().minVal() };
            var u = new Variable();
            u.points.Add(new VariableProgression() { progression = Progression.Schubus, station = dom.min, value = 0 });
            u.points.Add(new VariableProgression() { progression = Progression.Schubus, station = dom.max, value = 0 });

            var res = computeDependentCurvePoints(algnmt, u, v, dom.min, dom.max, axis.geometry.elevation_view, axis.placements);
            if (res == null)
                return null;
            CurveByParts crv = CurveByParts.create();
            foreach (var itm in res)
            {
                // Each offset point is turned into profile coordinates (station, height, 0), using
                // the base point at that station.
                var interpPts = itm.Select((pt) =>
                {
                    var wpt = new Point3d();
                    var tangent = new Vector3d();
                    algnmt.eval(pt.Item1, wpt, tangent);
                    // The profile height is the axis z plus the distance to the offset point, signed
                    // by whether the offset point lies above or below the axis.
                    double z = wpt.z() + Math.Sign(pt.Item2.Z - wpt.z()) * pt.Item2.DistanceTo(new XYZ(wpt.x(), wpt.y(), wpt.z()));
                    return new XYZ(pt.Item1, z, 0);
                })
                .ToList();
                // Add end of current polycurve and create second one to enable a gab.
                var curve = PolyCurve.create(interpPts);
                // A list whose polycurve cannot be built is skipped rather than failing the whole
                // result, unlike computeDependentCurveU.
                if (curve != null)
                    crv.append(curve);
            }
            // Null when no list produced a polycurve.
            return (crv.Count >= 1) ? crv : null;
        }
        /// <summary>
        /// Maps both interval ends separately and keeps their order. If the mapping runs opposite
        /// to the source direction, the result starts at the larger value.
        /// </summary>
        public static SOFGeometry.Interval mapToDependentAxis(Curve3d target, Curve3d sourceAxis, SOFGeometry.Interval sourceInterval)
        {
            var res = new List<double>();
            foreach(var paramOnSourceCurve in new double[] { sourceInterval.minVal(), sourceInterval.maxVal() })
            {
                var pdash = mapToDependentAxis(target, sourceAxis, paramOnSourceCurve);
                res.Add(pdash);
            }
            return new SOFGeometry.Interval(res.First(), res.Last());
        }
        /// <summary>
        /// Maps station p of sourceAxis to a parameter of target. The target is cut with the plane
        /// through the source frame origin whose normal is the frame x axis. If the source cannot
        /// be evaluated at p, p is returned unchanged.
        /// </summary>
        public static double mapToDependentAxis(Curve3d target, Curve3d sourceAxis, double p)
        {
            var frame = new Xform();
            // transfer param from 2D to new 3D axis              
            if (!sourceAxis.eval(p, frame))
                return p;
            InfinitePlane infPlane = new InfinitePlane(frame.origin(), frame.x_axis());
            double utlVal = 0.0;
            double dummyValue = 0.0;
           
            if (!target.intersectWith(infPlane, ref utlVal, ref dummyValue))
            {
                BrareRio.Application.Instance.logWarning("mapIntervalToAxis: Cannot find intersection on target curve, linear scale of interval will be used.");
                var domA = sourceAxis.domain();
                var domT = target.domain();
                // The fallback keeps the relative position within the domains. With a source
                // domain of [0,100], a target domain of [10,60] and p=40, the ratio is 0.4 and the
                // result is 10 + 0.4·50 = 30.
                var ratio = (p - domA.minVal()) / domA.length();
                utlVal = ratio * domT.length() + domT.minVal();
            }
            return utlVal;
        }
        /// <summary>
        /// Returns null when target cannot be evaluated at the mapped parameter. Placement
        /// rotations are applied to the frame found on the target, not to the source frame.
        /// </summary>
        public static RvtTrans mapToDependentAxis(Curve3d target, Curve3d sourceAxis, Placement placement)
        {
            var pdash = mapToDependentAxis(target, sourceAxis, placement.station);
            var frame = new Xform();
            if (!target.eval(pdash, frame))
                return null;
            var trans = toRvtTransform(frame);
            trans = applyPlacementRotations(trans, placement);
            return trans;
        }

        /// <summary>
        /// Returns a parameter or point at the reference curve given a point or parameter of dependent curve
        /// </summary>
        /// <param name="target"></param>
        /// <param name="sourceAxis"></param>
        /// <param name="p"></param>
        /// <param name="mode">Mode wheter the mapped point is a paramater or point of source curve.</param>
        /// <returns></returns>
        public static double mapFromDependentAxis(Curve3d target, Curve3d sourceAxis, double p, Curve3d.EvaluationMode mode = Curve3d.EvaluationMode.k_byParam)
        {
            // The source point at p is projected onto target with nearest, using mode; on failure
            // the same linear domain scaling as in mapToDependentAxis is used.
            var frame = new Xform();
            // transfer param from dpendent axis to original axis                     
            if (!sourceAxis.eval(p, frame))
                return p;

            double foundUt = 0.0;
            double dummyV = 0.0;

            if (!target.nearest(frame.origin(), ref foundUt, ref dummyV, mode))
            {
                BrareRio.Application.Instance.logWarning("mapInFromAxis: Cannot find intersection on target curve, linear scale of interval will be used.");
                var domA = sourceAxis.domain();
                var domT = target.domain();
                var ratio = (p - domA.minVal()) / domA.length();
                foundUt = ratio * domT.length() + domT.minVal();
            }
            return foundUt;
        }
    }
}
