// Stand-in for the Revit API: a test an element passes or not.
namespace Autodesk.Revit.DB
{
    public abstract class ElementFilter
    {
        public abstract bool PassesFilter(Element element);
    }
}
