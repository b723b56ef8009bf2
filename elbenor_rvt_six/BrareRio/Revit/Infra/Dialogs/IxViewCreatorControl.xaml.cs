using System.Windows.Controls;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Interaction logic for IxViewCreatorControl.xaml: the stationing of the view and grid creators.
  /// Derived controls hide the parts they do not offer.
  /// </summary>
  public partial class IxViewCreatorControl : UserControl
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

    public IxViewCreatorControl()
    {
      InitializeComponent();
      m_data = new IxViewCreatorData();
      DataContext = m_data;
    }
  }
}
