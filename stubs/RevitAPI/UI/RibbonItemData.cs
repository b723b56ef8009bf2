// Stand-in for the Revit API: what a ribbon item is made from.
namespace Autodesk.Revit.UI
{
    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name, string text) { Name = name; Text = text; }

        public string Name { get; set; }

        public string Text { get; set; }

        public string ToolTip { get; set; }

        internal abstract RibbonItem createItem();
    }
}
