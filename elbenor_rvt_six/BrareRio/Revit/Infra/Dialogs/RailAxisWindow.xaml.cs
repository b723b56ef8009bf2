using System;
using System.Windows;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Interaction logic for RailAxisWindow.xaml
    /// </summary>
    public partial class RailAxisWindow : InfraWindowBase
    {
        private RailAxisData m_data;

        public RailAxisData Data
        {
            get { return m_data; }
            // Keeps DataContext and RailItem on one object; RailItem only exists once
            // InitializeComponent has run.
            set
            {
                m_data = value;
                DataContext = m_data;
                RailItem.Data = m_data;
            }
        }

        /// <summary>
        /// When closed, this will be set as true
        /// </summary>
        public bool IsClosed
        {
            get;
            protected set;
        }

        /// <summary>
        /// The window edits its own RailAxisData, filled from source by load.
        /// </summary>
        public RailAxisWindow(RailAxisData source)
        {
            // Convert definition to my data
            m_data = new RailAxisData();
            m_data.load(source);

            // Initialization
            this.Initialize();

            // Set Data
            this.Data = m_data;

            // Stays true once Closed fires; nothing here resets it.
            this.Closed += delegate (object s, EventArgs a)
            {
                IsClosed = true;
            };
        }
        protected override void DelegateInitializeComponent()
        {
            InitializeComponent();
        }
    }
}
