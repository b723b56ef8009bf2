/*
 * Dialogs that collect tendon properties. The properties item is not built here; it comes from the
 * TendonData control defined in the XAML. The base window picks its culture through a virtual hook
 * called during construction. The derived window overrides that hook to use the rebar add-in
 * culture and also shows the RB_Tendon and RB_Rebar elements. As in the rebar settings dialog, OK
 * and Cancel set DialogResult and the caller reads the data through getData.
 */
using System.Windows;
using System.Windows.Interop;
using System.ComponentModel;

using Autodesk.Revit.UI;

using BrareRio.Revit.Geometry;
using static BrareRio.Revit.Reinforcement.Dialogs.TendonProperties;
using BrareRio;
using BrareRio.Revit;
using System.Windows.Controls;
using static BrareRio.ResourceHelper;
using static BrareRio.ResourceProvider;
using System.Windows.Markup;
using System.Threading;

namespace BrareRio.Revit.Reinforcement.Dialogs
{
    public partial class CreateTendonWindow : Window
    {
        protected TendonPropertiesItem m_data;
        public bool IsClosed { get; set; }

        public CreateTendonWindow()
        {
            this.IsClosed = false;
            // This is a virtual call from the constructor, so a derived override runs before the
            // derived constructor body. It must run before TendonData is read, because that
            // control is created by InitializeComponent inside it.
            initializeForApp();

            m_data = TendonData.getData();
            DataContext = m_data;

            var img = GetEmbeddedPng(GetType().Assembly, "BrareRio.Images.brarerio_16.png");
            Icon = img;
        }
        protected virtual void initializeForApp()
        {
            initializeApplyingCulture(RevitAddin.Other);
        }
        /// <summary>
        /// Temporarily applies the override culture while InitializeComponent loads the XAML, sets
        /// Language for binding formatting, then restores the thread's original UI culture.
        /// </summary>
        protected void initializeApplyingCulture(RevitAddin addin = RevitAddin.Rebar)
        {
            var originalCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            var overrideCulture = getOverrideCulture(addin) ?? originalCulture;

            System.Threading.Thread.CurrentThread.CurrentUICulture = overrideCulture;

            var overrideLanguage = XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentUICulture.IetfLanguageTag);
            Language = overrideLanguage;

            InitializeComponent();

            System.Threading.Thread.CurrentThread.CurrentUICulture = originalCulture;
        }
        
        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            this.IsClosed = true;
        }
        /// <summary>
        /// Returns the item supplied by TendonData, as edited through the bindings.
        /// </summary>
        public TendonPropertiesItem getData() { return m_data; }
        private void OnButtonOKClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void OnButtonCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }

    public class CreateRebarOrTendonWindow : CreateTendonWindow
    {
        public CreateRebarOrTendonWindow()
        {
            // By this point the base constructor has already run InitializeComponent, so
            // TendonData is available.
            TendonData.RB_Tendon.Visibility = Visibility.Visible;
            TendonData.RB_Rebar.Visibility = Visibility.Visible;
        }
        protected override void initializeForApp()
        {
            initializeApplyingCulture(RevitAddin.Rebar);
        }
    }
}
