using System.Windows.Controls;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Interaction logic for EquationEditorControl.xaml: the equation of the equation editor.
  /// </summary>
  public partial class EquationEditorControl : UserControl
  {
    private EquationEditorData m_data;

    /// <summary>
    /// Setting Data also resets the DataContext, so bindings follow the new object.
    /// </summary>
    public EquationEditorData Data
    {
      get { return m_data; }
      set { m_data = value; DataContext = m_data; }
    }

    public EquationEditorControl()
    {
      InitializeComponent();
      m_data = new EquationEditorData();
      DataContext = m_data;
    }

    /// <summary>
    /// Checks the equation and records the result in its status: an equation needs an id.
    /// </summary>
    public static bool ValidateData(EquationEditorData data)
    {
      var isValid = !string.IsNullOrWhiteSpace(data.EquationId);
      data.Status = isValid ? EquationEditorData.EquationStatus.Valid : EquationEditorData.EquationStatus.Invalid;
      return isValid;
    }
  }
}
