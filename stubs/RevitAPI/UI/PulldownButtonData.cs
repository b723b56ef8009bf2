// Stand-in for the Revit API: a pulldown button that holds push buttons.
namespace Autodesk.Revit.UI
{
    public class PulldownButtonData : ButtonData
    {
        public PulldownButtonData(string name, string text) : base(name, text) { }

        internal override RibbonItem createItem() => new PulldownButton(this);
    }
}
