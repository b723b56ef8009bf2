namespace BrareRio.Analysis.Export
{
  /// <summary>
  /// The kinds of structural elements of an analysis model that the import maps to Revit
  /// categories: beams and columns with or without eccentricity, truss and cable elements.
  /// </summary>
  public enum ElementType
  {
    Beam_NoEcc,
    Beam_Ecc,
    Column_NoEcc,
    Column_Ecc,
    Truss,
    Cable
  }
}
