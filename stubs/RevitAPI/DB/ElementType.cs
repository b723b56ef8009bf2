// Stand-in for the Revit API: a type of elements.
namespace Autodesk.Revit.DB
{
    public class ElementType : Element
    {
    }
}
