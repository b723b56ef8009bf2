// Stand-in for the Revit API: a form element, known here by its type only.
namespace Autodesk.Revit.DB
{
    public class FreeFormElement : Element
    {
    }
}
