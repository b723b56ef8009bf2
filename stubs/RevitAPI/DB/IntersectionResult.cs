// Stand-in for the Revit API: a point found by a projection or an intersection.
namespace Autodesk.Revit.DB
{
    public class IntersectionResult
    {
        internal IntersectionResult(XYZ point, double parameter, double distance)
        {
            XYZPoint = point;
            Parameter = parameter;
            Distance = distance;
        }

        public XYZ XYZPoint { get; }
        public UV UVPoint { get; internal set; }
        public double Parameter { get; }
        public double Distance { get; }
    }
}
