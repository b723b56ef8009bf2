/*
 * Hosts a component-array editor bound to one ComponentArrayCreatorData. The Data setter shares it
 * with the family child and hands the stationing child only its stationing part.
 */
using System.Windows;
using System.Windows.Controls;


namespace BrareRio.Revit.Infra.Dialogs {
    /// <summary>Interaction logic for IxComponentArrayControl.xaml</summary>
    public partial class IxComponentArrayControl : UserControl {
        ComponentArrayCreatorData m_data;

        public ComponentArrayCreatorData Data {
            get {
                return m_data;
            }
            set {
                m_data = value;
                DataContext = m_data;

              Fammily.Data = m_data;
              StationingLayout.Data = m_data.StationingtData;
            }
        }
        public IxComponentArrayControl() {
            InitializeComponent();
            // Placeholder data with no document, used until Data is assigned.
            m_data = new ComponentArrayCreatorData(null);
            DataContext = m_data;

        }
        /// <summary>
        /// Sets only this control's DataContext; the children get the data only when the Data
        /// property is assigned.
        /// </summary>
        public IxComponentArrayControl(ComponentArrayCreatorData dat)
        {
            InitializeComponent();
            m_data = dat;
            DataContext = m_data;

        }
    }
}
