namespace BrareRio.Analysis.Import.Dialogs
{
  /// <summary>
  /// The source side of a mapping row: the number the source gives the item (a material number, an
  /// element type) and the name shown for it.
  /// </summary>
  public class MappingIdentifier
  {
    public MappingIdentifier(int id, string name)
    {
      Id = id;
      Name = name;
    }

    public int Id { get; }

    public string Name { get; }
  }
}
