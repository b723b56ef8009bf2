using System.Windows.Input;
using System.Windows.Media;

namespace BrareRio.Revit.Dialogs
{
    /// <summary>
    /// A user control which shows a small image and a text block
    /// Very simple class to create a menu entry
    /// </summary>
    public partial class MenuEntry
    {
        /// <summary>
        /// Sets up the user control from a simple menu item
        /// </summary>
        /// <param name="item">The menu item containing the relevant information</param>
        public MenuEntry(MenuItem item)
        {
            InitializeComponent();

            // Replacing MenuItem later does not update DataContext, so bindings keep pointing at
            // the item set here.
            MenuItem = item;

            // To make sure we are bound correctly, we overrule explicitly the DataContext
            // the normal inheritance of DataContext should solve the issue for normal cases
            DataContext = MenuItem;
        }

        /// <summary>
        /// Generates a new menu entry which builds a new MenuItem out of the passed information
        /// </summary>
        /// <param name="name">The name of the menu item for internal processing</param>
        /// <param name="value">The image shown for this entry</param>
        /// <param name="other">The image on hovering, if not set value is used instead</param>
        public MenuEntry(string name, ImageSource value, ImageSource other = null)
        {
            InitializeComponent();

            MenuItem = new MenuItem
            {
                Name = name,
                Source = value,
                Alternative = other,
                ShowName = name
                // default behavior of the display is the internal name, but a different one might be shown
            };

            DataContext = MenuItem;
        }

        /// <summary>
        /// Generates a new menu entry which builds a new MenuItem out of the passed information
        /// </summary>
        /// <param name="name">The name of the menu item for internal processing</param>
        /// <param name="show">The name displayed in the GUI, might be different from the internal name</param>
        /// <param name="value">The image shown for this entry</param>
        /// <param name="other">The image on hovering, if not set value is used instead</param>
        public MenuEntry(string name, string show, ImageSource value, ImageSource other = null)
        {
            InitializeComponent();

            MenuItem = new MenuItem
            {
                Name = name,
                Source = value,
                Alternative = other,
                ShowName = show
            };

            DataContext = MenuItem;
        }

        /// <summary>
        /// Generates an empty menu entry
        /// </summary>
        public MenuEntry()
        {
            InitializeComponent();

            // An empty MenuItem instead of null keeps the bindings to Source and ShowName
            // resolvable; they simply show nothing.
            MenuItem = new MenuItem();

            DataContext = MenuItem;
        }

        /// <summary>
        /// Raised for a right-button press anywhere in the entry's panel, before its child elements
        /// see it.
        /// </summary>
        public delegate void rightClickPreview(MenuEntry menu, MouseButtonEventArgs e);

        public event rightClickPreview rightClickPreviewEvent;

        /// <summary>
        /// With a subscriber, the handler decides whether the press keeps routing. Without one, the
        /// press is swallowed here and goes no further.
        /// </summary>
        protected void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (rightClickPreviewEvent != null)
            {
                rightClickPreviewEvent(this, e);
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The menu item on which this menu entry is built on
        /// </summary>
        public MenuItem MenuItem { get; set; }
    }
}
