namespace BrareRio.Analysis.Import
{
  /// <summary>
  /// A placement of an axis as the analysis database holds it: its id and its station (in metres).
  /// </summary>
  public class CdbPlacement
  {
    public string Id { get; set; }

    public double Station { get; set; }
  }
}
