/*
 * WPF control whose DataContext is an UnfoldedSectionData instance: either a new one, one passed
 * in, or one assigned later through Data, which rebinds it. Its select button hides the host
 * window and asks Revit for an element selection, then stores the result on the data object.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Interaction logic for UnfoldedSectionControl.xaml
    /// </summary>
    public partial class UnfoldedSectionControl : UserControl
    {
        #region Constructor

        public UnfoldedSectionControl()
        {
            InitializeComponent();
            // A fresh data object starts with ClipAllElements and IsAlignment set to true.
            m_data = new UnfoldedSectionData();
            DataContext = m_data;
        }

        public UnfoldedSectionControl(UnfoldedSectionData dat)
        {
            InitializeComponent();
            m_data = dat;
            DataContext = m_data;
        }

        #endregion Constructor

        #region Members

        private UnfoldedSectionData m_data;

        /// <summary>
        /// Replacing the data object must also reset DataContext, or bindings would keep showing
        /// the old instance.
        /// </summary>
        public UnfoldedSectionData Data
        {
            get => m_data;
            set
            {
                m_data = value;
                DataContext = m_data;
            }
        }

        private void OnButtonSelectClick(object _sender, RoutedEventArgs _e)
        {
            Window WIN = Window.GetWindow(this);
            WIN.Hide();

            // A null selection result is replaced by an empty list because the SelectedElements
            // setter projects its value into ids and would throw on null.
            m_data.SelectedElements = InfraExtension.SelectElements(
                BrareRio.Application.Instance.RevitUIDocument,
                InfraResources.Instance.Provider.GetString("SIX_UNFOLDEDSECTION_SELECT")) ?? new System.Collections.Generic.List<Autodesk.Revit.DB.Element>();
        }

        #endregion Members
    }
}
