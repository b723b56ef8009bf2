/*
 * Edits the settings used when creating rebar: the curve approximation, whether fillets are
 * included and whether rebar is created as a container. The constructor builds the XAML under an
 * optional culture override and binds the window to one settings item. It also passes that item's
 * curve approximation to the curveSettings control. OK and Cancel only set DialogResult, and the
 * caller reads the edited item back through getData. IsClosed turns true once the window starts
 * closing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using BrareRio;
using BrareRio.DBUtils;

using static BrareRio.ResourceHelper;
using static BrareRio.ResourceProvider;

namespace BrareRio.Revit.Reinforcement.Dialogs
{
    public partial class ConfigRebarCreationWindow : Window
    {
        public bool IsClosed { get; set; }
        /// <summary>
        /// Marked serializable so the whole item can be stored and read back under Sof_Key.
        /// </summary>
        [Serializable]
        public class ConfigRebarCreationItem
        {
            public static readonly string Sof_Key = "BRARERIO_RCD_CONFIGREBARCREATIONITEM";
            public CurveAppPrecision.CurveAppPrecisionItem CurveApproximation { get; set; }
            public bool IncludeFillets { get; set; }
            public bool CreateAsContainer { get; set; }
            public ConfigRebarCreationItem()
            {
                CurveApproximation = new CurveAppPrecision.CurveAppPrecisionItem();
                IncludeFillets = false;
                CreateAsContainer = true;
            }
            /// <summary>
            /// Uses the same defaults as the parameterless constructor, except that the curve
            /// approximation is built from the given document.
            /// </summary>
            public ConfigRebarCreationItem(Document rvtDoc)
            {
                CurveApproximation = new CurveAppPrecision.CurveAppPrecisionItem(rvtDoc);
                IncludeFillets = false;
                CreateAsContainer = true;
            }
            public ConfigRebarCreationItem(ConfigRebarCreationItem other)
            {
                this.CurveApproximation = other.CurveApproximation;
                this.IncludeFillets = other.IncludeFillets;
                this.CreateAsContainer = other.CreateAsContainer;
            }
        }
        private ConfigRebarCreationItem m_data;
        private const RevitAddin c_addin = RevitAddin.Rebar;
        public ConfigRebarCreationWindow(ConfigRebarCreationItem data = null)
        {
            initializeApplyingCulture(c_addin);
            // A null argument falls back to defaults built without a document.
            m_data = data ?? new ConfigRebarCreationItem();

            DataContext = m_data;
            // This must come after initializeApplyingCulture, because curveSettings only exists
            // once InitializeComponent has run.
            curveSettings.setData(m_data.CurveApproximation);

            var img = GetEmbeddedPng(GetType().Assembly, "BrareRio.Images.brarerio_16.png");
            Icon = img;
        }

        /// <summary>
        /// Switches the thread's UI culture to the add-in's override, or keeps it when there is
        /// none. It then sets Language so WPF formats bound values in that culture and loads the
        /// XAML resources under it. Finally it restores the original culture so the rest of the
        /// host thread is unaffected.
        /// </summary>
        private void initializeApplyingCulture(RevitAddin addin = c_addin)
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
            IsClosed = true;
        }
        /// <summary>
        /// Returns the instance bound as DataContext, so it holds whatever the controls wrote into
        /// it.
        /// </summary>
        public ConfigRebarCreationItem getData() { return m_data; }
        private void OnButtonOKClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it, so no explicit
            // Close is needed.
            DialogResult = true;
        }

        private void OnButtonCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
