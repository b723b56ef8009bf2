// Stand-in for the Revit API: passes the elements of one category.
namespace Autodesk.Revit.DB
{
    public class ElementCategoryFilter : ElementFilter
    {
        private readonly ElementId m_categoryId;

        public ElementCategoryFilter(BuiltInCategory category) { m_categoryId = new ElementId(category); }

        public override bool PassesFilter(Element element) => element.m_categoryId == m_categoryId;
    }
}
