/*
 * Evaluates a bridge alignment curve at placement stations to get Revit transforms, converts
 * geometry-library frames and vectors into Revit form, and builds curves that run along an
 * alignment at u/v offsets. Most public overloads first build the alignment curve from
 * plan/elevation data or axis geometry and then hand it to a curve-based overload. A station is
 * evaluated into an Xform, turned into a Revit Transform by toRvtTransform, made orthonormal if
 * needed and then, for placements, rotated by the placement's orientation settings. For dependent
 * curves, offsets are wrapped in Variables, computeDependentCurvePoints samples point segments,
 * and each segment becomes a line or an interpolated NURBS, combined into a PolyCurve3d when there
 * are several.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Geometry;
using BrareRio.Revit.Geometry;
using brarerio.model.bridge;

namespace BrareRio.Revit.Infra
{
    public static partial class InfraCurveFactory
    {
        #region Bridge:Axis:Model:Placement

        public static Transform getPlacementCoordinateSystem(Placement placement, PlanView hdata, ElevationView vdata = null)
        {
            // The curve may be null, and the curve-based overload then returns null as well.
            var curve = computeSofGeoCurve(hdata, vdata);
            return getPlacementCoordinateSystem(curve, placement);
        }

        public static List<Transform> getPlacementCoordinateSystem(List<Placement> placements, AxisGeometry geometry)
        {
            // A null curve gives a null list; otherwise placements whose station cannot be
            // evaluated are dropped, so the result can be shorter than the input and indices need
            // not line up with placements.
            var curve = computeSofGeoCurve(geometry);
            return getPlacementCoordinateSystem(curve, placements);
        }

        public static List<Transform> getPlacementCoordinateSystem(List<Placement> placements, PlanView hdata, ElevationView vdata = null)
        {
            var curve = computeSofGeoCurve(hdata, vdata);
            return getPlacementCoordinateSystem(curve, placements);
        }

        public static List<Transform> getPlacementCoordinateSystem(BrareRio.Geometry.Curve3d algnmt,
            List<Placement> placements)
        {
            if (algnmt == null)
                return null;
            var resultCSs = new List<Transform>();
            foreach (var item in placements)
            {
                var cSys = getPlacementCoordinateSystem(algnmt, item);
                if (cSys != null)
                    resultCSs.Add(cSys);
            }
            return resultCSs;
        }

        public static Transform getPlacementCoordinateSystem(BrareRio.Geometry.Curve3d algnmt,
            Placement placement)
        {
            // A null alignment and a failed evaluation both give null, so callers must check
            // before using the transform.
            if (algnmt == null)
                return null;
            var xform = new BrareRio.Geometry.Xform();
            // eval fills the frame at the placement's station and reports false when it cannot,
            // which ends the call with no transform.
            if (!algnmt.eval(placement.station, xform))
                return null;
            var cSys = toRvtTransform(xform);
            return applyPlacementRotations(cSys, placement);
        }

        /// <summary>
        /// Steps run in a fixed order: make the frame orthonormal, turn it upright for the
        /// curve-plane-centre orientation, replace its basis with the layout direction, then apply
        /// local rotations about X, Y and Z. When a layout direction is set, the basis from the
        /// earlier steps is overwritten and only the origin from the curve survives.
        /// </summary>
        private static Transform applyPlacementRotations(Transform cSys, Placement placement)
        {
            // The vertical reference is the Z basis of the class-level CoordinateSystem; the
            // upright step and the layout rotation both use it.
            var vertOrientation = CoordinateSystem.BasisZ;
            // A non-conformal frame is rebuilt from its X axis alone: a world axis not parallel to
            // X is chosen, Z becomes X cross that axis and Y becomes Z cross X. Example: X =
            // (1,0,0) is parallel to world X, so world Y is used, giving Z = (0,0,1) and Y =
            // (0,1,0).
            if (!cSys.IsConformal)
            {
                var ptPerpendicular = XYZ.BasisX;
                if (DBUtils.GeometryHelper.isParallel(ptPerpendicular, cSys.BasisX, c_rad_eps))
                {
                    ptPerpendicular = XYZ.BasisY;
                    if (DBUtils.GeometryHelper.isParallel(ptPerpendicular, cSys.BasisX, c_rad_eps))
                        ptPerpendicular = XYZ.BasisZ;
                }
                var v = cSys.BasisX.CrossProduct(ptPerpendicular).Normalize();
                cSys.BasisZ = v;
                cSys.BasisY = cSys.BasisZ.CrossProduct(cSys.BasisX).Normalize();
            }

            if (placement.default_orientation != null)
            {
                if (placement.default_orientation.Value == PlacementOrientation.BridgeAxisCurvePlaneCenter)
                {
                    // Only a frame whose Z is not already vertical within c_rad_eps is changed; a
                    // vertical frame is kept as it is.
                    if (!DBUtils.GeometryHelper.isParallel(cSys.BasisZ, vertOrientation, c_rad_eps))
                    {
                        var match = GeomFunc.matchTransformation(cSys.BasisZ, vertOrientation, cSys.Origin);
                        // The match transform is multiplied on the left, so it acts on the frame
                        // in world coordinates around the frame's origin.
                        cSys = match.Multiply(cSys);
                    }
                }
            }
            if (placement.layout_direction != null)
            {
                var coordSys = CoordinateSystem;
                // The layout angle is a rotation about the vertical axis, given in radians as
                // Revit expects. The product coordSys × layout applies it inside CoordinateSystem,
                // so an angle of 0 gives CoordinateSystem's own basis.
                var layout = Transform.CreateRotation(vertOrientation, placement.layout_direction.Value);
                var layoutCs = coordSys.Multiply(layout);
                cSys.BasisX = layoutCs.BasisX;
                cSys.BasisY = layoutCs.BasisY;
                cSys.BasisZ = layoutCs.BasisZ;
            }
            // local xform
            if (placement.local_xform.x != null)
            {
                // Each local rotation turns about the frame's current axis through its origin, so
                // the origin stays put. Because the Y rotation uses the axis already turned by the
                // X rotation, changing the order of the three steps changes the result.
                var rotX = Transform.CreateRotationAtPoint(cSys.BasisX, placement.local_xform.x.Value, cSys.Origin);
                cSys = rotX.Multiply(cSys);
            }

            if (placement.local_xform.y != null)
            {
                var rotY = Transform.CreateRotationAtPoint(cSys.BasisY, placement.local_xform.y.Value, cSys.Origin);
                cSys = rotY.Multiply(cSys);
            }

            if (placement.local_xform.z != null)
            {
                var rotZ = Transform.CreateRotationAtPoint(cSys.BasisZ, placement.local_xform.z.Value, cSys.Origin);
                cSys = rotZ.Multiply(cSys);
            }

            return cSys;
        }

        /// <summary>
        /// Gives only the orientation part of a placement: it starts from identity at the world
        /// origin and never evaluates the alignment, which is used only for the null check. The
        /// steps match the layout and local-rotation part of applyPlacementRotations.
        /// </summary>
        public static Transform getPlacementDistortion(BrareRio.Geometry.AlignmentCurve3d algnmt,
            Placement placement)
        {
            if (algnmt == null)
                return null;
            var cSys = Transform.Identity;
            var vertOrientation = CoordinateSystem.BasisZ;
            if (placement.layout_direction != null)
            {
                var coordSys = CoordinateSystem;
                var layout = Transform.CreateRotation(vertOrientation, placement.layout_direction.Value);
                var layoutCs = coordSys.Multiply(layout);
                cSys.BasisX = layoutCs.BasisX;
                cSys.BasisY = layoutCs.BasisY;
                cSys.BasisZ = layoutCs.BasisZ;
            }

            // local xform
            if (placement.local_xform.x != null)
            {
                var rotX = Transform.CreateRotationAtPoint(cSys.BasisX, placement.local_xform.x.Value, cSys.Origin);
                cSys = rotX.Multiply(cSys);
            }

            if (placement.local_xform.y != null)
            {
                var rotY = Transform.CreateRotationAtPoint(cSys.BasisY, placement.local_xform.y.Value, cSys.Origin);
                cSys = rotY.Multiply(cSys);
            }

            if (placement.local_xform.z != null)
            {
                var rotZ = Transform.CreateRotationAtPoint(cSys.BasisZ, placement.local_xform.z.Value, cSys.Origin);
                cSys = rotZ.Multiply(cSys);
            }

            return cSys;
        }

        /// <summary>
        /// True exactly when getPlacementDistortion would change the identity, so both must test
        /// the same four fields if either is changed.
        /// </summary>
        public static bool hasPlacementDistortion(Placement placement)
        {
            return placement.layout_direction != null ||
             placement.local_xform.x != null ||
             placement.local_xform.y != null ||
             placement.local_xform.z != null;
        }

        /// <summary>
        /// Same evaluation as getPlacementCoordinateSystem but without any placement rotations; the
        /// curve frame is only made orthonormal when it is not conformal.
        /// </summary>
        public static Transform getDerivativesAtPlacement(BrareRio.Geometry.AlignmentCurve3d algnmt, Placement placement)
        {
            if (algnmt == null)
                return null;
            var xform = new BrareRio.Geometry.Xform();
            if (!algnmt.eval(placement.station, xform))
                return null;
            var trafo = toRvtTransform(xform);
            // Same rebuild as in applyPlacementRotations: X is kept and Y and Z are recomputed
            // from a world axis that is not parallel to X.
            if (!trafo.IsConformal)
            {
                var ptPerpendicular = XYZ.BasisX;
                if (DBUtils.GeometryHelper.isParallel(ptPerpendicular, trafo.BasisX, c_rad_eps))
                {
                    ptPerpendicular = XYZ.BasisY;
                    if (DBUtils.GeometryHelper.isParallel(ptPerpendicular, trafo.BasisX, c_rad_eps))
                        ptPerpendicular = XYZ.BasisZ;
                }
                var v = trafo.BasisX.CrossProduct(ptPerpendicular).Normalize();
                trafo.BasisZ = v;
                trafo.BasisY = trafo.BasisZ.CrossProduct(trafo.BasisX).Normalize();
            }
            return trafo;
        }

        public static Transform getDerivativesAtPlacement(Placement placement, PlanView hdata, ElevationView vdata = null)
        {
            var curve = computeSofGeoCurve(hdata, vdata);
            return getDerivativesAtPlacement(curve, placement);
        }

        public static List<Transform> getDerivativesAtPlacement(List<Placement> placements, PlanView hdata, ElevationView vdata = null)
        {
            var curve = computeSofGeoCurve(hdata, vdata);
            // A null curve gives null; otherwise placements whose evaluation fails are left out of
            // the list.
            if (curve == null)
                return null;
            var resultTrafos = new List<Transform>();
            foreach (var item in placements)
            {
                var trafo = getDerivativesAtPlacement(curve, item);
                if (trafo != null)
                    resultTrafos.Add(trafo);
            }
            return resultTrafos;
        }

        #endregion

        #region Utility Functions

        /// <summary>
        /// The X axis is copied as it is while Y and Z are negated, which keeps the frame
        /// right-handed because two sign flips cancel. Example: axes (1,0,0), (0,1,0), (0,0,1)
        /// become (1,0,0), (0,-1,0), (0,0,-1). The origin is copied unchanged.
        /// </summary>
        public static Transform toRvtTransform(BrareRio.Geometry.Xform sForm)
        {
            var cSys = Transform.Identity;
            var dirX = sForm.x_axis();
            var dirY = sForm.y_axis();
            var dirZ = sForm.z_axis();
            cSys.BasisX = new XYZ(dirX.x(), dirX.y(), dirX.z());
            cSys.BasisY = new XYZ(-dirY.x(), -dirY.y(), -dirY.z());
            cSys.BasisZ = new XYZ(-dirZ.x(), -dirZ.y(), -dirZ.z());
            var pt = sForm.origin();
            cSys.Origin = new XYZ(pt.x(), pt.y(), pt.z());
            return cSys;
        }

        /// <summary>
        /// Negates the y and z components, a half-turn about X: (1,2,3) becomes (1,-2,-3).
        /// </summary>
        public static XYZ ToRvt(BrareRio.Geometry.Vector3d vec)
        {
            return new XYZ(vec.x(), -vec.y(), -vec.z());
        }

        /// <summary>
        /// Copies origin and basis into a new transform with no change of axes, so the result has
        /// the same values as the input.
        /// </summary>
        public static Transform Rvt2SiX(Transform xForm)
        {
            var trafo = Transform.Identity;
            trafo.Origin = xForm.Origin;
            trafo.BasisX = xForm.BasisX;
            trafo.BasisY = xForm.BasisY;
            trafo.BasisZ = xForm.BasisZ;
            return trafo;
        }

        /// <summary>
        /// Same copy as Rvt2SiX: origin and basis are carried over unchanged.
        /// </summary>
        public static Transform SiX2Rvt(Transform xForm)
        {
            var trafo = Transform.Identity;
            trafo.Origin = xForm.Origin;
            trafo.BasisX = xForm.BasisX;
            trafo.BasisY = xForm.BasisY;
            trafo.BasisZ = xForm.BasisZ;
            return trafo;
        }

        /// <summary>
        /// Inverse of XY2YZ, so a point (3,1,2) maps back to (1,2,3).
        /// </summary>
        public static Transform YZ2XY()
        {
            return XY2YZ().Inverse;
        }

        /// <summary>
        /// Sends X to Y, Y to Z and Z to X; a point (1,2,3) becomes 1·Y + 2·Z + 3·X = (3,1,2).
        /// </summary>
        public static Transform XY2YZ()
        {
            var trafo = Transform.Identity;
            trafo.Origin = XYZ.Zero;
            trafo.BasisX = XYZ.BasisY;
            trafo.BasisY = XYZ.BasisZ;
            trafo.BasisZ = XYZ.BasisX;
            return trafo;
        }
        #endregion

        #region Dependent Curves

        /// <summary>
        /// Turns constant offsets into two-point linear Variables from the first to the last
        /// station of the plan view. Equal values at both ends keep the offset constant along the
        /// axis. First and Last throw when getStastions returns no stations.
        /// </summary>
        public static BrareRio.Revit.Geometry.IGeoCurve computeDependentCurve(brarerio.model.bridge.Axis axis, double u, double v)
        {
            var stations = getStastions(axis.geometry.plan_view);
            var uVariable = new brarerio.model.bridge.Variable();
            uVariable.points.Add(new VariableProgression()
            {
                progression = Progression.LINEAR,
                station = stations.First(),
                value = u
            });
            uVariable.points.Add(new VariableProgression()
            {
                progression = Progression.LINEAR,
                station = stations.Last(),
                value = u
            });
            var vVariable = new brarerio.model.bridge.Variable();
            vVariable.points.Add(new VariableProgression()
            {
                progression = Progression.LINEAR,
                station = stations.First(),
                value = v
            });
            vVariable.points.Add(new VariableProgression()
            {
                progression = Progression.LINEAR,
                station = stations.Last(),
                value = v
            });
            return computeDependentCurve(axis, uVariable, vVariable);
        }

        public static BrareRio.Revit.Geometry.IGeoCurve computeDependentCurve(brarerio.model.bridge.Axis axis, brarerio.model.bridge.Variable u, brarerio.model.bridge.Variable v)
        {
            // A null raw curve gives null instead of a converted curve.
            var curve = computeSofDependentCurve(axis, u, v);
            if (curve == null)
                return null;
            return toGeoCurve(curve, false, c_eps, c_appx, true);
        }

        public static BrareRio.Geometry.Curve3d computeSofDependentCurve(brarerio.model.bridge.PlanView hdata, brarerio.model.bridge.ElevationView vdata, brarerio.model.bridge.Variable u, brarerio.model.bridge.Variable v)
        {
            var algnmt = computeSofGeoCurve(hdata, vdata);
            // The end station is the plan start station plus the sum of all curve lengths.
            // Example: start 100 with curve lengths 50 and 30 gives the range 100 to 180.
            // Placements are not passed here.
            var defComplete = computeDependentCurvePoints(algnmt, u, v, hdata.station, hdata.station + hdata.curves.Sum(cv => cv.length), vdata);
            return computeSofDependentCurve(defComplete, u, v, ParametrizationMode.UniformDistribution);
        }

        /// <summary>
        /// Each inner list is one segment of (station, point, point) tuples, of which only the
        /// first two items are read. Segments with fewer than two entries are skipped, two entries
        /// give a straight line between the first and last points, and more give an interpolated
        /// NURBS whose parameters depend on mode.
        /// </summary>
        public static BrareRio.Geometry.Curve3d computeSofDependentCurve(List<List<Tuple<double, XYZ, XYZ>>> def, 
            brarerio.model.bridge.Variable u, brarerio.model.bridge.Variable v, ParametrizationMode mode=ParametrizationMode.UniformDistribution)
        {
            if (def == null)
                return null;
            var localCurves = new List<BrareRio.Geometry.Curve3d>();
            foreach (var def_seg in def)
            {
                if(def_seg.Count >= 2)
                {
                    BrareRio.Geometry.Curve3d cv;
                    if (def_seg.Count == 2)
                        cv = BrareRio.Geometry.Line3d.create(
                            new BrareRio.Geometry.Point3d(def_seg.First().Item2.X, def_seg.First().Item2.Y, def_seg.First().Item2.Z),
                            new BrareRio.Geometry.Point3d(def_seg.Last().Item2.X, def_seg.Last().Item2.Y, def_seg.Last().Item2.Z)
                            );
                    else
                    {
                        List<double> stations = new List<double>();
                        // Parameters are running chord lengths in 3D, starting at 0 because the
                        // first point is measured against itself. Example: (0,0,0), (3,4,0),
                        // (3,4,12) give 0, 5, 17.
                        if (mode == ParametrizationMode.DistanceOnCurve)
                        {
                            var lstPts = def_seg.Select(it => it.Item2).ToList();
                            double st = 0.0;
                            var prev = lstPts.First();
                            lstPts.ForEach(pt =>
                            {
                                st += prev.DistanceTo(pt);
                                stations.Add(st);
                                prev = pt;
                            });
                        }
                        else if (mode == ParametrizationMode.HorizontalProjection)
                        {
                           
                            // When the first point's position vector points along world Z, the
                            // stored stations are used instead of a projected length.
                            if (DBUtils.GeometryHelper.isParallel(def_seg[0].Item2.Normalize(), XYZ.BasisZ))
                            {
                                stations = def_seg.Select(it => it.Item1).ToList();
                            }
                            else
                            {
                                // Chord lengths are measured after dropping Z, so only plan
                                // distance counts. Example: (0,0,0), (3,4,7), (6,8,0) give 0, 5,
                                // 10.
                                var newDef = def_seg.Select(it => new XYZ(it.Item2.X, it.Item2.Y, 0.0)).ToList();
                                double st = 0.0;
                                var prev = newDef.First();

                                newDef.ForEach(pt =>
                                {
                                    st += prev.DistanceTo(pt);
                                    stations.Add(st);
                                    prev = pt;
                                });
                            }
                        }
                        else
                        {
                            // UniformDistribution and any other mode use the stations stored with
                            // the points.
                            stations = def_seg.Select(it => it.Item1).ToList();
                        }

                        cv = CurveFactory.NurbsByInterpolation(def_seg.Select(it => it.Item2).ToList(), null, stations);
                    }
                    // The local Z is set only when the curve implements IFCurve3d, since the
                    // as-cast yields null and the call is skipped otherwise.
                    if (cv != null)
                    {
                        (cv as BrareRio.Geometry.IFCurve3d)?.setLocalZ(new BrareRio.Geometry.Vector3d(SofGeoCoordinateSystem.BasisZ.X, SofGeoCoordinateSystem.BasisZ.Y, SofGeoCoordinateSystem.BasisZ.Z));
                        localCurves.Add(cv);
                    } 
                }
            }
            // No usable segment gives null, and a single segment is returned on its own rather
            // than wrapped in a poly curve.
            if (localCurves.Count == 0)
                return null;
            if (localCurves.Count == 1)
                return localCurves.First();
            var poly = BrareRio.Geometry.PolyCurve3d.create();
            // Duplicates, not the segment curves themselves, are pushed into the poly curve.
            localCurves.ForEach(cv => poly.push_back(cv.duplicate()));
            poly.setLocalZ(new BrareRio.Geometry.Vector3d(SofGeoCoordinateSystem.BasisZ.X, SofGeoCoordinateSystem.BasisZ.Y, SofGeoCoordinateSystem.BasisZ.Z));
            return poly;
        }
        #endregion

        #region Sof Dependent curves

        /// <summary>
        /// A curve that is not a poly curve is simply duplicated. For a poly curve, NURBS pieces
        /// are rebuilt from their control points, weights and knots, arc-spline pieces are
        /// converted to NURBS, and all other pieces are duplicated, all under the shared local Z.
        /// </summary>
        public static BrareRio.Geometry.Curve3d duplicateDependentCurve(BrareRio.Geometry.Curve3d source)
        {
            if (!(source is BrareRio.Geometry.PolyCurve3d))
                return source.duplicate();
            var sourcePoly = source as BrareRio.Geometry.PolyCurve3d;
            var newPoly = BrareRio.Geometry.PolyCurve3d.create();
            for (int i = 0; i < sourcePoly.nCurves(); i++)
            {
                var cv = sourcePoly.curve(i);
                BrareRio.Geometry.Curve3d newCv;
                if (cv is BrareRio.Geometry.NurbsCurve3d)
                {
                    var bnbcSrs = cv as BrareRio.Geometry.NurbsCurve3d;
                    var deg = bnbcSrs.degree();
                    var cpCnt = bnbcSrs.controlPointCount();
                    var size = 3;
                    // Control points come back as (point, weight) pairs; size and cpCnt are passed
                    // by reference.
                    var cps = bnbcSrs.getControlPointsAndWeights(ref size, ref cpCnt);
                    var pts = cps.Select(pt =>
                        new global::brarerio.model.geometry.Point3d()
                        { x = pt.first.x(), y = pt.first.y(), z = pt.first.z() }).ToList();
                    var weights = cps.Select(it => it.second).ToList();
                    var knots_cnt = bnbcSrs.knotCount();
                    var knots_ = new double[knots_cnt];
                    bnbcSrs.getKnots(ref knots_cnt, knots_);
                    // The flat array holds x, y, z and weight for each control point in turn, so
                    // two control points give eight doubles, read as weighted 3D points.
                    newCv = BrareRio.Geometry.NurbsCurve3d.create(0, deg,
                            pts.Zip(weights, (pt, w) => new { pt, w }).SelectMany(it => new double[] { it.pt.x, it.pt.y, it.pt.z, it.w }).ToArray(),
                            (int)BrareRio.Geometry.ControlPoint.Type.eWeightedPoint3d, cpCnt, knots_, knots_cnt);
                }
                else if(cv.objectType() == BrareRio.Geometry.Curve3d.Type.ArcSpline)
                {
                    newCv = BrareRio.Geometry.NurbsCurve3d.convertFrom(cv);
                }
                else
                    newCv = cv.duplicate();
                newPoly.push_back(newCv);
            }
            newPoly.setLocalZ(new BrareRio.Geometry.Vector3d(SofGeoCoordinateSystem.BasisZ.X, SofGeoCoordinateSystem.BasisZ.Y, SofGeoCoordinateSystem.BasisZ.Z));
            return newPoly;
        }

        public static Curve3d computeSofDependentCurve(Axis axis, double u, double v, AlignmentCurve3d algnmt = null)
        {
            // The first point of each variable sits at the domain's upper bound and the second at
            // its lower bound; since both carry the same value, the offset is constant either way.
            var range = new { min = algnmt.domain().maxVal(), max = algnmt.domain().minVal() };
            var uVariable = new brarerio.model.bridge.Variable();
            uVariable.points.Add(new global::brarerio.model.bridge.VariableProgression()
            {
                progression = global::brarerio.model.bridge.Progression.LINEAR,
                station = range.min,
                value = u
            });
            uVariable.points.Add(new global::brarerio.model.bridge.VariableProgression()
            {
                progression = global::brarerio.model.bridge.Progression.LINEAR,
                station = range.max,
                value = u
            });
            var vVariable = new brarerio.model.bridge.Variable();
            vVariable.points.Add(new global::brarerio.model.bridge.VariableProgression()
            {
                progression = global::brarerio.model.bridge.Progression.LINEAR,
                station = range.min,
                value = v
            });
            vVariable.points.Add(new global::brarerio.model.bridge.VariableProgression()
            {
                progression = global::brarerio.model.bridge.Progression.LINEAR,
                station = range.max,
                value = v
            });
            // The given alignment is passed on, so the sampling does not build it again.
            return computeSofDependentCurve(axis, uVariable, vVariable, algnmt, ParametrizationMode.UniformDistribution);
        }
       
        public static Curve3d computeSofDependentCurve(
            Axis axis,
            brarerio.model.bridge.Variable u, brarerio.model.bridge.Variable v,
            Curve3d algnmt = null, ParametrizationMode mode = ParametrizationMode.UniformDistribution)
        {
            var hdata = axis.geometry.plan_view;
            var vdata = axis.geometry.elevation_view;
            // Without a given alignment, one is built from the axis geometry, and a failure there
            // gives null.
            algnmt = algnmt ?? computeSofGeoCurve(axis.geometry);
            if (algnmt == null)
                return null;
            var dom = algnmt.domain();
            // Points are sampled over the whole domain of the alignment, and the axis placements
            // are passed along with the elevation view.
            var defComplete = computeDependentCurvePoints(algnmt, u, v, dom.start(), dom.end(), vdata, axis.placements);
            return computeSofDependentCurve(defComplete, u, v, mode);
        }
    }
    #endregion
}
