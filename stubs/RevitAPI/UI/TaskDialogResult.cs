// Stand-in for the Revit API: how a task dialog was closed.
namespace Autodesk.Revit.UI
{
    public enum TaskDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
        Retry = 4,
        Yes = 6,
        No = 7,
        Close = 8,
        CommandLink1 = 1001,
        CommandLink2,
        CommandLink3,
        CommandLink4
    }
}
