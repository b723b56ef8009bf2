using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Preview data of a girder system: besides the axis hosts, the host of the girder curves and
  /// the girder references the spans are built on.
  /// </summary>
  public class GirderSystemInteractionData : ModelInteractionData
  {
    internal GirderSystemInteractionData() : base()
    {
    }

    public DirectShape Girders { get; set; }

    /// <summary>
    /// Keyed by girder system id.
    /// </summary>
    public Dictionary<string, GirderSystemReferences> GirderReferences { get; set; } = new Dictionary<string, GirderSystemReferences>();

    /// <summary>
    /// Gives the current cross section mode of the system the spans are drawn for.
    /// </summary>
    public Func<CrossSectionTransformationMode> GetDeformationMode { get; set; } = () => CrossSectionTransformationMode.Udeformed;

    /// <summary>
    /// The references of one girder system, or null when it has none.
    /// </summary>
    public GirderSystemReferences GetGirderReferences(string girderSystemId)
    {
      if (GirderReferences == null || girderSystemId == null)
        return null;
      return GirderReferences.TryGetValue(girderSystemId, out var references) ? references : null;
    }
  }
}
