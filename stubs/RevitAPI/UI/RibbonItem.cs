// Stand-in for the Revit API: an item on a ribbon panel.
namespace Autodesk.Revit.UI
{
    public class RibbonItem
    {
        internal RibbonItem(string name, string text) { Name = name; ItemText = text; }

        internal RibbonItem(RibbonItemData data) : this(data.Name, data.Text) { ToolTip = data.ToolTip; }

        public string Name { get; set; }

        public string ItemText { get; set; }

        public string ToolTip { get; set; }

        public bool Visible { get; set; } = true;
    }
}
