// Stand-in for the Revit API: when a command's changes are regenerated.
namespace Autodesk.Revit.Attributes
{
    public enum RegenerationOption
    {
        Manual
    }
}
