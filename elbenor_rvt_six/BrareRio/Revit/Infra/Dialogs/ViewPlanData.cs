using System.Collections.ObjectModel;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Settings of the plan view created for an axis: its view template and which annotations are
  /// created with it.
  /// </summary>
  public class ViewPlanData : DataNotifyPropertyBase
  {
    ViewFamilyType m_selectedTemplate;
    bool m_stationDetails;
    bool m_axisAnnotations;
    bool m_stationingIncrement = true;

    public ObservableCollection<ViewFamilyType> ViewTemplates { get; set; } = new ObservableCollection<ViewFamilyType>();

    public ViewFamilyType SelectedTemplate
    {
      get { return m_selectedTemplate; }
      set { m_selectedTemplate = value; OnPropertyChanged(); }
    }

    /// <summary>
    /// Creates the station details on the grids of the axis.
    /// </summary>
    public bool StationDetails
    {
      get { return m_stationDetails; }
      set { m_stationDetails = value; OnPropertyChanged(); }
    }

    /// <summary>
    /// Creates the annotations along the axis.
    /// </summary>
    public bool AxisAnnotations
    {
      get { return m_axisAnnotations; }
      set { m_axisAnnotations = value; OnPropertyChanged(); }
    }

    /// <summary>
    /// Stations are shown with the stationing increment of the axis.
    /// </summary>
    public bool StationingIncrement
    {
      get { return m_stationingIncrement; }
      set { m_stationingIncrement = value; OnPropertyChanged(); }
    }
  }
}
