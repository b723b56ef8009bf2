// Stand-in for the Revit API: a view of a document.
namespace Autodesk.Revit.DB
{
    public class View
    {
    }
}
