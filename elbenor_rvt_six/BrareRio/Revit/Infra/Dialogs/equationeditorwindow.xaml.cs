/*
 * Equation editor dialog whose bindings and editor control share one data object; OK closes it
 * only once that data is valid.
 */
using System.Windows;

namespace BrareRio.Revit.Infra.Dialogs
{
  public partial class EquationEditorWindow : InfraWindowBase
  {
    private EquationEditorData m_data;

    public EquationEditorWindow(EquationEditorData source = null)
    {
      // Without a source, the dialog starts from fresh data whose equation id is "f(s)".
      m_data = source == null ? new EquationEditorData { EquationId = "f(s)" } : source;

      Initialize();

      DataContext = m_data;
      EquationEditor.Data = m_data;
    }

    protected override void DelegateInitializeComponent()
    {
      InitializeComponent();
    }

    protected override void OnButtonOKClick(object sender, RoutedEventArgs e)
    {
      // dont validate empty or valid data
      if (m_data == null ||
        m_data.Status == EquationEditorData.EquationStatus.Valid)
      {
        DialogResult = true;
        return;
      }
      // strict validation
      if (!EquationEditorControl.ValidateData(m_data))
      {
        // A failed check marks the data Invalid and leaves the dialog open for correction.
        m_data.Status = EquationEditorData.EquationStatus.Invalid;
        return;
      }
      // close dialog
      DialogResult = true;
    }

    /// <summary>
    /// Returns the same instance the dialog edited, including its status.
    /// </summary>
    public EquationEditorData getData()
    {
      return m_data;
    }
  }
}
