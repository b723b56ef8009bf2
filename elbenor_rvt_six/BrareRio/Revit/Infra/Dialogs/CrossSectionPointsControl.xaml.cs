using System.Windows.Controls;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Interaction logic for CrossSectionPointsControl.xaml: the cross section points of the elevation points creator.
  /// </summary>
  public partial class CrossSectionPointsControl : UserControl
  {
    private ElevationPointsData m_data;

    /// <summary>
    /// Setting Data also resets the DataContext, so bindings follow the new object.
    /// </summary>
    public ElevationPointsData Data
    {
      get { return m_data; }
      set { m_data = value; DataContext = m_data; }
    }

    public CrossSectionPointsControl()
    {
      InitializeComponent();
      m_data = new ElevationPointsData();
      DataContext = m_data;
    }
  }
}
