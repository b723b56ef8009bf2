// Stand-in for the Revit API: the location of an element placed at a point, turned about Z.
namespace Autodesk.Revit.DB
{
    public class LocationPoint : Location
    {
        internal LocationPoint(Element owner, XYZ point)
        {
            m_owner = owner;
            Point = point;
        }

        public XYZ Point { get; set; }

        public double Rotation { get; internal set; }

        internal override void transformBy(Transform transform)
        {
            Point = transform.OfPoint(Point);
            Rotation += System.Math.Atan2(transform.BasisX.Y, transform.BasisX.X);
        }
    }
}
