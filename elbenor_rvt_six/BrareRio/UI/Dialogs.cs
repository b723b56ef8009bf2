/*
 * Shows Revit task dialogs for errors and warnings: both methods fill the same four texts and
 * differ only in the icon, and the expanded content stays folded until the user opens it.
 */
using Autodesk.Revit.UI;

namespace BrareRio.UI
{
    public static class Dialogs
    {
        public static void showErrorMsg(string title, string mainInstruction, string content, string expandedContent)
        {
            var dialog = new TaskDialog(title)
            {
                MainIcon = TaskDialogIcon.TaskDialogIconError,
                MainInstruction = mainInstruction,
                MainContent = content,
                ExpandedContent = expandedContent
            };
            // Show waits until the dialog closes; its result is dropped, so callers learn nothing
            // of the user's choice.
            dialog.Show();
        }

        public static void showWarningMsg(string title, string mainInstruction, string content, string expandedContent)
        {
            var dialog = new TaskDialog(title)
            {
                MainIcon = TaskDialogIcon.TaskDialogIconWarning,
                MainInstruction = mainInstruction,
                MainContent = content,
                ExpandedContent = expandedContent
            };
            dialog.Show();
        }
    }
}
