using System.ComponentModel;

namespace BrareRio.Analysis.Import.Dialogs
{
  /// <summary>
  /// ReportItem classtype for task report
  /// </summary>
  /// <typeparam name="T"></typeparam>
  public class ReportItem<T> : INotifyPropertyChanged
  {
    /// <summary>
    /// Task identifier
    /// </summary>
    public TaskIdentifier<T> Source { get; set; }

    private int m_progress;
    private const int c_col = 44021;
    private int m_color;

    /// <summary>
    /// Default constructor
    /// </summary>
    public ReportItem()
    {
      // The placeholder source uses default(T) and a null name.
      Source = new TaskIdentifier<T>(default(T), null);
      m_progress = 0;
      // The colour is set through the property, so listeners are notified of the initial value.
      Color = c_col;
    }

    /// <summary>
    /// Generic constructor for use elsewhere
    /// </summary>
    /// <param name="source"></param>
    public ReportItem(TaskIdentifier<T> source)
    {
      Source = source;
      m_progress = 0;
      Color = c_col;
    }

    /// <summary>
    /// Progress property get/set
    /// </summary>
    public int Progress
    {
      get { return m_progress; }
      set
      {
        m_progress = value;
        // The notification is raised even when the value is unchanged.
        NotifyPropertyChanged("Progress");
      }
    }
    /// <summary>
    /// Colour property get/set
    /// </summary>
    public int Color
    {
      get { return m_color; }
      set
      {
        m_color = value;
        NotifyPropertyChanged("Color");
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void NotifyPropertyChanged(string info)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
    }
  }
}
