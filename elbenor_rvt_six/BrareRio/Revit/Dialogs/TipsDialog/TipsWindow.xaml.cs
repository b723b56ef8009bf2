using System.Reflection;
using System.Windows.Controls;

namespace BrareRio.Revit.Dialogs.TipsDialog
{
    /// <summary>
    /// The window of tips; its pages are shown in web browsers.
    /// </summary>
    public partial class TipsWindow
    {
        public TipsWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Keeps the browser from showing dialogs for script errors of the page it shows.
        /// </summary>
        public static void DisableErrors(WebBrowser browser)
        {
            if (browser == null)
                return;
            FieldInfo field = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
            object activeX = field?.GetValue(browser);
            activeX?.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, activeX, new object[] { true });
        }
    }
}
