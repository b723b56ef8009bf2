// Stand-in for the Revit API: a split button, a pulldown whose face runs a command.
namespace Autodesk.Revit.UI
{
    public class SplitButtonData : PulldownButtonData
    {
        public SplitButtonData(string name, string text) : base(name, text) { }

        internal override RibbonItem createItem() => new SplitButton(this);
    }
}
