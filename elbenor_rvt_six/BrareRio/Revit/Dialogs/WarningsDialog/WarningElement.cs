namespace BrareRio.Revit.Dialogs.WarningsDialog
{
    /// <summary>
    /// One warning about an element: Name is the element's unique id.
    /// </summary>
    public class WarningElement : WarningNode
    {
        public string Name { get; set; }

        public WarningSeverity Severity { get; set; }
    }
}
