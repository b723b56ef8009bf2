/*
 * Binds a mapping table to a user control for editing. The control owns or receives a
 * TendonMappingItem, makes it the DataContext, and hands the item's table to the
 * prestressSystemTable child, so both bindings see the same data.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace BrareRio.Analysis.Import.Dialogs
{
    /// <summary>
    /// Interaction logic for TendonMapping.xaml
    /// </summary>
    public partial class TendonMapping : UserControl
    {
        /// <summary>
        /// Holds one mapping table and raises PropertyChanged when the table is replaced.
        /// </summary>
        public class TendonMappingItem : INotifyPropertyChanged
        {
            /// <summary>
            /// data to update via binding tendons
            /// </summary>
            MappingTable.MappingTableData m_prestressSystemMappingData;

            public TendonMappingItem()
            {
                PrestressSystemMappingData = new MappingTable.MappingTableData("BrareRio", "Revit");
            }
            public TendonMappingItem(TendonMappingItem other)
            {
                // Takes the table from other, so other must not be null.
                PrestressSystemMappingData = other.PrestressSystemMappingData;
            }
            public MappingTable.MappingTableData PrestressSystemMappingData
            {
                get { return m_prestressSystemMappingData; }
                set
                {
                    m_prestressSystemMappingData = value;
                    // Raised on every assignment, even when the same table is set again.
                    NotifyPropertyChanged("PrestressSystemMappingData");
                }
            }
            public event PropertyChangedEventHandler PropertyChanged;

            // Create the OnPropertyChanged method to raise the event
            private void NotifyPropertyChanged(string info)
            {
                if(PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        TendonMappingItem m_data;
        public TendonMapping()
        {
            InitializeComponent();
            m_data = new TendonMappingItem();
            DataContext = m_data;
            // Copied once here, since the control does not subscribe to PropertyChanged. A later
            // replacement of PrestressSystemMappingData is not pushed to this table.
            prestressSystemTable.Data = m_data.PrestressSystemMappingData;
        }
        public TendonMapping(TendonMappingItem data)
        {
            InitializeComponent();
            // data must not be null, because it is dereferenced two lines below.
            m_data = data;
            DataContext = m_data;
            prestressSystemTable.Data = m_data.PrestressSystemMappingData;
        }
        /// <summary>
        /// provide data for dialog input
        /// </summary>
        public TendonMappingItem Data
        {
            get
            {
                return m_data;
            }
            set
            {
                // Repeats the constructor wiring so the DataContext and the table follow the new
                // item. A null value throws when the table is read.
                m_data = value;
                DataContext = m_data;
                prestressSystemTable.Data = m_data.PrestressSystemMappingData;
            }
        }
    }
}
