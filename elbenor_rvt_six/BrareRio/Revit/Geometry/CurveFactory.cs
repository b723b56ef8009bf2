using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.Geometry
{
    /// <summary>
    /// Creates Revit curves from points.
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
    }
}
