/*
 * Hosts horizontal, vertical and placement editors together with a model preview, all fed from one
 * IxAlignmentData object that also serves as the binding DataContext. Assigning Data hands each
 * editor its part and redraws the preview.
 */
using System.Windows.Controls;
namespace BrareRio.Revit.Infra.Dialogs
{
    public partial class IxAlignmentControl : UserControl
    {
        private IxAlignmentData m_data;
        public IxAlignmentData Data
        {
            get { return m_data; }
            set {
                m_data = value;
                DataContext = m_data;
                // The value must not be null, because its members are read right after it is
                // stored.
                IxHorizontalAlignment.Data = m_data.Horizontal;
                IxVerticalAlignment.Data = m_data.Vertical;
                IxPlacements.Data = m_data.Placements;
                ModelView.Data = m_data.ModelPreview;
                // Redrawing comes last, so the preview sees the data already handed to every child
                // editor.
                ModelView.updateVisualization(m_data);
            }
        }

        public IxAlignmentControl()
        {
            InitializeComponent();
            m_data = new IxAlignmentData();
            DataContext = m_data;
        }

        public IxAlignmentControl(IxAlignmentData dat)
        {
            InitializeComponent();
            m_data = dat;
            DataContext = m_data;
      }
   }
}
