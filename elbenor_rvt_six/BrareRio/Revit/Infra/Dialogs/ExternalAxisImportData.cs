namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// What every axis import dialog hands on to its reader: whether an existing axis may and shall
  /// be updated, and the coordinate system the imported points are given in.
  /// </summary>
  public class ExternalAxisImportData : DataNotifyPropertyBase
  {
    bool m_CanUpdate;
    public bool CanUpdate
    {
      get { return m_CanUpdate; }
      set { m_CanUpdate = value; OnPropertyChanged(); }
    }

    bool m_UpdateExisting;
    public bool UpdateExisting
    {
      get { return m_UpdateExisting; }
      set { m_UpdateExisting = value; OnPropertyChanged(); }
    }

    AlignmentPosition m_SelectedPosition;
    public AlignmentPosition SelectedPosition
    {
      get { return m_SelectedPosition; }
      set { m_SelectedPosition = value; OnPropertyChanged(); }
    }
  }
}
