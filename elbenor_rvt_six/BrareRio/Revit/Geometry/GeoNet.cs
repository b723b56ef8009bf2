using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Autodesk.Revit.DB;
using Point = System.Windows.Point;

namespace BrareRio.Revit.Geometry
{
    /// <summary>
    /// Drawing geometry of plane points and curves for the dialogs' previews: lines from each
    /// point to the next, curves by their tessellation in X and Y.
    /// </summary>
    public static class GeoNet
    {
        public static GeometryGroup toGeoGroup(this IList<UV> polyline)
        {
            return toGeoGroup(polyline.Select(uv => new Point(uv.U, uv.V)).ToList());
        }

        /// <summary>
        /// The polylines in one group.
        /// </summary>
        public static GeometryGroup toGeoGroup(this IEnumerable<IList<UV>> polylines)
        {
            var group = new GeometryGroup();
            foreach (var polyline in polylines)
            {
                group.Children.Add(toGeoGroup(polyline));
            }
            return group;
        }

        public static GeometryGroup toGeoGroup(Curve curve)
        {
            return toGeoGroup(curve.Tessellate().Select(pt => new Point(pt.X, pt.Y)).ToList());
        }

        public static GeometryGroup toGeoGroup(IEnumerable<Curve> curves)
        {
            var group = new GeometryGroup();
            foreach (var cv in curves)
            {
                group.Children.Add(toGeoGroup(cv));
            }
            return group;
        }

        private static GeometryGroup toGeoGroup(List<Point> pts)
        {
            var group = new GeometryGroup();
            for (int i = 1; i < pts.Count; ++i)
            {
                group.Children.Add(new LineGeometry(pts[i - 1], pts[i]));
            }
            return group;
        }
    }
}
