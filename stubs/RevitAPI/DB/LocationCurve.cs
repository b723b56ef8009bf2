// Stand-in for the Revit API: the location of an element placed along a curve.
namespace Autodesk.Revit.DB
{
    public class LocationCurve : Location
    {
        internal LocationCurve(Element owner, Curve curve)
        {
            m_owner = owner;
            Curve = curve;
        }

        public Curve Curve { get; set; }

        internal override void transformBy(Transform transform) => Curve = Curve.CreateTransformed(transform);
    }
}
