/*
 * Converts Revit point lists into interpolating NURBS curves, turns those curves into the bridge
 * model's axis records, and reverses or copies such records. Point lists go through
 * CreateAsGeoCurve, which gives each point a station and interpolates a curve through the points.
 * The ToAxisDefinition overloads wrap that curve in an Axis with plan and elevation data, two end
 * placements and a curve definition built by ToCurveDefinition. CreateReversed maps the placement,
 * elevation-point and variable stations s of an axis to (start + end) - s and reverses their
 * order, while CloneAxis rebuilds the same records in new objects. When no curve can be built, the
 * builders return null and the axis methods pass that null on.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

using Autodesk.Revit.DB;
using BrareRio.DBUtils;
using Geo = BrareRio.Revit.Geometry;
using BrareRio.Utils;

using brarerio.model.geometry;
using brarerio.model.bridge;


namespace BrareRio.Revit.Infra
{
    using Point3d = BrareRio.Geometry.Point3d;

    public static partial class InfraCurveFactory
    {
        #region Geometric representation of curves

        /// <summary>
        /// Interpolates a NURBS curve through the points, with each point's station equal to the
        /// running length of the polyline through the points. In HorizontalProjection mode those
        /// lengths are measured between the points projected onto the XY plane, but the curve still
        /// passes through the original 3D points. In any mode other than UniformDistribution the
        /// stations are passed to the interpolation as knots. Returns null for fewer than two
        /// points, or when fewer than two points remain after preprocessing.
        /// </summary>
        public static BrareRio.Geometry.IFCurve3d CreateAsGeoCurve(List<XYZ> interpolation, ParametrizationMode mode = ParametrizationMode.UniformDistribution)
        {
            if (interpolation == null || interpolation.Count < 2)
                return null;

            var statingDir = (interpolation[1] - interpolation[0]).Normalize();
            if (mode == ParametrizationMode.HorizontalProjection)
            {
                // If the start direction lies along Z, the first two points project onto the same
                // plan point, so plan stations cannot begin there and null is returned.
                if (GeometryHelper.isParallel(statingDir, XYZ.BasisZ))
                    return null;
            }

            // The XY plane through the origin, used as the target of the plan projection.
            var plane0 = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);

            var pts = mode == ParametrizationMode.HorizontalProjection
                ? interpolation.Select(pt => { return GeometryHelper.orthoProjectIntoPlane(plane0, pt); }).ToList()
                : interpolation;

            // The first iteration compares the first point with itself and adds 0, so stations
            // start at 0 and there is one station per point. Example: (0,0,0), (3,4,0), (3,4,12)
            // give stations 0, 5, 17 in 3D, but 0, 5, 5 in plan, because the last point projects
            // onto the second.
            var stations = new List<double>();
            double st = 0;
            var prev = pts.First();
            pts.ForEach(pt =>
            {
                st += prev.DistanceTo(pt);
                stations.Add(st);
                prev = pt;
            });

            // Each original point is paired with its station in a (point, null, station) tuple
            // before the points are filtered against c_eps. Only the first and third items are
            // read afterwards, so the stations stay aligned with the points that remain.
            var points = Geo.GeomFunc.preprocessAccordingRevitCurveTolerance(interpolation.Zip(stations, (a, s) => new Tuple<XYZ, XYZ, double>(a, null, s)).ToList(), c_eps);
            if (points.Count < 2)
                return null;

            // UniformDistribution passes null instead of knots; the other modes pass the stations
            // of the remaining points as knot values.
            var const_knots = mode == ParametrizationMode.UniformDistribution ? null : points.Select(pt => pt.Item3).ToList();
            var geom = Geo.CurveFactory.NurbsByInterpolation(points.Select(pt => pt.Item1).ToList(), null, const_knots);
            // The curve's local Z is set from SofGeoCoordinateSystem.BasisZ, copied component by
            // component into the geometry library's vector type.
            var basisZ = SofGeoCoordinateSystem.BasisZ;
            geom.setLocalZ(new BrareRio.Geometry.Vector3d(basisZ.X, basisZ.Y, basisZ.Z));
            return geom;
        }

        /// <summary>
        /// Same interpolation, but with stations supplied by the caller, which are always passed as
        /// knots. The stations list must not be null, because Zip throws on a null argument. If its
        /// length differs from the point count, Zip pairs only as many items as the shorter list
        /// holds.
        /// </summary>
        public static BrareRio.Geometry.IFCurve3d CreateAsGeoCurve(List<XYZ> interpolation, List<double> stations)
        {
            if (interpolation == null || interpolation.Count < 2)
                return null;

            var points = Geo.GeomFunc.preprocessAccordingRevitCurveTolerance(interpolation.Zip(stations, (a, s) => new Tuple<XYZ, XYZ, double>(a, null, s)).ToList(), c_eps);
            if (points.Count < 2)
                return null;

            var geom = Geo.CurveFactory.NurbsByInterpolation(points.Select(pt => pt.Item1).ToList(), null, points.Select(pt => pt.Item3).ToList());
            var basisZ = SofGeoCoordinateSystem.BasisZ;
            geom.setLocalZ(new BrareRio.Geometry.Vector3d(basisZ.X, basisZ.Y, basisZ.Z));
            return geom;
        }


        #endregion

        #region Axis definition accroding to SODB representation (brarerio.model.bridge)

        /// <summary>
        /// Creates a curve definition in the SODB format.
        /// </summary>
        /// <param name="geometry">Curve geometry to be converted to SODB format</param>
        /// <returns>Sodb representation of the input curve</returns>
        public static brarerio.model.geometry.PolyCurve ToCurveDefinition(BrareRio.Geometry.Curve3d geometry)
        {
            // Each branch fills exactly one member of AnyCurve and sets kind, which is written
            // both into that member and into the enclosing PolyCurve.
            AnyCurve curve = null;
            CurveKind kind;
            if (geometry is BrareRio.Geometry.Line3d)
            {
                var geometryLine = (BrareRio.Geometry.Line3d)geometry;
                var start = geometryLine.startPoint();
                var end = geometryLine.endPoint();
                kind = CurveKind.CK_Line;
                curve = new AnyCurve 
                {
                    line = new brarerio.model.geometry.Line
                    { 
                        kind = kind,
                        from = new brarerio.model.geometry.Point3d { x = start.x(), y = start.y(), z = start.z() }, 
                        to = new brarerio.model.geometry.Point3d { x = end.x(), y = end.y(), z = end.z() }
                    } 
                };
            }
            else if (geometry is BrareRio.Geometry.Arc3d)
            {
                var geometryArc = (BrareRio.Geometry.Arc3d)geometry;
                var start = geometryArc.startPoint();
                var end = geometryArc.endPoint();

                // The arc's third point is taken at the middle of its parameter domain and passed
                // in mid; midTangent is needed only as the second argument of eval.
                var mid = new Point3d();
                var midTangent = new BrareRio.Geometry.Vector3d();
                geometryArc.eval(geometryArc.domain().mid(), mid, midTangent);
                kind = CurveKind.CK_Arc;
                curve = new AnyCurve
                {
                    arc = new brarerio.model.geometry.Arc
                    {
                        kind = kind,
                        from = new brarerio.model.geometry.Point3d { x = start.x(), y = start.y(), z = start.z() },
                        to = new brarerio.model.geometry.Point3d { x = end.x(), y = end.y(), z = end.z() },
                        third_point = new brarerio.model.geometry.Point3d { x = mid.x(), y = mid.y(), z = mid.z() }
                    }
                };
            }
            else
            {
                // Every curve that is neither a line nor an arc is stored as NURBS: a NurbsCurve3d
                // is used directly, and any other curve is converted first.
                var geometryNurb = geometry is BrareRio.Geometry.NurbsCurve3d
                    ? (BrareRio.Geometry.NurbsCurve3d)geometry
                    : BrareRio.Geometry.NurbsCurve3d.convertFrom(geometry);
                int degree = geometryNurb.degree();
                int cdim = geometryNurb.controlPointCount();
                int sdim = 3;
                // Each returned pair holds a control point in first and its weight in second, so
                // the cpoints and weights lists built from them share the same order.
                var gptwl_cps = geometryNurb.getControlPointsAndWeights(ref sdim, ref cdim);
                var cpoints = gptwl_cps.Select(pt => { return new brarerio.model.geometry.Point3d { x = pt.first.x(), y = pt.first.y(), z = pt.first.z() }; }).ToList();
                var weights = gptwl_cps.Select(it => { return it.second; }).ToList();
                // The knot array is sized from knotCount and then filled by getKnots.
                int kdim = geometryNurb.knotCount();
                var knots = new Double[kdim];
                geometryNurb.getKnots(ref kdim, knots);

                //geometry in a polig form -> convert to nurbs4d
                if(geometry is BrareRio.Geometry.PolyCurve3d)
                {
                    // For poly curves the control data is rebuilt as a rational homogeneous NURBS
                    // with four values per control point (x, y, z, weight). If either end point of
                    // this rebuilt curve does not match the converted curve's end point within
                    // c_inaccuracyTolerance, the weights are dropped. Each weight is set to 1.0,
                    // which keeps the list as long as the control point list.
                    var geom44d = BrareRio.Geometry.NurbsCurve3d.create(BrareRio.Geometry.CurveType.NURBS_RATIONAL_H, degree,
                                                                gptwl_cps.SelectMany(pt => new Double[] { pt.first.x(), pt.first.y(), pt.first.z(), pt.second }).ToArray(), 4, gptwl_cps.Count,
                                                                knots, kdim);
                    if (!BrareRio.Utils.Math.isEqual(geom44d.startPoint().distanceTo(geometryNurb.startPoint()), 0, c_inaccuracyTolerance) ||
                        !BrareRio.Utils.Math.isEqual(geom44d.endPoint().distanceTo(geometryNurb.endPoint()), 0, c_inaccuracyTolerance))
                    {
                        Application.Instance.logError("Cannot create nurbs data from poly cruve, weights will be ignored");
                        weights = weights.Select(w => 1.0).ToList();
                    }
                }

                kind = CurveKind.CK_NURBS;

                // Convert.ToByte throws OverflowException for a degree outside 0 to 255.
                curve = new AnyCurve
                {
                    nurbs = new brarerio.model.geometry.NurbsCurve
                    {
                        kind = kind,
                        degree = Convert.ToByte(degree),
                        control_points = cpoints,
                        knots = knots.ToList(),
                        weights = weights
                    }
                };
            }
            // The result always holds one curve, of the kind chosen above.
            return new PolyCurve { kind = kind, curves = new List<AnyCurve> { curve } };
        }


        /// <summary>
        /// Creates an axis in the SODB format from interpolation points.
        /// </summary>
        /// <param name="interpolation">Points the axis curve passes through</param>
        /// <param name="stations">Stations of the points, or null to measure them in plan</param>
        /// <param name="rvtDoc">Document used for naming the axis</param>
        /// <returns>Sodb representation of the axis</returns>
        public static brarerio.model.bridge.Axis ToAxisDefinition(List<XYZ> interpolation, List<double> stations = null, Document rvtDoc = null)
        {
            // Explicit stations go to the station overload; otherwise stations are measured in
            // plan. Either way the axis uses PO_CIVIL orientation, and a failed curve gives null.
            BrareRio.Geometry.IFCurve3d axisGeometry = stations != null
                ? CreateAsGeoCurve(interpolation, stations) 
                : CreateAsGeoCurve(interpolation, ParametrizationMode.HorizontalProjection);
            if (axisGeometry == null)
                return null;
            var md = PlacementOrientation.PO_CIVIL;
            return ToAxisDefinition(axisGeometry, md, rvtDoc);
        }

        /// <summary>
        /// Extension form that picks the orientation from the mode: HorizontalProjection gives
        /// PO_CIVIL, and every other mode gives PO_BRIDGE.
        /// </summary>
        public static brarerio.model.bridge.Axis ToAxisDefinition(this List<XYZ> interpolation, ParametrizationMode mode = ParametrizationMode.UniformDistribution, Document rvtDoc = null)
        {
            BrareRio.Geometry.IFCurve3d axisGeometry = CreateAsGeoCurve(interpolation, mode);
            if (axisGeometry == null)
                return null;
            var md = mode == ParametrizationMode.HorizontalProjection
                ? PlacementOrientation.PO_CIVIL
                : PlacementOrientation.PO_BRIDGE;
            return ToAxisDefinition(axisGeometry, md, rvtDoc);
        }

        public static brarerio.model.bridge.Axis ToAxisDefinition(this BrareRio.Geometry.Curve3d axisGeometry, PlacementOrientation md = PlacementOrientation.PO_CIVIL, Document rvtDoc = null)
        {
            // The axis gets a new uid on each call, so two calls on the same curve give distinct
            // axes.
            brarerio.model.bridge.Axis retVal = new brarerio.model.bridge.Axis
            {
                uid = Guid.NewGuid().ToString(),
                geometry = new AxisGeometry()
            };
            retVal.geometry.geometry_type = GeometryType.GT_HORIZONTAL_2D;

            // The plan view starts with no curves and the elevation view with no points. Only the
            // origin, station and start elevation are filled, from GetOrigin, the start of the
            // curve's domain and GetElevation.
            var dom = axisGeometry.domain();
            retVal.geometry.plan_view = new brarerio.model.bridge.PlanView
            {
                curves = new List<PlanViewCurve>(),
                station = dom.minVal(),
                origin = GetOrigin(axisGeometry)
            };
            retVal.geometry.elevation_view = new brarerio.model.bridge.ElevationView
            {
                points = new List<ElevationViewPoint>()
            };
            //params for start axis segment
            retVal.geometry.elevation_view.start_elevation = GetElevation(axisGeometry);
            // Two placements, with ids "0" and "1", mark the ends of the parameter domain. For a
            // domain of [0, 17] they sit at stations 0 and 17, both with orientation md.
            retVal.placements.Add(new Placement
            {
                id = "0",
                station = dom.minVal(),
                type = brarerio.model.bridge.Type.PT_NORMAL,
                uid = Guid.NewGuid().ToString(),
                default_orientation = md
            });
            retVal.placements.Add(new Placement
            {
                id = "1",
                station = dom.maxVal(),
                type = brarerio.model.bridge.Type.PT_NORMAL,
                uid = Guid.NewGuid().ToString(),
                default_orientation = md
            });

            // The axis name comes from rvtDoc, or from the application's current Revit document
            // when rvtDoc is null, and is encoded into the axis id.
            retVal.id = InfraExtension.encodeAxisId((rvtDoc ?? BrareRio.Application.Instance.RevitDocument).getNewAxisName());
            retVal.variables = new List<Variable>();
            retVal.geometry.global_coord_sys = new brarerio.model.geometry.CoordinateSystem();
            // ToCurveDefinition always returns a PolyCurve with one curve, so the axis curve has a
            // single entry.
            retVal.geometry.curve = ToCurveDefinition(axisGeometry);

            return retVal;
        }

        public static brarerio.model.bridge.Axis CreateReversed(brarerio.model.bridge.Axis axis)
        {
            // Returns null if no curve can be computed from the original geometry. The result
            // keeps uid, id and secondary_axis, so it stands for the same axis run the other way.
            var gacrv = computeSofGeoCurve(axis.geometry);
            if (gacrv == null)
                return null;
            brarerio.model.bridge.Axis retVal = new brarerio.model.bridge.Axis
            {
                uid = axis.uid,
                id = axis.id,
                secondary_axis = axis.secondary_axis,
                placements = new List<Placement>(),
                variables = new List<Variable>(),
                geometry = new AxisGeometry
                {
                    global_coord_sys = axis.geometry.global_coord_sys,
                    geometry_type = axis.geometry.geometry_type,
                    curve = new PolyCurve(),
                    elevation_view = new ElevationView(),
                    plan_view = new brarerio.model.bridge.PlanView()
                }
            };
            var dom = gacrv.domain();
            var domIn = dom.minVal();
            var domOut = dom.maxVal();
            // sl maps stations within the domain: a station s becomes sl - s. Example: a domain of
            // [10, 110] gives sl = 120, so 10 becomes 110 and 30 becomes 90, and the domain maps
            // onto itself.
            var sl = domIn + domOut;

            //reverse - create reversal curve
            if (hasAlignmentData(axis.geometry))
            {
                // gacrv_reversed refers to the same curve, which is not reversed here. Its end
                // point and negated end derivative therefore give the start point and heading of
                // the reversed alignment.
                var gacrv_reversed = gacrv;
                var st_origin = gacrv_reversed.endPoint();
                var st_dir = gacrv_reversed.getFirstDerivAtParam(domOut).reverse();
                var hdata = new brarerio.model.bridge.PlanView
                {
                    origin = new brarerio.model.bridge.PlanViewOrigin
                    {
                        direction = new brarerio.model.geometry.Vector2 { x = st_dir.x(), y = st_dir.y() },
                        point = new brarerio.model.geometry.Point2 { x = st_origin.x(), y = st_origin.y() }
                    },
                    station = axis.geometry.plan_view.station,
                    curves = new List<PlanViewCurve>()
                };
                // Plan view segments are copied in reverse order. Run backwards, a segment turns
                // the other way and a transition runs from its end radius to its start radius;
                // an arc has its start radius only. The reversed geometry is then rebuilt from
                // this segment list and the new origin.
                axis.geometry.plan_view.curves.AsEnumerable().Reverse().ForEach(cv =>
                {
                    // Example: a transition from radius 100 to 300 becomes one from -300 to -100,
                    // and an arc with radius 200 in both fields becomes -200 in both.
                    hdata.curves.Add(new brarerio.model.bridge.PlanViewCurve
                    {
                        length = cv.length,
                        kind = cv.kind,
                        start_radius = -(cv.kind == PlanViewCurveKind.Arc ? cv.start_radius : cv.end_radius),
                        end_radius = -(cv.kind == PlanViewCurveKind.Arc ? cv.end_radius : cv.start_radius)
                    });
                });
                // Elevation points keep their heights and radii but are listed in reverse with
                // mapped stations. Points that were in ascending station order stay ascending. The
                // start elevation is copied unchanged.
                var vdata = new brarerio.model.bridge.ElevationView();
                vdata.start_elevation = axis.geometry.elevation_view.start_elevation;
                vdata.points = new List<ElevationViewPoint>();
                axis.geometry.elevation_view.points.AsEnumerable().Reverse().ForEach(pt =>
                {
                    vdata.points.Add(new ElevationViewPoint
                    {
                        station = sl - pt.station,
                        height = pt.height,
                        radius = pt.radius
                    });
                });
                // computeSofGeoCurve rebuilds a curve from the new plan and elevation data, and
                // that data becomes the result's plan and elevation views.
                gacrv = computeSofGeoCurve(hdata, vdata);
                retVal.geometry.plan_view = hdata;
                retVal.geometry.elevation_view = vdata;
            }
            else
            {
                // Without alignment data the curve itself is reversed; a false return from reverse
                // gives null.
                if (!gacrv.reverse())
                    return null;
                var origin = gacrv.startPoint();
                // The derivative at domIn of the reversed curve already points along the new
                // direction.
                var dir = gacrv.getFirstDerivAtParam(domIn);
                retVal.geometry.plan_view.origin 
                    = new brarerio.model.bridge.PlanViewOrigin{direction = new brarerio.model.geometry.Vector2{x = dir.x(), y = dir.y()}, 
                    point = new brarerio.model.geometry.Point2 {x = origin.x(), y = origin.y() }};
                // The plan station and start elevation are copied unchanged, and the curve
                // definition is rebuilt from the reversed curve.
                retVal.geometry.plan_view.station = axis.geometry.plan_view.station;
                retVal.geometry.elevation_view.start_elevation = axis.geometry.elevation_view.start_elevation;
                retVal.geometry.curve = ToCurveDefinition(gacrv);
                if (retVal.geometry.curve == null)
                    return null;
            }

            // Placements are added in reverse order with mapped stations. All other fields are
            // assigned as they are, and uid and id are kept, so each placement keeps its identity.
            foreach (var pl in axis.placements.AsEnumerable().Reverse())
            {
                retVal.placements.Add(new Placement
                {
                    station = sl - pl.station,
                    id = pl.id,
                    uid = pl.uid,
                    default_orientation = pl.default_orientation,
                    layout_direction = pl.layout_direction,
                    local_xform = pl.local_xform,
                    type = pl.type
                });
            }

            // Variables keep their order. Only each variable's progression points are reversed and
            // their stations mapped through sl; values, inclinations and progressions are
            // unchanged.
            foreach (var vr in axis.variables)
            {
                retVal.variables.Add(new Variable
                {
                    formula = vr.formula,
                    name = vr.name,
                    unit = vr.unit,
                    points = vr.points.AsEnumerable().Reverse().Select(pt =>
                    {
                        return new VariableProgression
                        {
                            inclination = pt.inclination,
                            progression = pt.progression,
                            value = pt.value,
                            station = sl - pt.station
                        };
                    }).ToList()
                });
            }

            return retVal;
        }

        public static brarerio.model.bridge.Axis CloneAxis(brarerio.model.bridge.Axis axis)
        {
            // Builds a new Axis with the same uid, id and secondary_axis but new lists and new
            // plan, elevation and curve objects; global_coord_sys is assigned as it is.
            var retVal = new brarerio.model.bridge.Axis
            {
                uid = axis.uid,
                id = axis.id,
                secondary_axis = axis.secondary_axis,
                placements = new List<Placement>(),
                variables = new List<Variable>(),
                geometry = new AxisGeometry
                {
                    global_coord_sys = axis.geometry.global_coord_sys,
                    geometry_type = axis.geometry.geometry_type,
                    curve = new PolyCurve(),
                    elevation_view = new ElevationView(),
                    plan_view = new brarerio.model.bridge.PlanView()
                }
            };
            // With alignment data, the plan segments and elevation points are copied one by one,
            // in their original order and with unchanged stations and radii.
            if (hasAlignmentData(axis.geometry))
            {
                var hdata = new brarerio.model.bridge.PlanView
                {
                    origin = new brarerio.model.bridge.PlanViewOrigin
                    {
                        direction = new brarerio.model.geometry.Vector2 { x = axis.geometry.plan_view.origin.direction.x, y = axis.geometry.plan_view.origin.direction.y },
                        point = new brarerio.model.geometry.Point2 { x = axis.geometry.plan_view.origin.point.x, y = axis.geometry.plan_view.origin.point.y }
                    },
                    station = axis.geometry.plan_view.station,
                    curves = new List<PlanViewCurve>()
                };
                axis.geometry.plan_view.curves.ForEach(cv =>
                {
                    hdata.curves.Add(new brarerio.model.bridge.PlanViewCurve
                    {
                        length = cv.length,
                        kind = cv.kind,
                        start_radius = cv.start_radius,
                        end_radius = cv.end_radius
                    });
                });
                var vdata = new brarerio.model.bridge.ElevationView
                {
                    start_elevation = axis.geometry.elevation_view.start_elevation,
                    points = new List<ElevationViewPoint>()
                };
                axis.geometry.elevation_view.points.ForEach(pt =>
                {
                    vdata.points.Add(new ElevationViewPoint
                    {
                        station = pt.station,
                        height = pt.height,
                        radius = pt.radius
                    });
                });
                retVal.geometry.plan_view = hdata;
                retVal.geometry.elevation_view = vdata;
            }
            else
            {
                retVal.geometry.plan_view.origin
                    = new brarerio.model.bridge.PlanViewOrigin
                    {
                        direction = new brarerio.model.geometry.Vector2 { x = axis.geometry.plan_view.origin.direction.x, y = axis.geometry.plan_view.origin.direction.y },
                        point = new brarerio.model.geometry.Point2 { x = axis.geometry.plan_view.origin.point.x, y = axis.geometry.plan_view.origin.point.y }
                    };
                retVal.geometry.plan_view.station = axis.geometry.plan_view.station;
                retVal.geometry.elevation_view.start_elevation = axis.geometry.elevation_view.start_elevation;

                // Without alignment data the curve list is rebuilt with Duplicate. A curve for
                // which Duplicate returns null is left out, so the clone can hold fewer curves
                // than the original.
                retVal.geometry.curve = new PolyCurve
                {
                    curves = new List<AnyCurve>(),
                    kind = axis.geometry.curve.kind
                };
                foreach (var curve in axis.geometry.curve.curves)
                {
                    var dup = Duplicate(curve);
                    if (dup == null)
                        continue;
                    retVal.geometry.curve.curves.Add(dup);
                }
            }
            // Placements are copied into new objects in the same order with unchanged stations,
            // unlike in CreateReversed.
            foreach (var pl in axis.placements)
            {
                retVal.placements.Add(new Placement
                {
                    station = pl.station,
                    id = pl.id,
                    uid = pl.uid,
                    default_orientation = pl.default_orientation,
                    layout_direction = pl.layout_direction,
                    local_xform = pl.local_xform,
                    type = pl.type
                });
            }

            // Variable progression points are copied in their original order with unchanged
            // stations and values.
            foreach (var vr in axis.variables)
            {
                retVal.variables.Add(new Variable
                {
                    formula = vr.formula,
                    name = vr.name,
                    unit = vr.unit,
                    points = vr.points.Select(pt =>
                    {
                        return new VariableProgression
                        {
                            inclination = pt.inclination,
                            progression = pt.progression,
                            value = pt.value,
                            station = pt.station
                        };
                    }).ToList()
                });
            }
            return retVal;
        }

        #endregion

    }
}
