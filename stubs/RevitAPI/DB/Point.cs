// Stand-in for the Revit API: a point as a geometry object.
namespace Autodesk.Revit.DB
{
    public class Point : GeometryObject
    {
        private Point(XYZ coord) { Coord = coord; }

        public XYZ Coord { get; }

        /// <summary>The reference to the point in its element; null for a point of no element.</summary>
        public Reference Reference { get; private set; }

        public static Point Create(XYZ coord) => new Point(coord);

        internal static Point create(XYZ coord, Reference reference) => new Point(coord) { Reference = reference };
    }
}
