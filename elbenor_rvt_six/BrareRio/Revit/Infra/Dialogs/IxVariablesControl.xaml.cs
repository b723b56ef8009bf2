using System.Windows.Controls;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Interaction logic for IxVariablesControl.xaml: the table of the current axis variable beside
  /// the model preview.
  /// </summary>
  public partial class IxVariablesControl : UserControl
  {
    private IxVariablesData m_data;

    /// <summary>
    /// The value must not be null. The table shows the current variable, when there is one.
    /// </summary>
    public IxVariablesData Data
    {
      get { return m_data; }
      set
      {
        m_data = value;
        DataContext = m_data;
        ModelView.Data = m_data.ModelPreview;
        var current = m_data.GetCurrentVariable();
        if (current != null)
          IxVariables.Data = current.Parameters;
      }
    }

    public IxVariablesControl()
    {
      InitializeComponent();
      m_data = new IxVariablesData();
      DataContext = m_data;
    }
  }
}
