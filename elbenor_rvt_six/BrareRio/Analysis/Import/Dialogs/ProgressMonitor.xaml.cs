/*
 * WPF control that shows reported tasks under two column headers and is fed through its
 * DataContext.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace BrareRio.Analysis.Import.Dialogs
{
    /// <summary>
    /// Shows the progress of each reported task.
    /// </summary>
    public partial class ProgressMonitor : UserControl
    {
        /// <summary>
        /// The reported tasks with the two column headers.
        /// </summary>
        public class ProgressMonitorData<T>
        {
            public ProgressMonitorData(string taskHeader, string progressHeader)
            {
                TaskHeader = taskHeader;
                ProgressHeader = progressHeader;
                // Items starts as an empty observable collection, so rows added later raise change
                // notifications.
                Items = new ObservableCollection<ReportItem<T>>();
            }

            public string TaskHeader { get; }

            public string ProgressHeader { get; }

            public ObservableCollection<ReportItem<T>> Items { get; set; }
        }

        public ProgressMonitor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Typed as object so that a ProgressMonitorData of any task id type can be set; setting it
        /// replaces the DataContext that the bindings read.
        /// </summary>
        public object Data
        {
            get { return DataContext; }
            set { DataContext = value; }
        }
    }
}
