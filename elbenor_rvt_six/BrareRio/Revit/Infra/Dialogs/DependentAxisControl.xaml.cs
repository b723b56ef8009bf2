using System.Windows.Controls;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Interaction logic for DependentAxisControl.xaml: the U and V offset tables of one dependent
  /// axis.
  /// </summary>
  public partial class DependentAxisControl : UserControl
  {
    private DependentAxisData m_data;

    /// <summary>
    /// Null shows no axis; otherwise each tab gets the table of its offset.
    /// </summary>
    public DependentAxisData Data
    {
      get { return m_data; }
      set
      {
        m_data = value;
        DataContext = m_data;
        if (m_data == null)
          return;
        IxVariablesDependentU.Data = m_data.VariableU.Parameters;
        IxVariablesDependentV.Data = m_data.VariableV.Parameters;
      }
    }

    public DependentAxisControl()
    {
      InitializeComponent();
    }
  }
}
