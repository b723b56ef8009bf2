using System.Collections.Generic;

namespace BrareRio.Revit.Dialogs.WarningsDialog
{
    /// <summary>
    /// A group of warnings and nested groups.
    /// </summary>
    public class WarningsBlock : WarningNode
    {
        public List<WarningNode> InnerNodes { get; } = new List<WarningNode>();
    }
}
