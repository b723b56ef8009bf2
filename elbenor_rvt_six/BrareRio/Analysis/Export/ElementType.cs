namespace BrareRio.Analysis.Export
{
  /// <summary>
  /// The kinds of structural elements of an analysis model that the import maps to Revit
  /// categories: beams and columns with or without eccentricity, truss and cable elements. Each is
  /// the value of its structural curve type, so a structural curve's type names its row.
  /// </summary>
  public enum ElementType
  {
    Beam_NoEcc = (int)(StructuralCurve.StructualType.Beam | StructuralCurve.StructualType.Centric),
    Beam_Ecc = (int)(StructuralCurve.StructualType.Beam | StructuralCurve.StructualType.Excentric),
    Column_NoEcc = (int)(StructuralCurve.StructualType.Column | StructuralCurve.StructualType.Centric),
    Column_Ecc = (int)(StructuralCurve.StructualType.Column | StructuralCurve.StructualType.Excentric),
    Truss = (int)StructuralCurve.StructualType.Truss,
    Cable = (int)StructuralCurve.StructualType.Cable
  }
}
