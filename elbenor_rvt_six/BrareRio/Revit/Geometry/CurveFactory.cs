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
        /// The kernel's cubic curve through the points with the given derivatives at them, at the
        /// given stations; without derivatives they follow the neighbouring points, without
        /// stations the chord lengths from 0 are used. Null for fewer than two points.
        /// </summary>
        public static NurbsCurve3d NurbsByInterpolation(List<Point3d> pts, List<Vector3d> derivatives, List<double> stations = null)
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
    }
}
