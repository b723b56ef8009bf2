// Stand-in for the Revit API: the location of an element placed at a point.
namespace Autodesk.Revit.DB
{
    public class LocationPoint : Location
    {
        internal LocationPoint(XYZ point) { Point = point; }

        public XYZ Point { get; set; }

        public double Rotation { get; internal set; }
    }
}
