using System;
using System.Collections.Generic;

namespace BrareRio.Revit.Infra
{
  /// <summary>
  /// Kept in the tendon editor document: which editor curve stands for which bar of which tendon.
  /// </summary>
  [Serializable]
  internal class TendonEditorData : GeometryEditorData
  {
    public static readonly string Sof_Key = "BRARERIO_TENDON_EDITOR_DATA";

    /// <summary>
    /// Keyed by the UniqueId of the tendon, then by bar position; the value is the UniqueId of the
    /// curve in the editor document.
    /// </summary>
    public Dictionary<string, Dictionary<int, string>> TendonCurveMap;
  }
}
