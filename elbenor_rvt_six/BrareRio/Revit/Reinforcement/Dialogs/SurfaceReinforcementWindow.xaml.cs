/*
 * Shows the surface reinforcement dialog. The window holds two SurfaceReinforcementProperties
 * controls, one for the U direction and one for the V direction, over a SurfaceReinforcementItem
 * that also records whether each direction is created. It builds itself under an optional override
 * UI culture and pushes a given item's per-direction settings into the controls. On closing, it
 * copies the controls' settings back into the item, which the caller then reads with getData.
 */
using System;
using System.Xaml;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BrareRio.Revit.Dialogs;
using System.Threading;
using System.Globalization;

namespace BrareRio.Revit.Reinforcement.Dialogs
{
    /// <summary>
    /// Interaction logic for SurfaceReinforcementWindow.xaml
    /// </summary>
    public partial class SurfaceReinforcementWindow : Window
    {
        const ResourceProvider.RevitAddin c_addin = ResourceProvider.RevitAddin.Revit;
        private SurfaceReinforcementItem m_data;

        public SurfaceReinforcementWindow(SurfaceReinforcementItem data = null)
        {
            initializeApplyingCulture();

            // Without input a fresh item is made, and its default per-direction settings are
            // replaced on closing by the controls' own items.
            if (data == null)
            {
                m_data = new SurfaceReinforcementItem();
            }
            else
            {
                m_data = data;
                // The given per-direction objects are bound into the controls, so edits change the
                // caller's objects in place.
                this.surfPropertiesU.setData(m_data.PropertiesU);
                this.surfPropertiesV.setData(m_data.PropertiesV);
            }

            DataContext = m_data;

            ImageSource icon = ResourceHelper.GetEmbeddedPng(GetType().Assembly, "BrareRio.Images.brarerio_16.png");

            this.Icon = icon;

            // Rotation can be edited only in the U direction.
            surfPropertiesV.TextBox_Rotation.IsEnabled = false;
        }

        /// <summary>
        /// Switches the thread's UI culture to the add-in's override only while InitializeComponent
        /// runs, so the XAML loads in that culture, then restores the previous culture. Language is
        /// set so that WPF formats bound values with the override culture.
        /// </summary>
        private void initializeApplyingCulture(ResourceProvider.RevitAddin addin = c_addin)
        {
            // fetch the current culture
            CultureInfo current = Thread.CurrentThread.CurrentUICulture;
            // fetch the overriden culture (if any)
            CultureInfo overriden = ResourceProvider.getOverrideCulture(addin);
            if (overriden == null)
                overriden = current;
            // apply the overriden culture
            Thread.CurrentThread.CurrentUICulture = overriden;
            System.Windows.Markup.XmlLanguage xmlLanguage = System.Windows.Markup.XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentUICulture.IetfLanguageTag);
            Language = xmlLanguage;
            // as we are initializing the component we need to reset the current culture after initialization is done
            InitializeComponent();
            // restore the default thread culture
            Thread.CurrentThread.CurrentUICulture = current;
        }

        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // Runs on every close, including a cancelled one, so getData reflects the controls'
            // state either way.
            m_data.PropertiesU = surfPropertiesU.getProperties();
            m_data.PropertiesV = surfPropertiesV.getProperties();
        }

        public SurfaceReinforcementItem getData()
        {
            return m_data;
        }
        private void OnButtonOKClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and makes ShowDialog
            // return true.
            DialogResult = true;
        }

        [Serializable]
        public class SurfaceReinforcementItem
        {
            public SurfaceReinforcementItem()
            {
                CreateU = true;
                CreateV = true;
                PropertiesU = new SurfaceReinforcementProperties.SurfaceReinforcementPropertiesItem();
                PropertiesV = new SurfaceReinforcementProperties.SurfaceReinforcementPropertiesItem();
            }

            /// <summary>
            /// Copies the two flags but shares the two property objects rather than copying them.
            /// </summary>
            public SurfaceReinforcementItem(SurfaceReinforcementItem other)
            {
                CreateU = other.CreateU;
                CreateV = other.CreateV;
                PropertiesU = other.PropertiesU;
                PropertiesV = other.PropertiesV;
            }

            public bool CreateU { get; set; }
            public bool CreateV { get; set; }
            public SurfaceReinforcementProperties.SurfaceReinforcementPropertiesItem PropertiesU { get; set; }
            public SurfaceReinforcementProperties.SurfaceReinforcementPropertiesItem PropertiesV { get; set; }

            public static readonly string Sof_Key = "BRARERIO_RCD_SURFACEREINFORCEMENTIESITEM";
        }
    }
}
