// Stand-in for the Revit API: the elements a command hands back to the host to highlight.
namespace Autodesk.Revit.DB
{
    public class ElementSet
    {
    }
}
