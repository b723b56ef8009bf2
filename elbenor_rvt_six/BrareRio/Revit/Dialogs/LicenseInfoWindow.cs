/*
 * Shows a WPF license status window for a Revit add-in, with a message, the days left as a
 * progress bar, and buttons to update, buy, retry or cancel. The constructor builds a
 * LicenseInfoItem from the LicenseInfoWindowData input and makes it the DataContext. The retry
 * handler later updates that same item, and its change notifications refresh the bound view.
 * Checking, updating and logging out are delegates supplied by the caller, so the window only
 * calls them and reacts to their results. DialogResult tells the caller whether the license ended
 * up valid.
 */
namespace BrareRio.Revit.Dialogs
{
    using Autodesk.Revit.UI;
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Threading;
    using System.Windows;
    using System.Windows.Markup;
    using System.Windows.Media;
    using LicenseManager = BrareRio.Revit.LicenseManager;

    /// <summary>
    /// Only Status and Message raise PropertyChanged, so only these refresh bound controls after
    /// the window is shown; set the other properties before binding.
    /// </summary>
    internal class LicenseInfoItem : INotifyPropertyChanged
    {
        private int m_status;
        private string m_message;

        public int Status
        {
            set { this.m_status = value; this.NotifyPropertyChanged("Status"); }
            get { return this.m_status; }
        }

        public string ProgressBarComment { get; set; }

        public string AppName { get; set; }

        public string Message
        {
            get { return m_message; }
            set { m_message = value; NotifyPropertyChanged("Message"); }
        }

        public ImageSource ImageSource { get; set; }

        public LicenseInfoItem()
        {
            this.Status = 30;
            this.ImageSource = null;
            this.Message = string.Empty;
            this.AppName = "BrareRio";
            this.ProgressBarComment = " Days Remaining";
        }

        public LicenseInfoItem(string name, int sta, string text, ImageSource image, string commentPrBar = " Days Remaining")
        {
            this.Status = sta;
            this.ImageSource = image;
            this.Message = text;
            this.AppName = name;
            this.ProgressBarComment = commentPrBar;
        }

        #region INotifyPropertyChanged members
        /// <summary>
        /// The field: target puts NonSerialized on the event's backing field, so serializing an
        /// item leaves out its subscribers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }

    public partial class LicenseInfoWindow : Window
    {
        #region fields

        private LicenseInfoItem m_data;
        private UIApplication m_App;
        private LicenseInfoWindowData.UpdateAction callLicenseUpdate;
        private LicenseInfoWindowData.LicenseAction checkLicense;
        private Action logOut;
        private string m_prefix;
        private string m_sufix;
        /// <summary>
        /// Passed with the checked date to Common.hasExpired; a retry closes the window only when
        /// that call returns false.
        /// </summary>
        private const int s_expirationDaysWarning = 20;
        private CultureInfo m_ci;
        private ResourceProvider.RevitAddin m_addin;
        /// <summary>
        /// The last known status: the input's status at first, replaced on each retry. The cancel
        /// button reports it.
        /// </summary>
        private LicenseManager.LicenseStatus m_lic;

        #endregion
        #region properties
        public string LinkDe { get; set; } = "https://apps.autodesk.com/en/Publisher/PublisherHomepage?ID=HLENRKG9ADBR";

        public string Link { get; set; } = "https://apps.autodesk.com/en/Publisher/PublisherHomepage?ID=HLENRKG9ADBR";

        /// <summary>
        /// Set in OnWindowClosing and never reset, so it stays true once closing has started.
        /// </summary>
        public bool IsClosed { get; set; }

        #endregion properties

        #region constructors

