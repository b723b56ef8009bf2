// Stand-in for the Revit API: the command links of a task dialog.
namespace Autodesk.Revit.UI
{
    public enum TaskDialogCommandLinkId
    {
        CommandLink1 = 1001,
        CommandLink2,
        CommandLink3,
        CommandLink4
    }
}
