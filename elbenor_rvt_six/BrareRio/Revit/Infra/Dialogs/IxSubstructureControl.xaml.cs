using System.Windows.Controls;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Interaction logic for IxSubstructureControl.xaml: the settings of the substructure creator.
  /// </summary>
  public partial class IxSubstructureControl : UserControl
  {
    private SubstructureCreatorData m_data;

    /// <summary>
    /// Setting Data also resets the DataContext, so bindings follow the new object.
    /// </summary>
    public SubstructureCreatorData Data
    {
      get { return m_data; }
      set { m_data = value; DataContext = m_data; }
    }

    public IxSubstructureControl()
    {
      InitializeComponent();
      m_data = new SubstructureCreatorData();
      DataContext = m_data;
    }
  }
}
