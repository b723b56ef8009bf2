namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// One row of the elevation points table, wrapping a point of the cross section.
  /// </summary>
  public class CrossSectionPointsTableContent : TableDataBase<CrossSectionPoint>
  {
    public CrossSectionPointsTableContent() : base()
    {
    }
  }
}
