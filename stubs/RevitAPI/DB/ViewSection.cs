// Stand-in for the Revit API: a section view; its crop box's transform places and turns it.
namespace Autodesk.Revit.DB
{
    public class ViewSection : View
    {
        private ViewSection() : base(ViewType.Section) { }

        public static ViewSection CreateSection(Document document, ElementId viewFamilyTypeId, BoundingBoxXYZ sectionBox) =>
            document.add(new ViewSection
            {
                m_typeId = viewFamilyTypeId,
                CropBox = sectionBox,
                Origin = sectionBox.Transform.Origin,
                RightDirection = sectionBox.Transform.BasisX,
                UpDirection = sectionBox.Transform.BasisY,
                ViewDirection = sectionBox.Transform.BasisZ
            });
    }
}
