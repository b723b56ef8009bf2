// Stand-in for the Revit API: the graphics style of a category, an element of the document.
namespace Autodesk.Revit.DB
{
    public class GraphicsStyle : Element
    {
        internal GraphicsStyle(Category category, GraphicsStyleType graphicsStyleType)
        {
            GraphicsStyleCategory = category;
            GraphicsStyleType = graphicsStyleType;
            Name = category.Name;
        }

        public Category GraphicsStyleCategory { get; }

        public GraphicsStyleType GraphicsStyleType { get; }
    }
}
