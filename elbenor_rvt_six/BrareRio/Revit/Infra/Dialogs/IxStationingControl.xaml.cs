using System.Windows.Controls;
using brarerio.model.bridge;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Interaction logic for IxStationingControl.xaml: the stationing of the elevation points creator.
  /// </summary>
  public partial class IxStationingControl : UserControl
  {
    private IxViewCreatorData m_data;

    /// <summary>
    /// Setting Data also resets the DataContext, so bindings follow the new object; the placements
    /// and the layout shown are the ones it holds.
    /// </summary>
    public IxViewCreatorData Data
    {
      get { return m_data; }
      set
      {
        m_data = value;
        DataContext = m_data;
        PlacementOptions.setPlacements(m_data.PlacementIds);
        LayoutProperties.setData(m_data.Layout);
      }
    }

    public IxStationingControl()
    {
      InitializeComponent();
      OrientationBox.ItemsSource = EnumNames.items<PlacementOrientation>();
      Data = new IxViewCreatorData();
    }
  }
}
