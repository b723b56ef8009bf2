using System.Reflection;
using System.Windows.Controls;

namespace BrareRio.Revit.Dialogs
{
    /// <summary>
    /// Interaction logic for VersionInfoDlg.xaml
    /// </summary>
    public partial class VersionInfoDlg
    {

        /// <summary>
        /// Does not work correctly for Revitcore addin with unknown signature
        /// </summary>
        /// <param name="infoSitePath"></param>
        /// <param name="product"></param>
        public VersionInfoDlg(string infoSitePath = null, string product = null)
        {
            // The named parts must exist before Logo.Source is assigned below.
            InitializeComponent();

            // Image does not display in the DataTemplate - so we import it via the resources
            Icon = ResourceHelper.GetEmbeddedPng(GetType().Assembly, "BrareRio.Revit.Images.brarerio_16.png");
            Logo.Source = ResourceHelper.GetEmbeddedPng(GetType().Assembly, "BrareRio.Revit.Images.BrareRio_Logo.png");

            // AboutViewModel reads the version of its calling assembly, which is this one when it
            // is built here. Null arguments become empty strings.
            DataContext = new AboutViewModel(infoSitePath,product);
        }

        /// <summary>
        /// When the webpage finished loading 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WebBrowser_OnNavigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Important: Handler has to be in the dll since the html page can not access it otherwise (It would be possible but requires Multithreading then)
            TipsDialog.TipsWindow.DisableErrors(sender as WebBrowser);
        }

    }
}
