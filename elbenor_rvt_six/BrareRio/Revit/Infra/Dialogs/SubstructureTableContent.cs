using Autodesk.Revit.DB;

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

    /// <summary>
    /// The unit Value is shown and read in; set it before Value is used.
    /// </summary>
    public UnitType UnitType;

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

    /// <summary>
    /// The value in internal units is kept in the row's parameter, shown in the document's units.
    /// </summary>
    [PropertyContext(Index = 1, Id = "SIX_FAMILY_PARAMETER_TABLE_VALUE")]
    public string Value
    {
      get { return getValue(m_raw.Value, UnitType); }
      set
      {
        setValue(value, ref m_raw.Value, UnitType);
        OnPropertyChanged(nameof(Value));
      }
    }
  }
}
