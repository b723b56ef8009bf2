// Stand-in for the Revit API: a work plane for sketched elements.
namespace Autodesk.Revit.DB
{
    public class SketchPlane : Element
    {
        private Plane m_plane;

        private SketchPlane() { }

        public Plane GetPlane() => m_plane;

        public static SketchPlane Create(Document document, Plane plane) => document.add(new SketchPlane { m_plane = plane });
    }
}
