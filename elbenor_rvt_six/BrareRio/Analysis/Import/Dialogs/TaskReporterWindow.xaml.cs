using static BrareRio.Analysis.Import.ProcessManager;
using static BrareRio.Analysis.Import.Dialogs.ProgressMonitor;
using static BrareRio.ResourceProvider;
using BrareRio.Revit.Infra;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
/// <summary>
/// Window to show a progress bar on given task
/// </summary>
namespace BrareRio.Analysis.Import.Dialogs
{
    /// <summary>
    /// Interaction logic for TaskReporterWindow.xaml
    /// </summary>
    public partial class  TaskReporterWindow : Window
    {
        /// <summary>
        /// Replaced in full by the Data setter, which also rebinds the window and the monitor to
        /// the new item.
        /// </summary>
        TaskReporterItem m_data = null;
        /// <summary>
        /// A null queue lists every TaskType value; otherwise only the queued tasks are shown, in
        /// queue order.
        /// </summary>
        public TaskReporterWindow(Queue<TaskType> tasks = null)
        {
            initializeApplyingCulture();
            // reporter data
            m_data = new TaskReporterItem();
            // Raised by setDone from whichever thread finishes the work, so the close is
            // marshalled onto the window's dispatcher.
            m_data.OnTasksDone += ()=> 
            {
                // Skipped once the window has closed, so setDone after a close by [X] or OK does
                // not try to close it again.
                if (!m_data.IsClosed)
                {
                    this.Dispatcher.BeginInvoke(new Action(Close));
                }
            };
            // progress window
            m_data.ProgressData = getMonitoringData(tasks);
            this.DataContext = m_data;
            this.monitor.Data = m_data.ProgressData;
        }

        /// <summary>
        /// InitializeComponent must run while the override culture is set so the XAML resources
        /// load in that language; the thread culture is restored afterwards.
        /// </summary>
        private void initializeApplyingCulture(RevitAddin addin = RevitAddin.SIX)
        {
            var currentThreadCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            var overrideCulture = getOverrideCulture(addin);
            // With no override culture the thread keeps its current culture.
            System.Threading.Thread.CurrentThread.CurrentUICulture = overrideCulture ?? currentThreadCulture;
            var language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentUICulture.IetfLanguageTag);
            this.Language = language;
            InitializeComponent();
            System.Threading.Thread.CurrentThread.CurrentUICulture = currentThreadCulture;
        }

        public TaskReporterItem Data
        {
            get
            {
                return m_data;
            }
            // Expects a non-null item: ProgressData is read straight away. The OnTasksDone handler
            // from the constructor stays on the old item.
            set
            {
                m_data = value;
                this.DataContext = m_data;
                this.monitor.Data = m_data.ProgressData;
            }
        }

        /// <summary>
        /// Gets ahead of time all the task that will be done by the progress monitor task
        /// </summary>
        /// <returns></returns>
        private ProgressMonitorData<TaskType> getMonitoringData(Queue<TaskType> tasks)
        {
            var result = new ProgressMonitorData<TaskType>("Import Task", "Status");
            result.Items = new ObservableCollection<ReportItem<TaskType>>();
            // Enum.GetValues returns the values sorted by their numeric value.
            var allIds = tasks==null? Enum.GetValues(typeof(TaskType)) : tasks.ToArray();
            foreach (TaskType id in allIds)
            {
                result.Items.Add(new ReportItem<TaskType>(new TaskIdentifier<TaskType>(id, id.ToString())));
            }
            return result;
        }

