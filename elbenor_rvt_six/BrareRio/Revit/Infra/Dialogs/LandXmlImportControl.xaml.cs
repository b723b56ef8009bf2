using System.Windows.Controls;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Interaction logic for LandXmlImportControl.xaml: the alignment and station range of the LandXML axis import.
  /// </summary>
  public partial class LandXmlImportControl : UserControl
  {
    private LandXmlImportData m_data;

    /// <summary>
    /// Setting Data also resets the DataContext, so bindings follow the new object.
    /// </summary>
    public LandXmlImportData Data
    {
      get { return m_data; }
      set { m_data = value; DataContext = m_data; }
    }

    public LandXmlImportControl()
    {
      InitializeComponent();
      PositionBox.ItemsSource = EnumNames.items<AlignmentPosition>();
      m_data = new LandXmlImportData();
      DataContext = m_data;
    }
  }
}
