/*
 * Dialog window that binds a new ConstrainedAxisData, loaded from the given source, as both its
 * DataContext and AxisItem's data, and flags when it has closed.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrareRio.Revit.Infra.Dialogs
{
    public partial class ConstrainedAxisWindow : InfraWindowBase
    {
        private ConstrainedAxisData m_data;

        public ConstrainedAxisData Data
        {
            get => m_data;
            set
            {
                m_data      = value;
                DataContext = m_data;

                // Set even the item received
                AxisItem.Data = m_data;
            }
        }


        public bool IsClosed { get; protected set; }


        public ConstrainedAxisWindow(ConstrainedAxisData source)
        {
            m_data = new ConstrainedAxisData();
            m_data.load(source);

            Initialize();
            // Assigned after Initialize, since the setter writes to AxisItem.
            Data = m_data;

            // IsClosed becomes true once the window's Closed event fires.
            Closed += (s, a) => { IsClosed = true; };
        }

        protected override void DelegateInitializeComponent()
        {
            InitializeComponent();
        }
    }
}
