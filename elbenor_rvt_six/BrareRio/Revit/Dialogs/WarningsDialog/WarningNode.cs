namespace BrareRio.Revit.Dialogs.WarningsDialog
{
    /// <summary>
    /// A node of the warnings tree: a block of nodes or a single warning.
    /// </summary>
    public abstract class WarningNode
    {
        /// <summary>
        /// The text the dialog shows for the selected node.
        /// </summary>
        public string DescriptionString { get; set; }
    }
}
