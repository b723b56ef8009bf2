namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// One row of the substructure family parameter table, wrapping a named parameter value.
  /// </summary>
  public class SubstructureTableContent : TableDataBase<FamilyParameter>
  {
    public SubstructureTableContent() : base()
    {
    }

    [PropertyContext(Index = 0, IsEnabled = false, Id = "SIX_FAMILY_PARAMETER_TABLE_PARAMETER")]
    public string Parameter
    {
      get { return m_raw.Name; }
      set
      {
        m_raw.Name = value;
        OnPropertyChanged(nameof(Parameter));
      }
    }
  }
}
