/*
 * WPF user control that shows a TrussData object: its Data setter binds it as DataContext and
 * hands the same instance to FamilyBox.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Interaction logic for TrussControl.xaml
    /// </summary>
    public partial class TrussControl : UserControl
    {
        private TrussData m_data;

        public TrussData Data
        {
            get { return m_data; }
            set
            {
                m_data = value;
                DataContext = m_data;
                FamilyBox.Data = m_data;
            }
        }

        public TrussControl()
        {
            InitializeComponent();

            // Starts with an empty TrussData so the bindings have a source before Data is set.
            m_data = new TrussData();
            
            DataContext = m_data;
        }
    }
}
