/*
 * Maps parameters between two axis curves and builds flattened or developed copies of an axis as
 * interpolated NURBS curves. The mapping pair either intersects the target with a plane through a
 * point on the source axis, or takes the target parameter nearest that point. The builders
 * tessellate an axis, optionally flatten the points, accumulate chord lengths as stations, pair
 * each point with a tangent, drop points too close to their predecessor, and interpolate what
 * remains, then set the curve's local Z from SofGeoCoordinateSystem. Two tolerance helpers map a
 * relative value onto an absolute range.
 */
using Autodesk.Revit.DB;
using brarerio.model.geometry;
using BrareRio.DBUtils;
using BrareRio.Geometry;
using BrareRio.Revit.Geometry;
using BrareRio.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Curve3d = BrareRio.Geometry.Curve3d;
using Point3d = BrareRio.Geometry.Point3d;
using PolyCurve = brarerio.model.geometry.PolyCurve;

namespace BrareRio.Revit.Infra
{
    public static partial class InfraCurveFactory
    {
        /// <summary>
        /// Evaluates the source frame at p and cuts the target with the plane through its origin,
        /// using direction as the normal or the frame x-axis when none is given. The result is
        /// accepted only when the second out value p2 is zero within 0.01; a failed evaluation, a
        /// missed intersection or a nonzero p2 gives null.
        /// </summary>
        public static double? mapToReferenceAxis(Curve3d target, Curve3d sourceAxis, double p, Vector3d direction = null, Curve3d.EvaluationMode mode = Curve3d.EvaluationMode.Within)
        {
            var xf = new Xform();
            if (!sourceAxis.eval(p, xf))
                return null;
            var plane = new InfinitePlane(xf.origin(), direction??xf.x_axis());
            var p1=0.0;
            var p2=0.0;
            if (!target.intersectWith(plane, ref p1, ref p2, mode))
                return null;
            if(!p2.isEqual(0.0, 0.01))
                return null;
            return p1;
        }
       

        /// <summary>
        /// Returns the target parameter nearest the source point at p; the distance td is
        /// discarded, so a far-off target still yields a value.
        /// </summary>
        public static double? mapFromReferenceAxis(Curve3d target, Curve3d sourceAxis, double p, Curve3d.EvaluationMode mode = Curve3d.EvaluationMode.Within)
        {
            var xf = new Xform();
            if (!sourceAxis.eval(p, xf))
                return null;
            var tp = 0.0;
            var td = 0.0;
            if (!target.nearest(xf.origin(), ref tp, ref td, mode))
                return null;
            return tp;
        }

        /// <summary>
        /// k = exp(1 - 1/(1 - relTol)) falls from 1 at relTol 0 to 0 near 1. For example, relTol
        /// 0.5 gives k = exp(-1) ≈ 0.368, so tol ≈ c_eps + (0.1 - c_eps) * 0.368. Values above
        /// 0.999 take k = 0, which avoids dividing by zero at 1; negative inputs push k above 1 and
        /// the result past 0.1.
        /// </summary>
        public static double computeRelativeTolerance(double relTol)
        {
            const double maxTol = 0.1;
            const double minTol = c_eps;

            var k = relTol > 0.999 ? 0.0 : System.Math.Exp(1 - 1 / (1 - relTol));
            var tol = minTol + (maxTol - minTol) * k;
            return System.Math.Abs(tol);
        }

        /// <summary>
        /// Uses the same falloff as computeRelativeTolerance over the range c_inaccuracyTolerance
        /// to 0.5, so relTol 0 gives 0.5.
        /// </summary>
        public static double computeRelativeInterpolationDistance(double relTol)
        {
            const double minRes = c_inaccuracyTolerance;
            const double maxRes = 0.5;

            var k = relTol > 0.999 ? 0.0 : System.Math.Exp(1 - 1 / (1 - relTol));
            var res = minRes + (maxRes - minRes) * k;
            return System.Math.Abs(res);
        }

        public static IFCurve3d CreateHorizontalProjection(PolyCurve geometry, double station = 0.0, ParametrizationMode mode = ParametrizationMode.HorizontalProjection)
        {
            // The station is passed both to build the axis and as the start of the accumulated
            // stations.
            var axis = computeSofGeoCurve(geometry, station);
            return CreateHorizontalProjection(axis, station, mode);
        }

