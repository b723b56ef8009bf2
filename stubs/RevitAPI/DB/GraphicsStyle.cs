// Stand-in for the Revit API: the graphics style of a category, an element named after it.
namespace Autodesk.Revit.DB
{
    public class GraphicsStyle : Element
    {
        internal GraphicsStyle(Category category)
        {
            GraphicsStyleCategory = category;
            Name = category.Name;
        }

        public Category GraphicsStyleCategory { get; }
    }
}