        private void OnLoadedClick(object sender, RoutedEventArgs e)
        {
            // Moves from NotAssigned to Waiting once the window is shown, which still leaves Abort
            // and OK disabled until work starts.
            m_data.Status = ComputationStatus.Waiting;
        }

        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // Completed and Failed stay as they are; closing in any other state counts as an
            // abort.
            if (m_data.Status!= ComputationStatus.Completed && 
                m_data.Status != ComputationStatus.Failed)
            {//aborted by [X]
                m_data.Status = ComputationStatus.Aborted;
            }
            // Set last so that code polling waitDone or setDone sees the final status before it
            // sees the window as closed.
            m_data.IsClosed = true;
        }

        public TaskReporterItem getReporter()
        {
            return m_data;
        }

        private void OnButtonOKClick(object sender, RoutedEventArgs e)
        {
            // Marks the run Completed unless it was aborted or failed, so anyone reading the
            // status after the close sees the final outcome.
            m_data.finish();
            Close();
        }

        private void OnButtonCancelClick(object sender, RoutedEventArgs e)
        {
            m_data.Status =  ComputationStatus.Failed;
            foreach (ReportItem<TaskType> item in m_data.ProgressData.Items)
            {
                // Packs the colour as B, G, R plus a zero high byte, giving 0x00RRGGBB as a
                // little-endian Int32.
                item.Color = BitConverter.ToInt32(new byte[] { Brushes.DarkRed.Color.B, Brushes.DarkRed.Color.G, Brushes.DarkRed.Color.R, 0 }, 0);
            }
        }

        private void OnButtonAbortClick(object sender, RoutedEventArgs e)
        {
            m_data.Status =  ComputationStatus.Aborted;
            foreach (ReportItem<TaskType> item in m_data.ProgressData.Items)
            {
                item.Color = BitConverter.ToInt32(new byte[] { Brushes.Goldenrod.Color.B, Brushes.Goldenrod.Color.G, Brushes.Goldenrod.Color.R, 0 }, 0);
            }
        }

        private void OnTextChanged(object sender, RoutedEventArgs e)
        {
            // Keeps the newest log line visible after each change to the output text.
            tb0?.ScrollToEnd();
        }

        private void OnExpanderCollapsed(object sender, RoutedEventArgs e)
        {
            // dont collapse this expander
            expOutput.IsExpanded = true;
        }

        /// <summary>
        /// Data for the task
        /// </summary>
        public class TaskReporterItem:INotifyPropertyChanged
        {
            // maximum lines kept for short history
            private const int c_maxLog = 100;
            /// <summary>
            /// event to handle when task status has changed
            /// </summary>
            /// <param name="current"></param>
            public delegate void StatusChanged(ComputationStatus current);
            /// <summary>
            /// all tasks are done event
            /// </summary>
            public delegate void TasksDone();
            /// <summary>
            /// event to notify when computation status has changed
            /// </summary>
            public event StatusChanged OnStatusChanged;
            public event TasksDone OnTasksDone;
            /// <summary>
            /// progress data with the tasks reported
            /// </summary>
            ProgressMonitorData<TaskType> m_progressData;
            /// <summary>
            /// Default title, used when the resource lookup finds no string.
            /// </summary>
            string c_title = "BrareRio: Task execution";

            /// <summary>
            /// current computation status
            /// </summary>
            ComputationStatus m_status;
            string m_title;
            Queue<string> m_output;
            public TaskReporterItem()
            {
                c_title = InfraResources.Instance.Provider.GetString("SIX_TASK_REPORTER_WINDOW_TITLE", c_title);
                Title = c_title;
                IsClosed = false;
                Status = ComputationStatus.NotAssigned;
            }
            /// <summary>
            /// The task data to be reporter
            /// </summary>
            public ProgressMonitorData<TaskType> ProgressData
            {
                get
                {
                    return m_progressData;
                }
                set
                {
                    m_progressData = value;
                    NotifyPropertyChanged("ProgressData");
                }
            }
            /// <summary>
            /// The current computation status for the processes
            /// </summary>
            public ComputationStatus Status
            {
                get
                {
                    return m_status;
                }
                set
                {
                    m_status = value;
                    if (OnStatusChanged != null)
                    {
                        OnStatusChanged(m_status);
                    }
                    NotifyPropertyChanged("Status");
                    NotifyPropertyChanged("AbortEnable");
                    NotifyPropertyChanged("OKEnable");
                    // Enum ToString adds the status name, e.g. "... Task execution Running..." or
                    // "... Completed!".
                    switch (m_status)
                    {// the title informs on the current situation for a better user experience
                        case ComputationStatus.Running:
                            Title = String.Format("{0} {1}...", c_title, m_status);
                            break;
                        case ComputationStatus.Failed:
                        case ComputationStatus.Aborted:
                        case ComputationStatus.Completed:
                            Title = String.Format("{0} {1}!", c_title, m_status);
                            break;
                        default:
                            Title = c_title;
                            break;
                    }
                }
            }
            /// <summary>
            /// Returns true if abort button is enable
            /// </summary>
            public bool AbortEnable
            {
                get
                {
                    // Abort is only possible while the work is running.
                    return Status == ComputationStatus.Running;
                }
            }
            /// <summary>
            /// Returns true if OK button is enable
            /// </summary>
            public bool OKEnable
            {
                get
                {
                    // OK is offered only in a final state.
                    return Status == ComputationStatus.Completed||
                           Status == ComputationStatus.Aborted ||
                           Status == ComputationStatus.Failed;
                }
            }
            /// <summary>
            /// Informs on the title of the window
            /// </summary>
            public string Title
            {
                get
                {
                    return m_title;
                }
                set
                {
                    m_title = value;
                    NotifyPropertyChanged("Title");
                }
            }
            /// <summary>
            /// message to be shown on a exception
            /// </summary>
            public string Output
            {
                get
                {
                    if (m_output != null && m_output.Any())
                    {
                        return string.Join(Environment.NewLine,m_output);
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                // Each assignment adds one line, not a whole new text. At most c_maxLog (100)
                // lines are kept, and the oldest is dropped first. A null or empty value drops
                // nothing and adds nothing, but still refreshes the binding.
                set
                {
                    if (m_output == null)
                    {
                        m_output = new Queue<string>();
                    }
                    // Trimming happens before the enqueue, so after adding one line the count is
                    // at most 100.
                    while (m_output.Count >= c_maxLog)
                    {
                        m_output.Dequeue();
                    }
                    if (!string.IsNullOrEmpty(value))
                    {
                        m_output.Enqueue(value);
                    }
                    NotifyPropertyChanged("Output");
                }
            }
            /// <summary>
            /// if window is closed
            /// </summary>
            public bool IsClosed { get; set; }
            /// <summary>
            /// Procedure to set up the execution of current context
            /// </summary>
            public void start()
            {
                Status = ComputationStatus.Running;
            }

            /// <summary>
            /// Marks the tasks as completed unless aborted or failed
            /// </summary>
            public void finish()
            {
                // Aborted and Failed are never overwritten by a normal finish.
                if (Status != ComputationStatus.Aborted &&
                    Status != ComputationStatus.Failed)
                {
                    Status = ComputationStatus.Completed;
                }
            }
            /// <summary>
            /// Returns true while the window is not closed
            /// </summary>
            /// <returns></returns>
            public bool waitDone()
            {
                // allows next process
                return !IsClosed;
            }
            /// <summary>
            /// Fires OnTasksDone and reports whether the window is still open. The close happens
            /// later on the dispatcher, so this call usually returns true.
            /// </summary>
            public bool setDone()
            {
                if (OnTasksDone != null)
                {
                    OnTasksDone();
                }
                // allows next process
                return !IsClosed;
            }
            /// <summary>
            /// Event handler
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;
            // Create the OnPropertyChanged method to raise the event
            private void NotifyPropertyChanged(string info)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(info));
                }
            }
        }


    }
}
