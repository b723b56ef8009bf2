/*
 * Turns the bridge model's axis and variable data into curves. Plan-view curve lists and elevation
 * points are fed, in that order, into one AlignmentCurve3dMaker, which then builds the curve with
 * c_OrientationOfGravity. A single explicit line, arc or NURBS is instead rebuilt as a NURBS whose
 * parameter runs in stations. Variable point lists become a SegmentalBezierFunction, or a
 * ComposedVariable when the variable is composed from others, and are sampled into a polyline of
 * station against value. The results are handed back as IGeoCurve, through toGeoCurve or
 * PolyCurve.create, with the tolerances declared below.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.Revit;
using BrareRio.Revit.Geometry;
using BrareRio;
using BrareRio.Geometry;
using static BrareRio.Utils.Math;
using B = brarerio.model;
using BG = brarerio.model.geometry;
using TolUtilities = BrareRio.Utils.Math;
using BB = brarerio.model.bridge;


namespace BrareRio.Revit.Infra {
	public static partial class InfraCurveFactory {
		/// <summary>
		/// Every maker.create call in this class passes this value.
		/// </summary>
		public const int c_OrientationOfGravity = -3; // all data; in revit y-axis oriented by gravity;

		/// <summary>
		/// Used both as the Revit curve tolerance when points are preprocessed and as the threshold
		/// below which an elevation radius counts as zero.
		/// </summary>
		private const double c_eps = 1e-4;
		private const double c_rad_eps = 1e-6;
		/// <summary>
		/// Approximation tolerance handed to toGeoCurve together with c_eps.
		/// </summary>
		private const double c_appx = 0.0005;
		/// <summary>
		/// Tolerance handed to defineInterpolationPoints when a composed variable is sampled.
		/// </summary>
		private const double c_inaccuracyTolerance = 0.001;
		/// <summary>
		/// Number of points used to sample curved elevation segments and variable functions.
		/// </summary>
		private const int c_npoints_approx = 100;

		/// <summary>
		/// Identity with Y and Z reversed and X kept, which is a half turn about X, so handedness
		/// is preserved. A new Transform is built on every read.
		/// </summary>
		internal static Transform SofGeoCoordinateSystem {
			get {
				var transform = Transform.Identity;
				transform.BasisY = -XYZ.BasisY;
				transform.BasisZ = -XYZ.BasisZ;
				return transform;
			}
		}

#region Creation of BrareRio geometry curves from BrareRio json data definition

		/// <summary>
		/// The origin takes the given z, so the horizontal curve can start at an elevation. Curves
		/// are appended in list order, kinds outside the switch are skipped, and missing radii
		/// become 0.
		/// </summary>
		private static void setHorizontalAlignmentData(BB.PlanView hdata, AlignmentCurve3dMaker maker, double z = 0) {
			maker.set_origin(new Point3d(hdata.origin.point.x, hdata.origin.point.y, z));
			XYZ dir = new XYZ(hdata.origin.direction.x, hdata.origin.direction.y, 0).Normalize();
			// The direction is first projected onto XY, and a zero-length result falls back to the
			// X axis.
			if (dir.IsZeroLength())
				dir = XYZ.BasisX;
			maker.set_origin_direction(new Vector3d(dir.X, dir.Y));
			maker.set_station(hdata.station);

			Func<double?, double> value_or_zero = (a => a ?? 0);

			foreach (var cv in hdata.curves) {
				switch (cv.kind) {
					case BB.PlanViewCurveKind.Line:
						maker.line(cv.length);
						break;
					case BB.PlanViewCurveKind.Arc:
						maker.arc(cv.length, value_or_zero(cv.start_radius));
						break;
					case BB.PlanViewCurveKind.Bloss:
						maker.bloss(cv.length, value_or_zero(cv.start_radius), value_or_zero(cv.end_radius));
						break;
					case BB.PlanViewCurveKind.Clothoid:
						maker.clothoid(cv.length, value_or_zero(cv.start_radius), value_or_zero(cv.end_radius));
						break;
					case BB.PlanViewCurveKind.Cosinus:
						maker.cosinus(cv.length, value_or_zero(cv.start_radius), value_or_zero(cv.end_radius));
						break;
					case BB.PlanViewCurveKind.Sinus:
						maker.sinus(cv.length, value_or_zero(cv.start_radius), value_or_zero(cv.end_radius));
						break;
				}
			}

		}

		/// <summary>
		/// The plan is laid out at z = 0. Elevation points are added on top as start elevation plus
		/// their height; without vdata the curve stays flat at 0.
		/// </summary>
		internal static AlignmentCurve3d computeSofGeoCurve(BB.PlanView hdata, BB.ElevationView vdata = null) {
			using (var maker = new AlignmentCurve3dMaker()) {
				setHorizontalAlignmentData(hdata, maker);
				double z = getStartElevation(vdata);


				//initialize
				if (vdata != null)
					addElevationView(maker, vdata, z, continuityCorrection: true);

				return maker.create(c_OrientationOfGravity);
			}
		}

		//  [     Elevation points
		//        /\
		//	[    /| \ continuity correction
		//	    <-------]
		private static void addElevationView(AlignmentCurve3dMaker maker,
			BB.ElevationView vdata, double z,
			bool continuityCorrection = true) {

			// Only one point per station is kept, then the points are sorted. For example,
			// stations 10, 0, 10 yield 0, 10.
			var ordered = vdata.points.DistinctBy(pt => pt.station).OrderBy(pt => pt.station).ToList();
			foreach (var it in ordered) {
				addElevationPoint(maker, it, ordered, z, continuityCorrection);
			}
		}

		private static void addElevationPoint(AlignmentCurve3dMaker maker,
			BB.ElevationViewPoint it, List<BB.ElevationViewPoint> ordered,
			double z, bool continuityCorrection = true) {
			Func<double?, double> value_or_zero = (a => a ?? 0);

			// The correction applies only where the point has no vertical radius, that is a sharp
			// change of grade.
			bool useContinuityCorrection = continuityCorrection &&
				Utils.Math.isEqual(value_or_zero(it.radius), 0, c_eps);

			// First and last points are excluded, so idx + 1 below is always a valid index. The
			// comparison is by reference against the ordered list.
			if (useContinuityCorrection && it.type != BB.VerticalCurveType.Center &&
					it != ordered.First() && it != ordered.Last()) {
				var idx = ordered.IndexOf(it);
				var nextPt = ordered[idx + 1];
				// This is the grade towards the next point. For example, height 2 at station 100
				// and height 5 at station 200 give 0.03.
				var slope = (nextPt.height - it.height) / (nextPt.station - it.station);
				maker.add_elevation_point(it.station, z + it.height, value_or_zero(it.radius));
				// A second point just past the break, on that grade, fixes the direction the curve
				// leaves in. Type and secant lengths are not passed in this branch.
				maker.add_elevation_point(it.station + NearPointsTolerance,
					z + it.height + NearPointsTolerance * slope, value_or_zero(it.radius));

			} else {
				// Points without correction keep their vertical curve type and both secant
				// lengths.
				maker.add_elevation_point(it.station, z + it.height, value_or_zero(it.radius), it.type,
				   value_or_zero(it.secant_length_to_left), value_or_zero(it.secant_length_to_right));
			}
		}

		internal static double getStartElevation(BB.ElevationView vdata) => vdata == null ? 0 : vdata.start_elevation;

		internal static AlignmentCurve3d computeSofGeoCurve(BB.ElevationView vdata,
			double stationAtStart = 0, bool continuityCorrection = true) {
			using (var maker = new AlignmentCurve3dMaker()) {
				maker.set_origin(new Point3d(0, 0));
				maker.set_origin_direction(new Vector3d(1, 0));
				maker.set_station(stationAtStart);
				maker.line(vdata.points.Max(pt => pt.station) - stationAtStart);

				var z = getStartElevation(vdata);
				addElevationView(maker, vdata, z, continuityCorrection);

				return maker.create(c_OrientationOfGravity);
			}
		}

		/// <summary>
		/// An axis with plan-view curves is built as an alignment. Otherwise its explicit curve is
		/// used, starting at the plan view's station or at 0.
		/// </summary>
		internal static Curve3d computeSofGeoCurve(this B.bridge.AxisGeometry geometry) {
			if (hasAlignmentData(geometry.plan_view)) {
				return computeSofGeoCurve(geometry.plan_view, geometry.elevation_view);
			} else {
				return computeSofGeoCurve(geometry.curve, geometry.plan_view?.station ?? 0d);
			}
		}

		/// <summary>
		/// Only a poly curve with exactly one member is supported, and it is built with the poly
		/// curve's own kind rather than a detected one.
		/// </summary>
		public static BrareRio.Geometry.Curve3d computeSofGeoCurve(B.geometry.PolyCurve geometry, double station = 0d) {
			if (geometry == null || geometry.curves == null || geometry.curves.Count != 1)
				return null;

			var anycurve = geometry.curves.First();

			return computeSofGeoCurve(anycurve, geometry.kind, NurbsMode.Nurbs | NurbsMode.SkipParameterScaling, station);
		}

		internal static bool hasAlignmentData(this B.bridge.AxisGeometry geometry) {
			return hasAlignmentData(geometry.plan_view);
		}

		internal static bool hasAlignmentData(B.bridge.PlanView hdata) {
			// Requires a plan view with at least one curve.
			return hdata != null && hdata.curves.Any();
		}

		internal static bool isGeometryBased(this B.bridge.AxisGeometry geometry) {
			return isGeometryBased(geometry.plan_view, geometry.curve);
		}

		/// <summary>
		/// An explicit curve counts only when there is no alignment data, matching the choice in
		/// computeSofGeoCurve.
		/// </summary>
		internal static bool isGeometryBased(B.bridge.PlanView hdata, BG.PolyCurve geo) {
			return !hasAlignmentData(hdata) && geo != null && geo.curves.Any();
		}

		internal static bool isGeometryBased(BG.PolyCurve geo) {
			return geo != null && geo.curves.Any();
		}

		/// <summary>
		/// Checks nurbs, then arc, then line. A curve with none of them gets PolyCurve, for which
		/// computeSofGeoCurve returns null.
		/// </summary>
		internal static B.geometry.CurveKind getKind(B.geometry.AnyCurve cv) {
			if (cv.nurbs != null) return BG.CurveKind.Nurbs;
			if (cv.arc != null) return BG.CurveKind.Arc;
			if (cv.line != null) return BG.CurveKind.Line;
			return BG.CurveKind.PolyCurve;
		}

		public static BrareRio.Geometry.Curve3d computeSofGeoCurve(B.geometry.AnyCurve cv, BG.CurveKind? kind = null,
			NurbsMode mode = NurbsMode.Nurbs | NurbsMode.SkipParameterScaling, double s_station = 0d) {

			var res_kind = kind ?? getKind(cv);
			Curve3d res = null;
			switch (res_kind) {
				case BG.CurveKind.Line: {
						var points = new List<Point3d> {
							new Point3d(cv.line.from.x, cv.line.from.y, cv.line.from.z),
							new Point3d(cv.line.to.x, cv.line.to.y, cv.line.to.z)
						};
						// The parameter runs in stations. For example, (0,0,0) to (3,4,0) at
						// station 100 gives parameters 100 and 105.
						var parameters = new List<double> { s_station, s_station + points.First().distanceTo(points.Last()) };
						res = CurveFactory.NurbsByInterpolation(points, null, parameters);
					}
					break;
				case BG.CurveKind.Arc: {
						// The exact arc is built only to obtain its domain and tangents; the
						// result is an interpolating NURBS.
						var arc = Arc3d.create(
							new Point3d(cv.arc.from.x, cv.arc.from.y, cv.arc.from.z),
							new Point3d(cv.arc.to.x, cv.arc.to.y, cv.arc.to.z),
							new Point3d(cv.arc.third_point.x, cv.arc.third_point.y, cv.arc.third_point.z)
							);

						var interval = arc.domain();

						var points = new List<Point3d> {
							new Point3d(cv.arc.from.x, cv.arc.from.y, cv.arc.from.z),
							new Point3d(cv.arc.third_point.x, cv.arc.third_point.y, cv.arc.third_point.z),
							new Point3d(cv.arc.to.x, cv.arc.to.y, cv.arc.to.z)
						};
						var deriv0 = arc.getFirstDerivAtParam(interval.start());
						var deriv1 = arc.getFirstDerivAtParam(interval.length() * 0.5);
						var deriv2 = arc.getFirstDerivAtParam(interval.length());

						var derivs = new List<Vector3d> { deriv0, deriv1, deriv2 };

						// The three points are pinned to the start, the middle and the end of the
						// station range, with the arc's domain length as the span.
						var parameters = new List<double> { 
							s_station, s_station + interval.length() * 0.5, s_station + interval.length() };

						res = CurveFactory.NurbsByInterpolation(points, derivs, parameters);
					}
					break;
				case BG.CurveKind.Nurbs: {
						//Inspired by c++ implementation B.geometry.reader.cpp, bool process_nurbs 
						var kn0 = s_station - cv.nurbs.knots.First();

						// Control points are interleaved with their weights as x,y,z,w, hence
						// dimension 4. Zip stops at the shorter of the two lists.
						var curve = NurbsCurve3d.create(
							(int)mode,
                            (int)cv.nurbs.degree,
							(from w_pt in cv.nurbs.control_points.Zip(cv.nurbs.weights, (pt, w) => new {pt, w})
								from vi in new[]{w_pt.pt.x, w_pt.pt.y, w_pt.pt.z, w_pt.w} 
								select vi).ToArray(),
							4,
							cv.nurbs.control_points.Count,
							cv.nurbs.knots.Select(kn => kn + kn0).ToArray(),
							cv.nurbs.knots.Count
							);

						if (curve == null) {
							Application.Instance.logError($"Cannot create nurbs from cruve data");
							// The fallback drops the weights and the knots, using three values per
							// control point.
							curve = NurbsCurve3d.create(
								(int)mode,
								(int)cv.nurbs.degree,
								cv.nurbs.control_points.SelectMany(it => new[] { it.x, it.y, it.z }).ToArray(),
								3,
								cv.nurbs.control_points.Count
								);
						}

						res = curve;
					}
					break;
				default:
					return null;	// not supported
			}
            // Each built curve gets (0,0,-1), the Z axis of SofGeoCoordinateSystem, as its local
            // Z.
            res?.setLocalZ(new Vector3d(SofGeoCoordinateSystem.BasisZ.X, SofGeoCoordinateSystem.BasisZ.Y, SofGeoCoordinateSystem.BasisZ.Z));
            return res;
		}

		public static IGeoCurve computeCurve(B.bridge.AxisGeometry geometry) {
			var geo = computeSofGeoCurve(geometry);
			// The curve is rebuilt by interpolation with the class tolerances, ignoring stations.
			return toGeoCurve(geo, createByInterpolation: true, tol: c_eps, approxTol: c_appx, considerStations: false);
		}

		public static IGeoCurve computeCurve(B.bridge.PlanView hdata, B.bridge.ElevationView vdata = null) {
			var geo = computeSofGeoCurve(hdata, vdata);
			return toGeoCurve(geo, createByInterpolation: true, tol: c_eps, approxTol: c_appx, considerStations: false);
		}

		/// <summary>
		/// Each flag combination that is requested and succeeds adds one entry. HasFlag on a
		/// combined value needs both flags set. A null result leaves its key absent.
		/// </summary>
		public static Dictionary<AlignmentMode, IGeoCurve> computeAlignmentCurves(AlignmentMode mode,
			 B.bridge.PlanView hdata, B.bridge.ElevationView vdata) {

			var res = new Dictionary<AlignmentMode, IGeoCurve>();

			using (var maker = new AlignmentCurve3dMaker()) {
				// Only a requested 3D curve starts the plan at the start elevation; all other
				// outputs start it at 0.
				setHorizontalAlignmentData(hdata, maker, mode.HasFlag(AlignmentMode.Curve3D) ? getStartElevation(vdata) : 0);

				if (mode.HasFlag(AlignmentMode.Curve2D | AlignmentMode.PlanView)) {
					// This is created before any elevation point is added, so it is the plan curve
					// alone.
					var curve3d = maker.create(c_OrientationOfGravity);
					var c2d = toGeoCurve(curve3d, createByInterpolation: true, tol: c_eps, approxTol: c_appx, considerStations: false);
					if (c2d != null)
						res[AlignmentMode.Curve2D | AlignmentMode.PlanView] = c2d;
				}

				var z = getStartElevation(vdata);
				if (vdata != null)
					addElevationView(maker, vdata, z, continuityCorrection: true);

				// The same maker, now holding the elevation points as well, yields the full curve.
				// If this fails, only the plan entry can be returned.
				var geo = maker.create(c_OrientationOfGravity);
				if (geo == null)
					return res;

				if (mode.HasFlag(AlignmentMode.Curve2D | AlignmentMode.Elevation)) {

					var vtbSegments = AlignmentCurve3d.calculateVtbSegments(geo.getVtbRecords());
					// Curved segments are sampled at c_npoints_approx points, straight ones at
					// their two ends. X is the station relative to the plan's start station and Y
					// is the elevation.
					var points = vtbSegments.SelectMany(sg => sg.getPolygonalApproximation(sg.isCurved() ? c_npoints_approx : 2)
						.Select(pt => new XYZ(pt.x() - hdata.station, pt.y(), 0)
					)).ToList();

					points = GeomFunc.removeCollinerarPoints(
								GeomFunc.preprocessAccordingRevitCurveTolerance(points, c_eps), 1e-8);

					if (points != null && points.Any())
						res[AlignmentMode.Curve2D | AlignmentMode.Elevation] = PolyCurve.create(points);
				}

				if (mode.HasFlag(AlignmentMode.Curve3D)) {
					var c3d = toGeoCurve(geo, createByInterpolation: true, tol: c_eps, approxTol: c_appx, considerStations: false);
					if (c3d != null)
						res[AlignmentMode.Curve3D] = c3d;
				}

			}
			return res;
		}

        #endregion

        #region Creation of BrareRio geometry curve from BrareRio variable curve

        /// <summary>
        /// Points are sorted by station and only values are scaled. Inclination defaults to 0 and
        /// is not scaled.
        /// </summary>
        internal static SegmentalBezierFunction computeSofGeoCurve(B.bridge.Variable vardata, double yscale = 1d) {
			var points = new List<SegmentalBezierFunction.SupportingPoint>();

			foreach (var pt in vardata.points.OrderBy(p => p.station)) {
				var s_pt = new SegmentalBezierFunction.SupportingPoint {
					type = toSupportType(pt.progression),
					x_value = pt.station,
					y_value = pt.value * yscale,
					dy_value = pt.inclination ?? 0.0
				};
				points.Add(s_pt);
			}

			var res = SegmentalBezierFunction.create(new SupportingPoint_Vector(points), vardata.name);

			return res;
		}

		public static IGeoCurve computeCurve(B.bridge.Variable vardata, double scale = 1d) {
			var geo = computeSofGeoCurve(vardata, scale);
			return computeCurve(geo);
		}

		internal static IGeoCurve computeCurve(SegmentalBezierFunction varGeo) {
			if (varGeo == null) return null;
			// The polyline runs station along X against value along Y, at z = 0. It is null when
			// nothing is left after preprocessing.
			var approx = ((ScalarFunction)varGeo).getPolygonalApproximation(c_npoints_approx);
			var points = approx.Select(pt => new XYZ(pt.x(), pt.y(), 0)).ToList();
			points = GeomFunc.removeCollinerarPoints(
						GeomFunc.preprocessAccordingRevitCurveTolerance(points, c_eps), 1e-8);
			if (points == null || !points.Any())
				return null;

			return PolyCurve.create(points);
		}


		/// <summary>
		/// Any progression not listed falls back to LINEAR.
		/// </summary>
		private static SegmentalBezierFunction.SupportingPoint.Type toSupportType(BB.Progression value) {
			switch (value) {
				case BB.Progression.Linear: return SegmentalBezierFunction.SupportingPoint.Type.LINEAR;
				case BB.Progression.Squared: return SegmentalBezierFunction.SupportingPoint.Type.QUADRATIC;
				case BB.Progression.Integrated: return SegmentalBezierFunction.SupportingPoint.Type.INTEGRATED;
				case BB.Progression.RelativeToPolygonLength: return SegmentalBezierFunction.SupportingPoint.Type.RELATIVE;
				case BB.Progression.Scaled: return SegmentalBezierFunction.SupportingPoint.Type.SCALED;
				default: return SegmentalBezierFunction.SupportingPoint.Type.LINEAR;
			}
		}

		public static IGeoCurve computeCurve(ComposedVariable vardata, Interval intrvl) {
			// Intervals no longer than 0.1 yield no curve.
			if (vardata == null || intrvl == null || intrvl.length().isLessOrEqual(0.1)) {
				return null;
			}

			var tanPoints = defineInterpolationPoints(vardata, intrvl, c_inaccuracyTolerance);
			if (tanPoints == null || !tanPoints.Any()) {
				return null;
			}

			var points = GeomFunc.removeCollinerarPoints(
						GeomFunc.preprocessAccordingRevitCurveTolerance(
						tanPoints.Select(pt => pt.Item2).ToList(), c_eps), 1e-8);

			return PolyCurve.create(points);
		}

		public static IGeoCurve computeCurveComposedVariable(B.bridge.Variable vdata, Interval intrvl,
			List<B.bridge.Variable> variables = null, double fscale = 1d) {

			// The composed variable resolves its references through the given variables, using the
			// variable's units and scale.
			var vardata = new ComposedVariable(variables, vdata.unit.getRevitUnits(), fscale);

			if (!vardata.Compose(vdata))
				return null;

			var pos = intrvl.start();
			// Evaluation is checked only at the interval start, before any sampling starts.
			var error = vardata.CheckEvaluation(pos);

			if (error != CSharpEvaluator.EvaluatorError.OK) {
				return null;
			}

			try {
				return computeCurve(vardata, intrvl);
			} catch (Exception ex) {
				Debug.rvt_assert(false, "Error computing composedVariable curve.");
				Application.Instance.logError("Error computing composedVariable curve. " + ex.Message + "\n" + ex.StackTrace);
				return null;
			}

		}
		#endregion

		/// <summary>
		/// For example, x² at 3 with diff 0.5 gives (12.25 − 6.25) / 1 = 6. diff must not be 0.
		/// </summary>
		private static double derivateCentral(Func<double, double> fx, double xi, double diff) {
			return (fx(xi + diff) - fx(xi - diff)) / (2 * diff);
		}


		/// <summary>
		/// For x² at 3 with diff 0.5: (12.25 − 9) / 0.5 = 6.5.
		/// </summary>
		private static double derivateForward(Func<double, double> fx, double xi, double diff) {
			return (fx(xi + diff) - fx(xi)) / (diff);
		}

		/// <summary>
		/// For x² at 3 with diff 0.5: (9 − 6.25) / 0.5 = 5.5.
		/// </summary>
		private static double derivateBackward(Func<double, double> fx, double xi, double diff) {
			return (fx(xi) - fx(xi - diff)) / diff;
		}

		/// <summary>
		/// For x² at 3 with diff 0.5: (12.25 − 18 + 6.25) / 0.25 = 2.
		/// </summary>
		private static double secondDerivative(Func<double, double> fx, double xi, double diff) {
			return (fx(xi + diff) - 2 * fx(xi) + fx(xi - diff)) / (diff * diff);
		}
	}
}
