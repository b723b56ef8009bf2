// Stand-in for the Revit API: where a button's help points.
namespace Autodesk.Revit.UI
{
    public enum ContextualHelpType
    {
        Url
    }
}