        public static IFCurve3d CreateHorizontalProjection(Curve3d axis, double station = 0.0, ParametrizationMode mode = ParametrizationMode.HorizontalProjection)
        {
            if (axis == null)
                return null;

            var xf = SofGeoCoordinateSystem;
            var derivative = axis.getFirstDerivAtParam(0.0);
            var up = new Vector3d(xf.BasisZ.X, xf.BasisZ.Y, xf.BasisZ.Z);
            // Only the tangent at parameter 0 is tested, so a curve that turns vertical later is
            // not rejected here.
            if (derivative.isParallelTo(up, c_eps)) //cannot create a projection of a vertical curve onto the horizontal plane
                return null;

            var pts = axis.getPolygonalApproximation(c_eps);
            var pts1 = pts.Select(x => x.convertToXY()).ToList(); //project onto horizontal plane
            // Tangents are taken at the original 3D points and are not flattened.
            var derivatives = pts.Select(axis.getFirstDerivAtPoint).ToList();
            var stations = new List<double>();
            var st = station;
            // prev starts at the first point, so the first station equals station. Points (0,0),
            // (3,4), (3,10) with station 100 give 100, 105, 111.
            var prev = pts1.First();
            pts1.ForEach(x =>
            {
                st += prev.distanceToXY(x);
                stations.Add(st);
                prev = x;
            });

            var ctrlPts = pts1.Zip(derivatives.Zip(stations, (dt, s) => Tuple.Create(dt, s)), (pt, ex) => Tuple.Create(pt, ex.Item1, ex.Item2)).ToList();
            // Thinning may leave fewer than two points, which cannot be interpolated.
            ctrlPts = preprocessAccordingRevitCurveTolerance(ctrlPts, c_eps);
            if (ctrlPts.Count < 2)
                return null;

            // In HorizontalProjection mode no stations are passed, leaving the parametrization to
            // NurbsByInterpolation; otherwise the accumulated stations become the parameters.
            var curve = (NurbsCurve3d)CurveFactory.NurbsByInterpolation(
                pts: ctrlPts.Select(x => x.Item1).ToList(),
                derivatives: ctrlPts.Select(x => x.Item2).ToList(),
                stations: mode == ParametrizationMode.HorizontalProjection ? null : ctrlPts.Select(x => x.Item3).ToList());
            curve.setLocalZ(up);
            return curve;
        }

        public static IFCurve3d CreateVerticalDevelop(PolyCurve geometry, double station = 0.0, ParametrizationMode mode = ParametrizationMode.HorizontalProjection)
        {
            var axis = computeSofGeoCurve(geometry, station);
            // This overload defaults to HorizontalProjection, while the Curve3d overload defaults
            // to DistanceOnCurve.
            return CreateVerticalDevelop(axis, mode);
        }

        public static IFCurve3d CreateVerticalDevelop(Curve3d axis, ParametrizationMode mode = ParametrizationMode.DistanceOnCurve)
        {
            if (axis == null)
                return null;

            var xf = SofGeoCoordinateSystem;
            // The local Z of the developed curve is the coordinate system's Y basis.
            var up = new Vector3d(xf.BasisY.X, xf.BasisY.Y, xf.BasisY.Z);

            var pts = axis.getPolygonalApproximation(c_eps);
            // Points that coincide with the origin in XZ are dropped before interpolation.
            var pts1 = pts.Select(x => x.convertToXZ()).Where(x => x.coincidesWithXZ(Point3d.Origin, c_eps) == false).ToList(); //project onto vertical plane
            IFCurve3d plane;
            // Exactly two points give a straight line. Any other count is interpolated without
            // tangents, and outside HorizontalProjection mode each point's distance from the
            // origin in XZ serves as its parameter.
            if (pts1.Count != 2)
                plane = CurveFactory.NurbsByInterpolation(pts1, null,
                    mode == ParametrizationMode.HorizontalProjection ? null : pts1.Select(x => x.distanceToXZ(Point3d.Origin)).ToList());
            else
                plane = Line3d.create(pts1.First(), pts1.Last());
            plane.setLocalZ(up);
            return plane;
        }

        /// <summary>
        /// ctrlPts must be non-empty, since First() throws on an empty list. Each point is compared
        /// with the last kept point, not the last input point, so a run of close points collapses
        /// onto its first member.
        /// </summary>
        public static List<Tuple<Point3d, Vector3d, double>> preprocessAccordingRevitCurveTolerance(List<Tuple<Point3d, Vector3d, double>> ctrlPts, double tol = c_eps)
        {
            //remove points with distance less then ShortCurveTolerance from the previous one
            //otherwise NurbsByInterpolation return Null in Revit
            List<Tuple<Point3d, Vector3d, double>> pts = new List<Tuple<Point3d, Vector3d, double>>();
            pts.Add(ctrlPts.First());
            foreach (var pt in ctrlPts.Skip(1))
            {
                if (pts.Last().Item1.distanceTo(pt.Item1).isGreater(GeomFunc.ShortCurveTolerance + tol))
                    pts.Add(pt);
            }
            return pts;
        }

        public static IFCurve3d CreateHorizontalProjectionAsGeoCurve(IGeoCurve axis, ParametrizationMode mode = ParametrizationMode.HorizontalProjection, double s_station = 0.0)
        {
            if (axis == null)
                return null;

            // Only the start tangent from computeDerivatives(0.0) is checked for being vertical.
            var derivative = axis.computeDerivatives(0.0).BasisX.Normalize();
            if (GeometryHelper.isParallel(derivative, XYZ.BasisZ))
            //the curve is totally vertical
            //cannot create a projection onto the horizontal plane
                return null;

            var plane0 = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);