        public LicenseInfoWindow(LicenseInfoWindowData input, UIApplication app = null, ResourceProvider.RevitAddin currentAddin = ResourceProvider.RevitAddin.IA)
        {
            this.m_App = app;
            this.callLicenseUpdate = input.callLicenseUpdate;
            this.checkLicense = input.checkLicense;
            this.logOut = input.logOut;
            this.IsClosed = false;
            this.m_sufix = string.Empty;
            this.m_addin = currentAddin;
            this.m_lic = input.licStatus;

            // Must run before any named control is used, because it calls InitializeComponent,
            // which creates pbDays and LicUpdateButton.
            this.initializeApplyingCulture(this.m_addin);

            ImageSource sofIcon = ResourceHelper.GetEmbeddedPng(this.GetType().Assembly, "BrareRio.Revit.Images.BrareRio_Logo.png");
            ImageSource icon = ResourceHelper.GetEmbeddedPng(this.GetType().Assembly, "BrareRio.Revit.Images.brarerio_16.png");
            this.Icon = icon;

            ResourceProvider rm = ResourceProvider.create("BrareRio.Revit.Properties.Resources", typeof(LicenseInfoWindow).Assembly, m_addin);
            this.m_prefix = rm.GetString("LIC_INFO_PREFIX");

            // Negative day counts are clamped to 0.
            int days = System.Math.Max(0, Common.getExpirationDays(input.date));
            // Example: with 12 days left the message is prefix, text, a blank line,
            // LIC_INFO_EXPIRE, a blank line, then the formatted LIC_INFO_TEXT. With 0 days the
            // expiry line is left out.
            if (days > 0)
                this.m_sufix = "\n\n" + rm.GetString("LIC_INFO_EXPIRE");

            this.m_sufix = this.m_sufix + "\n\n" + string.Format(rm.GetString("LIC_INFO_TEXT"), input.appName);
            var mess = this.m_prefix + input.text +  this.m_sufix;
            this.m_data = new LicenseInfoItem(input.appName, days, mess, sofIcon, rm.GetString("LIC_INFO_REMAINING_FORMAT"));



            this.DataContext = this.m_data;
            // With no days left there is no count to show, so the bar runs indeterminate.
            this.pbDays.IsIndeterminate = this.m_data.Status <= 0;
            // Without an update delegate the button is disabled and hidden; Hidden still keeps its
            // space in the layout.
            if (this.callLicenseUpdate == null)
            {
                this.LicUpdateButton.IsEnabled = false;
                this.LicUpdateButton.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void initializeApplyingCulture(ResourceProvider.RevitAddin addin = ResourceProvider.RevitAddin.IA)
        {
            // The thread's UI culture is switched only while InitializeComponent runs, so anything
            // resolved from that culture during it uses the override culture. The original culture
            // is then restored for the host thread. m_ci keeps the chosen culture for the buy link
            // choice.
            var ci = Thread.CurrentThread.CurrentUICulture;
            this.m_ci = ResourceProvider.getOverrideCulture(addin);
            if (this.m_ci == null)
                this.m_ci = ci;
            Thread.CurrentThread.CurrentUICulture = this.m_ci;
            XmlLanguage lang = XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentUICulture.IetfLanguageTag);

            this.Language = lang;
            InitializeComponent();
            Thread.CurrentThread.CurrentUICulture = ci;
        }

        #endregion constructors

        #region eventhandler

        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            this.IsClosed = true;
        }

        #endregion eventhandler

        internal LicenseInfoItem getData() { return this.m_data; }

        private void OnButtonLicUpdateClick(object sender, RoutedEventArgs e)
        {
            if (this.callLicenseUpdate == null)
                return;

            string errMsg = string.Empty;
            // The delegate fills errMsg; any result other than Succeeded shows that text in an
            // error box.
            if (this.callLicenseUpdate(ref errMsg) != Result.Succeeded)
            {
                Common.showErrorMsg("Error launching License Update Tool", "License Update", errMsg);
            }
        }

        private void OnButtonBuyClick(object sender, RoutedEventArgs e)
        {
            // isCultureEqualOrChild selects the German link for de and cultures beneath it, such
            // as de-DE; every other culture gets Link.
            if (this.m_ci != null && ResourceHelper.isCultureEqualOrChild(this.m_ci, CultureInfo.GetCultureInfo("de")))
            {
                System.Diagnostics.Process.Start(this.LinkDe);
            }
            else
            {
                System.Diagnostics.Process.Start(this.Link);
            }
        }

        private void OnButtonRetryClick(object sender, RoutedEventArgs e)
        {
            // The optional logOut delegate runs before the license is checked again.
            if (this.logOut != null)
                this.logOut();

            string text = string.Empty;
            string date = string.Empty;
            // checkLicense refills text and date through its ref parameters; both start empty.
            this.m_lic = this.checkLicense(ref text, ref date, this.m_App);

            // A valid license for which hasExpired(date, 20) is false ends the window with a true
            // DialogResult; when the window was shown with ShowDialog, setting DialogResult closes
            // it.
            if (this.m_lic == LicenseManager.LicenseStatus.Valid && !Common.hasExpired(date, LicenseInfoWindow.s_expirationDaysWarning))
            {
                this.DialogResult = true;
                return;
            }

            int days = System.Math.Max(0, Common.getExpirationDays(date));
            // Example: Valid with 5 days gives a determinate bar, Status 5 and the expiry line in
            // the message. Any other status, or 0 days, gives an indeterminate bar, Status 0 and
            // no expiry line.
            this.pbDays.IsIndeterminate = !(this.m_lic == LicenseManager.LicenseStatus.Valid && days > 0);
            this.m_data.Status = this.pbDays.IsIndeterminate ? 0 : days;

            ResourceProvider rm = ResourceProvider.create("BrareRio.Revit.Properties.Resources", typeof(LicenseInfoWindow).Assembly, this.m_addin);

            // The message is rebuilt from the stored prefix and the new text; assigning Message
            // raises PropertyChanged, so the view updates.
            this.m_data.Message = this.m_prefix + text + (this.pbDays.IsIndeterminate ? string.Empty : "\n\n" + rm.GetString("LIC_INFO_EXPIRE")) + "\n\n" + string.Format(rm.GetString("LIC_INFO_TEXT"), this.m_data.AppName);
        }

        private void OnButtonCancelClick(object sender, RoutedEventArgs e)
        {
            // True only when the last check, at construction or on retry, found a valid license,
            // so cancelling still reports success in that case.
            this.DialogResult = (this.m_lic == LicenseManager.LicenseStatus.Valid) ? true : false;
            this.Close();

        }
    }
}
