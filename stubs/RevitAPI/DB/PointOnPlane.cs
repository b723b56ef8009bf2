// Stand-in for the Revit API: a point placed on a plane at a position.
namespace Autodesk.Revit.DB
{
    public class PointOnPlane : PointElementReference
    {
        private PointOnPlane(XYZ position, XYZ xvec)
        {
            Position = position;
            XVec = xvec;
        }

        public XYZ Position { get; set; }

        public XYZ XVec { get; set; }

        public static PointOnPlane NewPointOnPlane(Document document, Reference planeReference, XYZ position, XYZ xvec) =>
            new PointOnPlane(position, xvec);

        internal override XYZ position(Document document) => Position;
    }
}
