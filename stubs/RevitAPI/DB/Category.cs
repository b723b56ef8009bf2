// Stand-in for the Revit API: the category of an element, known by its id.
namespace Autodesk.Revit.DB
{
    public class Category
    {
        internal Category(ElementId id) { Id = id; }

        public ElementId Id { get; }
    }
}
