namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// One row of the elevation points table, wrapping a point of the cross section: a node of the
  /// profile's section by its index, its name and whether it is marked.
  /// </summary>
  public class CrossSectionPointsTableContent : TableDataBase<CrossSectionPoint>
  {
    public CrossSectionPointsTableContent() : base()
    {
    }

    [PropertyContext(Index = 0, IsEnabled = false, Id = "SIX_CROSSSECTION_POINT_ID")]
    public int Id
    {
      get { return m_raw.Id; }
      set
      {
        m_raw.Id = value;
        OnPropertyChanged(nameof(Id));
      }
    }

    [PropertyContext(Index = 1, Id = "SIX_CROSSSECTION_POINT_NAME")]
    public string Name
    {
      get { return m_raw.Name; }
      set
      {
        m_raw.Name = value;
        OnPropertyChanged(nameof(Name));
      }
    }

    [PropertyContext(Index = 2, Id = "SIX_CROSSSECTION_POINT_ISACTIVE")]
    public bool Active
    {
      get { return m_raw.Active; }
      set
      {
        m_raw.Active = value;
        OnPropertyChanged(nameof(Active));
      }
    }
  }
}
