// Stand-in for the Revit API: a 3D view.
namespace Autodesk.Revit.DB
{
    public class View3D : View
    {
        private View3D() : base(ViewType.ThreeD) { }

        public bool IsSectionBoxActive { get; set; }

        /// <summary>The view looks along forwardDirection.</summary>
        public void OrientTo(XYZ forwardDirection) => ViewDirection = -forwardDirection.Normalize();

        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId) =>
            document.add(new View3D { m_typeId = viewFamilyTypeId, ViewDirection = new XYZ(1, 1, 1).Normalize() });
    }
}
