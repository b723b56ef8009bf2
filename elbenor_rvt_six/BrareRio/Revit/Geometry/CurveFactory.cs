using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Geometry;

namespace BrareRio.Revit.Geometry
{
    /// <summary>
    /// Creates Revit curves from points, and the geometry kernel's curves from points.
    /// </summary>
    public static class CurveFactory
    {
        /// <summary>
        /// A spline through the points.
        /// </summary>
        public static Curve createByInterpolation(List<XYZ> points)
        {
            return HermiteSpline.Create(points, false);
        }

        /// <summary>
        /// A spline through the points that leaves the first and reaches the last along the
        /// first and last tangent.
        /// </summary>
        public static Curve createByInterpolation(List<XYZ> points, List<XYZ> tangents)
        {
            return HermiteSpline.Create(points, false,
                new HermiteSplineTangents() { StartTangent = tangents.First(), EndTangent = tangents.Last() });
        }
    
        /// <summary>
        /// A spline through the points that leaves the first and reaches the last along the first
        /// and last tangent. Revit's spline takes no inner tangents and no parameters, so the
        /// stations given for the points (null for none) only fix their order, which they have.
        /// </summary>
        public static Curve createByInterpolation(List<XYZ> points, List<XYZ> tangents, List<double> stations)
        {
            return createByInterpolation(points, tangents);
        }

        /// <summary>
        /// The kernel's cubic curve through the points with the given derivatives at them, at the
        /// given stations; without derivatives they follow the neighbouring points, without
        /// stations the chord lengths from 0 are used. Null for fewer than two points.
        /// </summary>
        public static NurbsCurve3d NurbsByInterpolation(List<Point3d> pts, List<Vector3d> derivatives = null, List<double> stations = null)
        {
            return NurbsCurve3d.interpolate(pts, derivatives, stations);
        }

        public static NurbsCurve3d NurbsByInterpolation(List<XYZ> pts, List<XYZ> derivatives, List<double> stations = null)
        {
            return NurbsCurve3d.interpolate(pts.Select(pt => new Point3d(pt.X, pt.Y, pt.Z)).ToList(),
                derivatives?.Select(d => new Vector3d(d.X, d.Y, d.Z)).ToList(), stations);
        }

        /// <summary>
        /// The kernel's curve through the points of a profile (station, value) with rising
        /// stations, parametrised by the station (X): each direction gives the slope there.
        /// Without directions, or for one along Y, the slope follows the neighbouring points.
        /// </summary>
        public static Curve3d createSofCurveByInterpolation(List<XYZ> points, List<XYZ> directions = null)
        {
            var derivs = directions?.Select(d => System.Math.Abs(d.X) < 1e-12 ? null : new Vector3d(1, d.Y / d.X, d.Z / d.X)).ToList();
            return NurbsCurve3d.interpolate(points.Select(pt => new Point3d(pt.X, pt.Y, pt.Z)).ToList(), derivs, points.Select(pt => pt.X).ToList());
        }

        /// <summary>
        /// The kernel's curve as a polyline through its polygon; null for no curve.
        /// </summary>
        public static IGeoCurve toGeoCurve(Curve3d curve)
        {
            return curve == null ? null : PolyCurve.create(curve.getPolygonalApproximation().Select(pt => new XYZ(pt.x(), pt.y(), pt.z())).ToList());
        }

        /// <summary>
        /// Points along the curve for a curve through points to follow it: (normalized
        /// parameter, point, unit tangent), from minPoints evenly spaced ones, each span halved
        /// until the chord's midpoint lies within tol of the curve (tol times the curve length
        /// when relative). Null for no curve.
        /// </summary>
        public static List<Tuple<double, XYZ, XYZ>> defineInterpolationPoints(IGeoCurve curve, double tol = 0.1, bool isRelative = false, int minPoints = 5)
        {
            if (curve == null)
                return null;
            var maxDeviation = isRelative ? tol * curve.length() : tol;
            var count = System.Math.Max(minPoints, 2);
            var parameters = Enumerable.Range(0, count).Select(i => (double)i / (count - 1)).ToList();
            for (int i = 0; i + 1 < parameters.Count && parameters.Count < 10000;)
            {
                var p0 = parameters[i];
                var p1 = parameters[i + 1];
                var mid = curve.evaluate((p0 + p1) * 0.5);
                var chordMid = (curve.evaluate(p0) + curve.evaluate(p1)) * 0.5;
                if (mid.DistanceTo(chordMid) > maxDeviation && p1 - p0 > 1e-06)
                    parameters.Insert(i + 1, (p0 + p1) * 0.5);
                else
                    ++i;
            }
            return parameters.Select(p => Tuple.Create(p, curve.evaluate(p), curve.computeDerivatives(p).BasisX.Normalize())).ToList();
        }
    }
}
