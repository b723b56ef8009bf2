// Stand-in for the Revit API: a split button.
namespace Autodesk.Revit.UI
{
    public class SplitButton : PulldownButton
    {
        internal SplitButton(SplitButtonData data) : base(data) { }

        public bool IsSynchronizedWithCurrentItem { get; set; }
    }
}
