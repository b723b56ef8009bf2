// Stand-in for the Revit API: a work plane for sketched elements.
namespace Autodesk.Revit.DB
{
    public class SketchPlane : Element
    {
        private Plane m_plane;

        private SketchPlane() { }

        public Plane GetPlane() => m_plane;

        public static SketchPlane Create(Document document, Plane plane) => document.add(new SketchPlane { m_plane = plane });

        /// <summary>On the plane the reference names: a reference point's plane, a reference plane
        /// or a level; the XY plane when it names none of them.</summary>
        public static SketchPlane Create(Document document, Reference planarFaceReference)
        {
            Plane plane;
            switch (document.GetElement(planarFaceReference))
            {
                case ReferencePlane r: plane = r.GetPlane(); break;
                case Level l: plane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, l.Elevation)); break;
                case ReferencePoint p: plane = p.plane(planarFaceReference); break;
                default: plane = (planarFaceReference.geometryObject as PlanarFace)?.GetSurface() as Plane ?? Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero); break;
            }
            return Create(document, plane);
        }
    }
}
