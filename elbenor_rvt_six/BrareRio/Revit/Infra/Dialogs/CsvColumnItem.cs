namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// One column of the csv preview and the coordinate it holds, as the user maps it.
  /// </summary>
  public class CsvColumnItem
  {
    public string Name { get; set; }

    public CsvReader.ColumnMap Map { get; set; }
  }
}
