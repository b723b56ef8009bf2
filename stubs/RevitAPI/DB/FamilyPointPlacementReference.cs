// Stand-in for the Revit API: a placement point of an adaptive instance.
namespace Autodesk.Revit.DB
{
    public class FamilyPointPlacementReference
    {
        internal FamilyPointPlacementReference(ReferencePoint point)
        {
            PointReference = new Reference(point);
            Location = point.GetCoordinateSystem();
        }

        public Reference PointReference { get; }

        public Transform Location { get; }
    }
}
