using System.Windows.Controls;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// A label and a combo box choosing one of the families of its data.
    /// </summary>
    public partial class FamilySelectionComboBox : UserControl
    {
        private FamilySelectionData m_data;

        public FamilySelectionData Data
        {
            get { return m_data; }
            set
            {
                m_data = value;
                DataContext = m_data;
            }
        }

        public FamilySelectionComboBox()
        {
            InitializeComponent();
        }
    }
}