            var pts = axis.tessellate();
            var pts1 = pts.Select(pt => GeometryHelper.orthoProjectIntoPlane(plane0, pt)).ToList(); //project onto horizontal plane

            // Each tessellated point is projected back onto the axis to find its parameter. A
            // failed projection gives a zero tangent; otherwise the tangent is flattened into the
            // Z = 0 plane and normalized.
            var derivatives = pts.Select(pt =>
            {
                double parameter;
                if (!axis.project(pt, out parameter))
                    return XYZ.Zero;

                var frame = axis.computeDerivatives(parameter);
                return GeometryHelper.orthoProjectIntoPlane(plane0, frame.BasisX).Normalize();
            }).ToList();

            var stations = new List<double>();
            var st = s_station;
            // Stations accumulate as plan distances between flattened points, starting at
            // s_station.
            var prev = pts1.First();
            pts1.ForEach(pt =>
            {
                st += prev.DistanceTo(pt);
                stations.Add(st);
                prev = pt;
            });

            var ctrlPts = pts1.Zip(derivatives.Zip(stations, (d, s) => new { d, s }), (a, b) => Tuple.Create(a, b.d, b.s)).ToList();
            ctrlPts = GeomFunc.preprocessAccordingRevitCurveTolerance(ctrlPts, c_eps);
            if (ctrlPts.Count < 2)
                return null;

            var curve = (NurbsCurve3d)CurveFactory.NurbsByInterpolation(
                pts: ctrlPts.Select(pt => pt.Item1).ToList(),
                derivatives: ctrlPts.Select(pt => pt.Item2).ToList(),
                stations: mode == ParametrizationMode.HorizontalProjection ? null : ctrlPts.Select(pt => pt.Item3).ToList());

            // The interpolated curve's local Z comes from SofGeoCoordinateSystem, not from the
            // XYZ.BasisZ used for flattening.
            var xf = SofGeoCoordinateSystem;
            curve.setLocalZ(new Vector3d(xf.BasisZ.X, xf.BasisZ.Y, xf.BasisZ.Z));
            return curve;
        }

        public static IFCurve3d CreateAsGeoCurve(IGeoCurve axis, ParametrizationMode mode = ParametrizationMode.UniformDistribution, double station = 0.0)
        {
            if (axis == null)
                return null;

            var derivative = axis.computeDerivatives(0.0).BasisX.Normalize();
            // The vertical check applies only in HorizontalProjection mode, since other modes keep
            // the curve in 3D.
            if (mode == ParametrizationMode.HorizontalProjection && GeometryHelper.isParallel(derivative, XYZ.BasisZ))
                //the curve is totally vertical
                //cannot create a projection onto the horizontal plane
                return null;

            var plane0 = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);

            var pts = axis.tessellate();
            // Points are flattened only in HorizontalProjection mode, so stations measure plan
            // length there and 3D chord length otherwise.
            var pts1 = mode == ParametrizationMode.HorizontalProjection ? pts.Select(pt => GeometryHelper.orthoProjectIntoPlane(plane0, pt)).ToList() : pts; //project onto horizontal plane

            var derivatives = pts.Select(pt =>
            {
                double parameter;
                if (!axis.project(pt, out parameter))
                    return XYZ.Zero;

                var frame = axis.computeDerivatives(parameter);
                // Tangents here are normalized but not flattened.
                return frame.BasisX.Normalize();
            }).ToList();

            var stations = new List<double>();
            var st = station;
            var prev = pts1.First();
            pts1.ForEach(pt =>
            {
                st += prev.DistanceTo(pt);
                stations.Add(st);
                prev = pt;
            });

            // The triples take the tessellated points as returned by the axis, paired with the
            // tangents and the stations measured along pts1.
            var ctrlPts = pts.Zip(derivatives.Zip(stations, (d, s) => new { d, s }), (a, b) => Tuple.Create(a, b.d, b.s)).ToList();
            ctrlPts = GeomFunc.preprocessAccordingRevitCurveTolerance(ctrlPts, c_eps);
            if (ctrlPts.Count < 2)
                return null;

            var curve = (NurbsCurve3d)CurveFactory.NurbsByInterpolation(
                pts: ctrlPts.Select(pt => pt.Item1).ToList(),
                derivatives: ctrlPts.Select(pt => pt.Item2).ToList(),
                stations: mode == ParametrizationMode.HorizontalProjection ? null : ctrlPts.Select(pt => pt.Item3).ToList());

            var xf = SofGeoCoordinateSystem;
            curve.setLocalZ(new Vector3d(xf.BasisZ.X, xf.BasisZ.Y, xf.BasisZ.Z));
            return curve;
        }
    }
}
