/*
 * Shares one CrossBeamData between the control's DataContext, FamilyBox and LayoutProperties, so
 * all three edit the same object; the constructor binds a default instance to DataContext only.
 */
using BrareRio.Revit.Reinforcement.Dialogs;
using System.Windows;
using System.Windows.Controls;
using BrareRio.Revit;

namespace BrareRio.Revit.Infra.Dialogs {
    /// <summary>
    /// Interaktionslogik für CrossBeamControl.xaml
    /// </summary>
    public partial class CrossBeamControl : System.Windows.Controls.UserControl {

        /******************************************************************************/

        CrossBeamData m_data = null;

        public CrossBeamData Data {
            
            get { return m_data; }
            
            set { 
                m_data = value; 
                DataContext = m_data;
                FamilyBox.Data = m_data;
                // LayoutProperties gets only the Layout part of the data, while FamilyBox gets the
                // whole object.
                LayoutProperties.setData(m_data.Layout);
            }
        }

        public CrossBeamControl(): base() {
            InitializeComponent();
            m_data = new CrossBeamData();
            DataContext = m_data;
        }
    }
}
