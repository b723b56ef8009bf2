using System.Windows;
using System.Windows.Controls;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Interaction logic for OffsetsControl.xaml
    /// </summary>
    public partial class OffsetsControl : UserControl
    {
        private LinearOffsetsData m_data;
        public LinearOffsetsData Data
        {
            get { return m_data; }
            set
            {
                m_data = value;
                this.DataContext = m_data;
            }
        }

        public OffsetsControl()
        {
            InitializeComponent();

            // The default constructor binds to its own new data; setting Data later replaces the
            // DataContext so the text boxes follow the new object.
            m_data = new LinearOffsetsData();
            this.DataContext = m_data;

            this.OffsetsContainer.Header = InfraResources.Instance.Provider.GetString("SIX_GIRDER_SYSTEM_OFFSSETS");
        }

        public OffsetsControl(LinearOffsetsData source)
        {
            InitializeComponent();

            // The given object is bound as it is, so edits in the control write straight into the
            // caller's instance.
            m_data = source;
            this.DataContext = m_data;
            this.OffsetsContainer.Header = InfraResources.Instance.Provider.GetString("SIX_GIRDER_SYSTEM_OFFSSETS");
        }
    }

    /// <summary>
    /// Uses the base offsetcontrol to create a version without y and z on the start and end Offsets, since they would not be used for edges
    /// </summary>
    public class EdgeOffsetsControl : OffsetsControl
    {

        /// <summary>
        /// Only the X rows stay visible; Y and Z still exist in the bound data and keep whatever
        /// values they hold.
        /// </summary>
        public EdgeOffsetsControl() : base()
        {
            this.OffsetsContainer.Header = InfraResources.Instance.Provider.GetString("SIX_GIRDER_SYSTEM_EDGE_OFFSSETS");
            this.StartY.Visibility = System.Windows.Visibility.Collapsed;
            this.StartZ.Visibility = System.Windows.Visibility.Collapsed;

            this.EndY.Visibility = System.Windows.Visibility.Collapsed;
            this.EndZ.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
