// Stand-in for the Revit API: a drafting view.
namespace Autodesk.Revit.DB
{
    public class ViewDrafting : View
    {
        private ViewDrafting() : base(ViewType.DraftingView) { }

        public static ViewDrafting Create(Document document, ElementId viewFamilyTypeId) =>
            document.add(new ViewDrafting { m_typeId = viewFamilyTypeId });
    }
}
