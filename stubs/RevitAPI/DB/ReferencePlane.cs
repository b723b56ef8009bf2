// Stand-in for the Revit API: a reference plane through two points and a cut vector.
namespace Autodesk.Revit.DB
{
    public class ReferencePlane : Element
    {
        internal ReferencePlane(XYZ bubbleEnd, XYZ freeEnd, XYZ cutVector)
        {
            BubbleEnd = bubbleEnd;
            FreeEnd = freeEnd;
            Direction = (freeEnd - bubbleEnd).Normalize();
            Normal = Direction.CrossProduct(cutVector).Normalize();
        }

        public XYZ BubbleEnd { get; }

        public XYZ FreeEnd { get; }

        public XYZ Direction { get; }

        public XYZ Normal { get; }

        public Reference GetReference() => new Reference(this);

        public Plane GetPlane() => Plane.CreateByNormalAndOrigin(Normal, BubbleEnd);
    }
}
