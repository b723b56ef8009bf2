using Autodesk.Revit.DB;

namespace BrareRio.Revit.ExtensionMethods
{
    /// <summary>
    /// Extension methods on Revit geometry values.
    /// </summary>
    public static class GeometryExtensions
    {
        /// <summary>
        /// Grows the box to hold pt. A point in world coordinates is first taken into the box's
        /// coordinates; isLocal says it is in them already.
        /// </summary>
        public static void insert(this BoundingBoxXYZ box, XYZ pt, bool isLocal = false)
        {
            var p = isLocal ? pt : box.Transform.Inverse.OfPoint(pt);
            box.Min = new XYZ(System.Math.Min(box.Min.X, p.X), System.Math.Min(box.Min.Y, p.Y), System.Math.Min(box.Min.Z, p.Z));
            box.Max = new XYZ(System.Math.Max(box.Max.X, p.X), System.Math.Max(box.Max.Y, p.Y), System.Math.Max(box.Max.Z, p.Z));
        }
    }
}
