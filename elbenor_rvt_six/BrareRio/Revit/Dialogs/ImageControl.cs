/*
 * Wraps a name and an image in an ImageItem and shows them through a WPF user control whose markup
 * binds to that item. Each constructor calls InitializeComponent first and then sets the item as
 * the DataContext.
 */
namespace BrareRio.Revit.Dialogs
{
    /// <summary>
    /// Plain auto-properties with no change notification, so values changed after the control is
    /// bound do not refresh the view.
    /// </summary>
    public class ImageItem
    {
        public ImageItem()
        {
            this.Name = string.Empty;
            this.Source = null;
        }

        public string Name { get; set; }

        public System.Windows.Media.ImageSource Source { get; set; }
    }

    public partial class ImageControl : System.Windows.Controls.UserControl
    {

        public ImageItem ImageItem { get; private set; }

        public ImageControl(ImageItem item)
        {
            this.InitializeComponent();

            this.ImageItem = item;
            this.DataContext = this.ImageItem;
        }

        public ImageControl(string name, System.Windows.Media.ImageSource img)
        {
            this.InitializeComponent();
            this.ImageItem = new ImageItem()
            {
                Name = name,
                Source = img
            };
            this.DataContext = this.ImageItem;
        }

        public ImageControl()
        {
            this.InitializeComponent();
            this.ImageItem = new ImageItem();
            this.DataContext = this.ImageItem;
        }

    }
}
