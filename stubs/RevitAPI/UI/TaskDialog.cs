// Stand-in for the Revit API: a message dialog; with no user to answer it, it writes its text to
// the console and is closed.
using System;

namespace Autodesk.Revit.UI
{
    public class TaskDialog
    {
        public TaskDialog(string title) { Title = title; }

        public string Title { get; }

        public string MainInstruction { get; set; }

        public string MainContent { get; set; }

        public string ExpandedContent { get; set; }

        public TaskDialogIcon MainIcon { get; set; }

        public string Id { get; set; }

        public bool TitleAutoPrefix { get; set; } = true;

        public bool AllowCancellation { get; set; }

        public TaskDialogCommonButtons CommonButtons { get; set; }

        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent) =>
            MainContent = (MainContent == null ? "" : MainContent + " ") + "[" + id + ": " + mainContent + "]";

        public TaskDialogResult Show()
        {
            Console.WriteLine("[{0}] {1}: {2} {3} {4}", MainIcon, Title, MainInstruction, MainContent, ExpandedContent);
            return TaskDialogResult.Close;
        }

        public static TaskDialogResult Show(string title, string mainInstruction) => new TaskDialog(title) { MainInstruction = mainInstruction }.Show();

        public static TaskDialogResult Show(string title, string mainInstruction, TaskDialogCommonButtons buttons) =>
            new TaskDialog(title) { MainInstruction = mainInstruction, CommonButtons = buttons }.Show();
    }
}
