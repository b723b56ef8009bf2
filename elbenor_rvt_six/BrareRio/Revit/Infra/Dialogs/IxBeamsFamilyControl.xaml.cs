/*
 * Shows a BeamsSystemCreatorData and passes parts of it to its Family and Offsets child controls.
 * It starts with a model built from null so bindings have a target before Data is assigned.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Interaction logic for IxBeamsFamilyControl.xaml
    /// </summary>
    public partial class IxBeamsFamilyControl : UserControl
    {
        BeamsSystemCreatorData m_data;

        public BeamsSystemCreatorData Data
        {
            get => m_data;
            set
            {
                // The child controls receive data only through this setter, not in the
                // constructor.
                m_data = value;
                DataContext = m_data;

                Family.Data = m_data;
                Offsets.Data = m_data.Offsets;
            }
        }

        public IxBeamsFamilyControl()
        {
            InitializeComponent();

            m_data = new BeamsSystemCreatorData(null);
            DataContext = m_data;
        }
    }
}
