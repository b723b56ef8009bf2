// Stand-in for the Revit API: a section view with its crop box.
namespace Autodesk.Revit.DB
{
    public class ViewSection : View
    {
        private ViewSection() : base(ViewType.Section) { }

        public static ViewSection CreateSection(Document document, ElementId viewFamilyTypeId, BoundingBoxXYZ sectionBox) =>
            document.add(new ViewSection { m_typeId = viewFamilyTypeId, CropBox = sectionBox });
    }
}
