// Stand-in for the Revit API: an element that geometry combinations can join.
namespace Autodesk.Revit.DB
{
    public abstract class CombinableElement : Element
    {
    }
}
