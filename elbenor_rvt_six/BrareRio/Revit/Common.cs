namespace BrareRio.Revit
{
    /// <summary>
    /// Helpers shared by the commands.
    /// </summary>
    public static class Common
    {
        public static void showErrorMsg(string mainInstruction, string title, string content, string expandedContent)
        {
            BrareRio.UI.Dialogs.showErrorMsg(title, mainInstruction, content, expandedContent);
        }
    }
}
