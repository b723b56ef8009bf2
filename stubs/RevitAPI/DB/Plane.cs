// Stand-in for the Revit API: a plane given by origin, normal and two in-plane axes; the surface of a planar face.
namespace Autodesk.Revit.DB
{
    public class Plane : Surface
    {
        private Plane(XYZ origin, XYZ x, XYZ y, XYZ normal) { Origin = origin; XVec = x; YVec = y; Normal = normal; }

        public XYZ Origin { get; }
        public XYZ Normal { get; }
        public XYZ XVec { get; }
        public XYZ YVec { get; }

        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin)
        {
            var n = normal.Normalize();
            var helper = System.Math.Abs(n.Z) < 0.9 ? XYZ.BasisZ : XYZ.BasisX;
            var x = helper.CrossProduct(n).Normalize();
            return new Plane(origin, x, n.CrossProduct(x), n);
        }

        public static Plane CreateByThreePoints(XYZ point1, XYZ point2, XYZ point3)
        {
            var x = (point2 - point1).Normalize();
            var normal = x.CrossProduct(point3 - point1).Normalize();
            if (x.IsZeroLength() || normal.IsZeroLength())
                throw new System.ArgumentException("The points are collinear.");
            return new Plane(point1, x, normal.CrossProduct(x), normal);
        }

        public static Plane Create(Frame frame) => CreateByOriginAndBasis(frame.Origin, frame.BasisX, frame.BasisY);

        /// <summary>
        /// This stub normalizes both axes and never checks that they are at right angles, whereas
        /// Revit requires unit-length, orthogonal axes and throws otherwise.
        /// </summary>
        public static Plane CreateByOriginAndBasis(XYZ origin, XYZ basisX, XYZ basisY) =>
            new Plane(origin, basisX.Normalize(), basisY.Normalize(), basisX.CrossProduct(basisY).Normalize());
    }
}
