// Stand-in for the Revit API: a message dialog; it writes its text to the console and takes the next
// answer the host set for this thread, else it is closed.
using System;
using System.Collections.Generic;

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
            return s_answers != null && s_answers.Count > 0 ? s_answers.Dequeue() : TaskDialogResult.Close;
        }

        [ThreadStatic]
        private static Queue<TaskDialogResult> s_answers;

        /// <summary>The host's part: the answers the user gives to the next dialogs on this thread, in order.</summary>
        public static void SetAnswers(params TaskDialogResult[] answers) => s_answers = new Queue<TaskDialogResult>(answers);

        public static TaskDialogResult Show(string title, string mainInstruction) => new TaskDialog(title) { MainInstruction = mainInstruction }.Show();

        public static TaskDialogResult Show(string title, string mainInstruction, TaskDialogCommonButtons buttons) =>
            new TaskDialog(title) { MainInstruction = mainInstruction, CommonButtons = buttons }.Show();
    }
}
