// Stand-in for the Revit API: a coordinate frame (origin and three axes).
namespace Autodesk.Revit.DB
{
    public class Frame
    {
        public Frame(XYZ origin, XYZ basisX, XYZ basisY, XYZ basisZ) { Origin = origin; BasisX = basisX; BasisY = basisY; BasisZ = basisZ; }

        public XYZ Origin { get; set; }
        public XYZ BasisX { get; }
        public XYZ BasisY { get; }
        public XYZ BasisZ { get; }
    }
}
