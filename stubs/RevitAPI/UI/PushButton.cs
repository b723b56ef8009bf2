// Stand-in for the Revit API: a push button that runs a command class.
namespace Autodesk.Revit.UI
{
    public class PushButton : RibbonButton
    {
        internal PushButton(PushButtonData data) : base(data)
        {
            AvailabilityClassName = data.AvailabilityClassName;
        }

        public string AvailabilityClassName { get; set; }
    }
}
