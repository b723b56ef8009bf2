using System.Windows.Controls;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Interaction logic for IxStationingControl.xaml: the stationing of the elevation points creator.
  /// </summary>
  public partial class IxStationingControl : UserControl
  {
    private IxViewCreatorData m_data;

    /// <summary>
    /// Setting Data also resets the DataContext, so bindings follow the new object.
    /// </summary>
    public IxViewCreatorData Data
    {
      get { return m_data; }
      set { m_data = value; DataContext = m_data; }
    }

    public IxStationingControl()
    {
      InitializeComponent();
      m_data = new IxViewCreatorData();
      DataContext = m_data;
    }
  }
}
