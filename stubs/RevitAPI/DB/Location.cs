// Stand-in for the Revit API: where an element is placed.
namespace Autodesk.Revit.DB
{
    public class Location
    {
    }
}
