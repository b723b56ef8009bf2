/*
 * Builds a WPF side menu. MenuItem holds a name, a display name and two images, and MenuControl
 * fills its list box with MenuEntry rows, category headers and separators. Selecting an entry
 * raises switchTabEvent with the entry's Name, and a right click on an entry raises
 * deactivateEvent with the same name. The owner subscribes to both events to switch content or
 * react to the click.
 */
namespace BrareRio.Revit.Dialogs
{
    using System.Windows.Media;

    /// <summary>
    /// Name identifies the item in the events MenuControl raises, ShowName is separate display
    /// text, and Alternative is the second image used when an entry is added with useMain false.
    /// </summary>
    public class MenuItem
    {
        public MenuItem()
        {
            this.Name = string.Empty;
            this.Source = null;
            this.Alternative = null;
            this.ShowName = string.Empty;
        }

        public string Name { get; set; }
        public string ShowName { get; set; }

        public ImageSource Source { get; set; }
        public ImageSource Alternative { get; set; }
    }

    public partial class MenuControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// delegate to switch the content of the tab.
        /// </summary>
        /// <param name="name"></param>
        public delegate void switchTabOnClick(string name);
        public delegate void deactivateOnClick(string name, System.Windows.Input.MouseButtonEventArgs e);
        public event switchTabOnClick switchTabEvent;
        public event deactivateOnClick deactivateEvent;

        public MenuControl()
        {
            this.InitializeComponent();
        }

        public void AddMenuItem(MenuItem item)
        {
            var dat = new MenuEntry(item);
            // Each entry's right-click preview is routed to this control's handler, which passes
            // it on to deactivateEvent.
            dat.rightClickPreviewEvent += this.OnPreviewMouseRightButtonDown;
            this.itemsBox.Items.Add(dat);
        }

        public void AddMenuItem(string name, ImageSource value)
        {
            //add to internal list
            var dat = new MenuEntry(name, value, null);
            dat.rightClickPreviewEvent += this.OnPreviewMouseRightButtonDown;
            this.itemsBox.Items.Add(dat);
        }

        public void AddMenuItem(string name, ImageSource main, ImageSource secundary, bool useMain)
        {
            var dat = new MenuEntry(name, main, secundary);
            // Rebinds the entry's Image_01 source to the Alternative path, so the secondary image
            // is shown instead of the main one.
            if (!useMain)
                dat.Image_01.SetBinding(System.Windows.Controls.Image.SourceProperty, new System.Windows.Data.Binding("Alternative"));

            //add to internal list
            dat.rightClickPreviewEvent += this.OnPreviewMouseRightButtonDown;
            this.itemsBox.Items.Add(dat);
        }

        public void AddMenuItem(string name, string show, ImageSource main, ImageSource secundary, bool useMain)
        {
            var dat = new MenuEntry(name, show, main, secundary);
            if (!useMain)
                dat.Image_01.SetBinding(System.Windows.Controls.Image.SourceProperty, new System.Windows.Data.Binding("Alternative"));

            //add to internal list
            dat.rightClickPreviewEvent += this.OnPreviewMouseRightButtonDown;
            this.itemsBox.Items.Add(dat);
        }

        public void AddCategory(string name)
        {
            var head = new System.Windows.Controls.TextBlock();
            head.FontWeight = System.Windows.FontWeights.Bold;
            head.Text = name;
            head.Margin = new System.Windows.Thickness(3, 6, 3, 3);
            head.Focusable = false;
            // The header and the separator are not MenuEntry rows, so OnSelectionChange clears any
            // selection that lands on them and raises no event.
            this.itemsBox.Items.Add(head);

            var head2 = new System.Windows.Controls.Separator();
            this.itemsBox.Items.Add(head2);
        }

        public void ClearMenuItems()
        {
            this.itemsBox.Items.Clear();
        }

        /// <summary>
        /// event handler of the listcontrol.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected void OnSelectionChange(object sender, System.Windows.Controls.SelectionChangedEventArgs args)
        {
            // Clearing the selection raises SelectionChanged again. That second call finds no
            // selected item, sets -1 again without any change, and stops there.
            if (!(this.itemsBox.SelectedItem is MenuEntry))
            {
                this.itemsBox.SelectedIndex = -1;
                return;
            }

            // Raised with MenuItem.Name, not ShowName; with no subscriber, nothing happens.
            if (this.switchTabEvent != null)
                this.switchTabEvent((this.itemsBox.SelectedItem as MenuEntry).MenuItem.Name);
        }

        protected void OnPreviewMouseRightButtonDown(MenuEntry sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // With no subscriber or no entry, the click is marked handled so it goes no further.
            // Otherwise the subscriber gets the arguments and decides whether to set Handled.
            if (sender == null || this.deactivateEvent == null)
            {
                e.Handled = true;
                return;
            }

            this.deactivateEvent(sender.MenuItem.Name, e);
        }
    }
}
