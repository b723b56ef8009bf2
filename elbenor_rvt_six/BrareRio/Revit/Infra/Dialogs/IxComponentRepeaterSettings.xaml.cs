/*
 * A WPF control for repeater settings; setting Data rebinds the DataContext and hands its
 * stationing data to the StationingLayout child.
 */
using System.Windows.Controls;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Interaction logic for IxComponentRepeaterSettings.xaml
    /// </summary>
    public partial class IxComponentRepeaterSettings : UserControl
    {
        private ComponentRepeaterData m_data;

        public ComponentRepeaterData Data
        {
            get => m_data;
            set
            {
                m_data = value;
                DataContext = m_data;
                // Dereferences m_data, so Data must not be set to null.
                StationingLayout.Data = m_data.StationingtData;
            }
        }

        public IxComponentRepeaterSettings()
        {
            InitializeComponent();
            m_data = new ComponentRepeaterData(null);
            DataContext = m_data;
        }
    }
}
