// Stand-in for the Revit API: a form of a family made from a solid.
namespace Autodesk.Revit.DB
{
    public class FreeFormElement : GenericForm
    {
        private FreeFormElement() { }

        public static FreeFormElement Create(Document document, Solid geometry)
        {
            var element = document.add(new FreeFormElement());
            element.setShape(new GeometryObject[] { geometry });
            return element;
        }
    }
}
