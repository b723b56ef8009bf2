// Stand-in for the Revit API: the icon a task dialog shows.
namespace Autodesk.Revit.UI
{
    public enum TaskDialogIcon
    {
        TaskDialogIconNone,
        TaskDialogIconError,
        TaskDialogIconWarning,
        TaskDialogIconInformation
    }
}
