using System.Windows.Controls;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Interaction logic for CsvImportControl.xaml: the settings of the csv axis import.
  /// </summary>
  public partial class CsvImportControl : UserControl
  {
    private CsvImportData m_data;

    /// <summary>
    /// Setting Data also resets the DataContext, so bindings follow the new object.
    /// </summary>
    public CsvImportData Data
    {
      get { return m_data; }
      set { m_data = value; DataContext = m_data; }
    }

    public CsvImportControl()
    {
      InitializeComponent();
      m_data = new CsvImportData();
      DataContext = m_data;
    }
  }
}
