// Stand-in for the Revit API: what a button is made from.
using System.Windows.Media;

namespace Autodesk.Revit.UI
{
    public abstract class ButtonData : RibbonItemData
    {
        protected ButtonData(string name, string text) : base(name, text) { }

        public ImageSource Image { get; set; }

        public ImageSource LargeImage { get; set; }

        public ContextualHelp ContextualHelp { get; private set; }

        public void SetContextualHelp(ContextualHelp help) => ContextualHelp = help;
    }
}
