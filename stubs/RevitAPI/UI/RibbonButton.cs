// Stand-in for the Revit API: a button on a ribbon panel.
using System.Windows.Media;

namespace Autodesk.Revit.UI
{
    public class RibbonButton : RibbonItem
    {
        internal RibbonButton(ButtonData data) : base(data)
        {
            Image = data.Image;
            LargeImage = data.LargeImage;
        }

        public ImageSource Image { get; set; }

        public ImageSource LargeImage { get; set; }
    }
}
