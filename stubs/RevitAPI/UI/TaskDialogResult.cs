// Stand-in for the Revit API: how a task dialog was closed.
namespace Autodesk.Revit.UI
{
    public enum TaskDialogResult
    {
        Close
    }
}
