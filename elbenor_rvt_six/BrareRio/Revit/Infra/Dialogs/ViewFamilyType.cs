namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// One choice of the view template list; a null family type means that no view family type is
  /// preset.
  /// </summary>
  public class ViewFamilyType
  {
    public Autodesk.Revit.DB.ViewFamilyType FamilyType { get; set; }
  }
}
