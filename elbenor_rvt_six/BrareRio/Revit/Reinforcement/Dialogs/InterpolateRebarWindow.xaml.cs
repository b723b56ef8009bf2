/*
 * Dialog for rebar interpolation that hosts a layout control and a transversal-rebar control and
 * gathers their settings into one InterpolateRebarItem used as DataContext. Without an incoming
 * item, the settings are read from the controls' current state. With one, its values are pushed
 * into the controls and the item itself becomes the window's data. Passing a rebar element sets up
 * the transversal control from it and, for fresh data, switches the transversal layout to maximum
 * spacing. getData returns the item, and IsClosed tells the caller the window has closed.
 */
using Autodesk.Revit.DB;

using BrareRio.DBUtils;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Autodesk.Revit.UI;

namespace BrareRio.Revit.Reinforcement.Dialogs
{
    /// <summary>
    /// Interaction logic for InterpolateRebarWindow.xaml
    /// </summary>
    public partial class InterpolateRebarWindow : Window
    {
        /// <summary>
        /// Serializable bundle of interpolation settings; the segment map is not serialized and
        /// reads back as an empty dictionary after deserialization.
        /// </summary>
        [Serializable]
        public class InterpolateRebarItem
        {
            public static readonly String Sof_Key = "BRARERIO_RCD_INTERPOLATEREBARITEM";

            public RebarLayoutProperties.RebarLayoutItem Layout { get; set; }
            public RebarLayoutProperties.RebarLayoutItem LayoutTransversal { get; set; }
            public RebarBasicProperties.RebarBasicPropertiesItem PropsTransversal { get; set; }

            public bool CreateTransRfc { get; set; }
            public bool CreatParallelRfc { get; set; }
            public bool Orthogonal2Path { get; set; }

            /// <summary>
            /// Public backing field; the property getter replaces null with a new empty dictionary.
            /// </summary>
            [NonSerialized]
            public Dictionary<int, Curve> m_TransSegmentsIdx;
            public Dictionary<int, Curve> TransSegmentsIdx
            {
                get
                {
                    if (null == m_TransSegmentsIdx)
                    {
                        m_TransSegmentsIdx = new Dictionary<int, Curve>();
                    }
                    return m_TransSegmentsIdx;
                }
                set
                {
                    m_TransSegmentsIdx = value;
                }
            }
            

            /// <summary>
            /// PropsTransversal stays null here; the second constructor is the one that fills it.
            /// </summary>
            public InterpolateRebarItem()
            {
                this.Layout = new RebarLayoutProperties.RebarLayoutItem();
                this.LayoutTransversal = new RebarLayoutProperties.RebarLayoutItem();
                this.CreateTransRfc = false;
                this.CreatParallelRfc = true;
                this.Orthogonal2Path = false;
            }
            /// <summary>
            /// Without trans, a default transversal item supplies the basic properties, layout and
            /// segment map; the three flags get the same defaults as the other constructor.
            /// </summary>
            public InterpolateRebarItem(RebarLayoutProperties.RebarLayoutItem layout, TransRebarProperties.TransRebarPropertiesItem trans = null)
            {
                this.Layout = layout;
                this.CreateTransRfc = false;
                this.CreatParallelRfc = true;
                this.Orthogonal2Path = false;

                TransRebarProperties.TransRebarPropertiesItem trans_data = trans ?? new TransRebarProperties.TransRebarPropertiesItem();

                this.PropsTransversal = trans_data.BasicProperties;
                this.LayoutTransversal = trans_data.Layout;
                this.TransSegmentsIdx = trans_data.TransSegmentsIdx;
            }
        }

        private InterpolateRebarItem m_data;

        public bool IsClosed { get; set; }

        // revit
        private UIDocument m_UIDocument;
        private Document m_revitDocument;

        private const BrareRio.ResourceProvider.RevitAddin c_addin = BrareRio.ResourceProvider.RevitAddin.BrareRio_RebarInterpolation;

        private IRebarElement m_rebar;

        public InterpolateRebarWindow(UIDocument uiDoc, IRebarElement tElem = null, InterpolateRebarItem data = null)
        {
            m_UIDocument = uiDoc;
            m_revitDocument = uiDoc.Document;

            this.IsClosed = false;

            // Must come before any use of the child controls, because it calls
            // InitializeComponent, which creates LayoutProperties and TransRebarProperties.
            initializeApplyingCulture(BrareRio.ResourceProvider.RevitAddin.BrareRio_RebarInterpolation);


            if (null != tElem)
            {
                // The window's Hide method is handed to the control together with the element.
                this.TransRebarProperties.initTransRebarProperties(tElem, Hide);
            }

            if (null == data)
            {// get stable updated infos
                // Builds the item from what the two controls hold at this point.
                m_data = new InterpolateRebarItem(
                    this.LayoutProperties.getData(), this.TransRebarProperties.getData());
            }
            else
            {// get stable infos
                // Incoming values are pushed into the controls, and the caller's item itself is
                // kept as the window data.
                this.LayoutProperties.setData(data.Layout);

                TransRebarProperties.TransRebarPropertiesItem trans_data = new TransRebarProperties.TransRebarPropertiesItem();
                trans_data.BasicProperties = data.PropsTransversal;
                trans_data.Layout = data.LayoutTransversal;
                trans_data.TransSegmentsIdx = data.TransSegmentsIdx;

                this.TransRebarProperties.setData(trans_data);

                m_data = data;
            }

            this.DataContext = m_data;


            if (null != tElem)
            {
                m_rebar = tElem;

                if (null == data)
                {
                    // Applied only to fresh data, so a rule in a caller's item is kept.
                    m_data.LayoutTransversal.SelectedLayoutRule = Autodesk.Revit.DB.SpacingRuleLayout.MaximumSpacing;
                }
            }


            System.Windows.Media.ImageSource source = ResourceHelper.GetEmbeddedPng(GetType().Assembly, "BrareRio.Images.brarerio_16.png");
            Icon = source;
        }

        /// <summary>
        /// Switches the thread's UI culture to the add-in's override, if any, so
        /// InitializeComponent builds the controls under it; Language is set for the window, and
        /// the old culture is restored afterward.
        /// </summary>
        private void initializeApplyingCulture(BrareRio.ResourceProvider.RevitAddin addin = BrareRio.ResourceProvider.RevitAddin.BrareRio_RebarInterpolation)
        {
            // set culture info
            System.Globalization.CultureInfo currentUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            System.Globalization.CultureInfo toCulture = ResourceProvider.getOverrideCulture(addin) ?? currentUICulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = toCulture;
            var xmlLanguage = System.Windows.Markup.XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentUICulture.IetfLanguageTag);
            this.Language = xmlLanguage;

            // init component
            InitializeComponent();

            // reset
            System.Threading.Thread.CurrentThread.CurrentUICulture = currentUICulture;
        }

        private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Set on any close, including from the title bar, so the caller can tell the window is
            // gone.
            this.IsClosed = true;
        }

        public InterpolateRebarItem getData()
        {
            return m_data;
        }

        private void OnButtonOKClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog also closes it.
            DialogResult = true;
        }

        private void OnButtonCancelClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // WPF throws InvalidOperationException here when the window was not opened with
                // ShowDialog.
                DialogResult = false;
            }
            catch (InvalidOperationException)
            {
                // Not shown as a dialog; Close below ends the window.
            }
            Close();
            return;
        }

    }
}
