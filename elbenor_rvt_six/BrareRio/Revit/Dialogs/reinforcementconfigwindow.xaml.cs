using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Markup;
using static BrareRio.ResourceProvider;
using System.Windows;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace BrareRio.Revit.Dialogs
{
    /// <summary>
    /// Interaction logic for ReinforcementConfigWindow.xaml
    /// </summary>
    public partial class ReinforcementConfigWindow
    {

        /// <summary>
        /// Indicator if the Window is closed or not.
        /// Does not reset its value
        /// </summary>
        public bool IsClosed { get; set; }

        /// <summary>
        /// Initializes a new dialog for supp-specific reinforcement tasks (both place/measure).
        /// </summary>
        public ReinforcementConfigWindow(RevitAddin addin = RevitAddin.generic)
        {
            // InitializeComponent runs inside this call, after the thread culture is switched. The
            // thread keeps that culture after the window closes, and CurrentRevitCulture holds the
            // previous one.
            initializeApplyingCulture(addin);
        }
        /// <summary>
        /// Current culture used by the revit process, before a different culture is applied
        /// </summary>
        public CultureInfo CurrentRevitCulture { get; private set; }

        /// <summary>
        /// Tries to apply a different culture if available
        /// </summary>
        private void initializeApplyingCulture(RevitAddin addin = RevitAddin.generic)
        {
            //determine current active ui culture
            CurrentRevitCulture = Thread.CurrentThread.CurrentUICulture;

            //try to get the user specific culture
            CultureInfo overrideInfo = ResourceProvider.getOverrideCulture(addin);

            //check if set, otherwise use the current one
            if (overrideInfo == null) overrideInfo = CurrentRevitCulture;

            //apply the just-in-time culture to the current thread
            Thread.CurrentThread.CurrentUICulture = overrideInfo;

            //and apply the ui culture again into the view
            XmlLanguage language = XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentUICulture.IetfLanguageTag);
            // Language gives the bindings in this window the same culture as the thread.
            Language = language;

            //all set, repaint view
            InitializeComponent();
        }

        #region ButtonClick events
        /// <summary>
        /// To apply all information and proceed
        /// </summary>
        private void ButtonApply_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult only works when the window was opened with ShowDialog; on a
            // modeless window WPF throws.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// To close the window without doing anything
        /// </summary>
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            // Close
            DialogResult = false;
            Close();
        }

        private void ButtonHelp_Click(object sender, RoutedEventArgs e)
        {
            ExternalCommandBase.showHelpForActiveCommand();
        }
        #endregion

        /// <summary>
        /// If the window is closed with the X button in the top-right corner of the window
        /// Sets IsClosed to true
        /// </summary>
        private void Sof_Window_Closing(object sender, CancelEventArgs e)
        {
            // Fires on every way out, including the Apply and Close buttons and Dispose. IsClosed
            // is never set back to false.
            IsClosed = true;
        }

        private void HyperlinkHelp_Click(object sender, RoutedEventArgs e)
        {
        }

        private void HyperlinkAbout_Click(object sender, RoutedEventArgs e)
        {
        }

        public void Dispose()
        {
            Close();
        }


        /// <summary>
        /// If the currently selected mouse-config is set to center, revit will follow the mouse and position it right on the center
        /// <br>However, for some cases the cursor is dragged away, since revit (by following the center) will surpass the bounding box of the current
        /// LV-Dialog. </br>
        /// <br>Therefore, we enforce the cursor to be on top of the apply button - a key element of this window</br>
        /// </summary>
        public void setCursorToDefault()
        {
            // PointToScreen needs the button on screen, so a hidden button leaves the cursor
            // alone.
            if (!ButtonApply.IsVisible) return;

            System.Windows.Forms.Cursor prevCur = new System.Windows.Forms.Cursor(System.Windows.Forms.Cursor.Current.Handle);

            Point relativePosition = ButtonApply.PointToScreen(new Point(0, 0));
            // Button centre in screen pixels: an 80 by 24 button puts the cursor 40 right and 12
            // down from its top-left corner.
            Point position = ButtonApply.PointToScreen(new Point(ButtonApply.ActualWidth * 0.5, ButtonApply.ActualHeight * 0.5));

            // The int casts cut off fractional pixels.
            System.Windows.Forms.Cursor.Position = new System.Drawing.Point((int)position.X, (int)position.Y);
        }

        /// <summary>
        /// Moves the cursor onto the apply button if the system setting "snap to default button" is active
        /// </summary>
        private void OnLoaded(object sender, EventArgs e)
        {
            // SPI_GETSNAPTODEFBUTTON
            int snapToDefaultButtonAction = 95;
            bool isSnapToDefaultEnabled = false;

            // pvParam receives the setting as a BOOL; uiParam and fWinIni stay zero for this
            // query.
            bool isQuerySuccessful = SystemParametersInfo(snapToDefaultButtonAction, 0, ref isSnapToDefaultEnabled, 0);
            // The cursor moves only when the query succeeded and the setting is on.
            if (isQuerySuccessful & isSnapToDefaultEnabled)
            {
                setCursorToDefault();
            }
        }


        [DllImport("user32.dll", SetLastError = true)]
        static extern bool SystemParametersInfo(int uiAction, int uiParam, ref bool pvParam, int fWinIni);

    }
}
