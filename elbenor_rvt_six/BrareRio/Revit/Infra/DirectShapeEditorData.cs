using System;

namespace BrareRio.Revit.Infra
{
  /// <summary>
  /// Kept in the direct shape editor document: the shape of the model document it edits.
  /// </summary>
  [Serializable]
  internal class DirectShapeEditorData : GeometryEditorData
  {
    public static readonly string Sof_Key = "BRARERIO_DIRECTSHAPE_EDITOR_DATA";

    /// <summary>
    /// UniqueId of the DirectShape in the model document.
    /// </summary>
    public string DirectShapeId;
  }
}
