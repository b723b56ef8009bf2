// Stand-in for the Revit API: a view, known here by its type only.
namespace Autodesk.Revit.DB
{
    public class View : Element
    {
    }
}
