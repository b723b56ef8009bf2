namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// The equation edited in the equation editor and the result of its last check.
  /// </summary>
  public class EquationEditorData : DataNotifyPropertyBase
  {
    /// <summary>
    /// NotValidated until a check has been run.
    /// </summary>
    public enum EquationStatus
    {
      NotValidated,
      Valid,
      Invalid
    }

    string m_equationId;
    EquationStatus m_status = EquationStatus.NotValidated;

    public string EquationId
    {
      get { return m_equationId; }
      set { m_equationId = value; m_status = EquationStatus.NotValidated; OnPropertyChanged(); OnPropertyChanged(nameof(Status)); }
    }

    public EquationStatus Status
    {
      get { return m_status; }
      set { m_status = value; OnPropertyChanged(); }
    }
  }
}
