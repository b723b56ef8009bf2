using System.Collections.Generic;
using brarerio.model.bridge;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Component creation data of the girder system creator: the girder reference family with its
  /// offsets, and the spans of the system.
  /// </summary>
  public class GirderSystemCreatorData : ComponentCreatorData
  {
    public IxGirderSpansData SpansData { get; set; } = new IxGirderSpansData();

    /// <summary>
    /// Keyed by girder system id; the span preview shares this instance.
    /// </summary>
    public Dictionary<string, GirderSystemReferences> GirderReferences { get; set; } = new Dictionary<string, GirderSystemReferences>();

    public LinearOffsetsData Offsets { get; set; } = new LinearOffsetsData();

    public ParametrizationMode ParameterizationMode { get; set; } = ParametrizationMode.HorizontalProjection;

    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// The span preview reads the references and the current cross section mode of this data.
    /// </summary>
    internal GirderSystemCreatorData(Autodesk.Revit.DB.Document doc = null) : base(doc)
    {
      SpansData.ModelPreview.GirderReferences = GirderReferences;
      SpansData.ModelPreview.GetDeformationMode = () => Deformation;
    }

    /// <summary>
    /// Builds the girder system definition. SelectedFamily must be set; a missing material becomes
    /// the invalid element id.
    /// </summary>
    public GirderSystemDefinition RawData()
    {
      var parameters = new List<SectionParameter>();
      foreach (var item in ComponentData.Content)
        parameters.Add(item.RawData());

      return new GirderSystemDefinition()
      {
        Segment = new BridgeSegment
        {
          Axis = Axis,
          Parameters = parameters,
          start_placement = StartPlacement,
          end_placement = EndPlacement
        },
        MaxDistance = MaxInterpolationValue,
        UseMaxDistance = HasMaxInterpolationDist,
        Id = Id,
        ProfileName = SelectedFamily.FamilyName,
        SymbolName = SelectedFamily.Name,
        SymbolId = SelectedFamily.Id.IntegerValue,
        VerticalSections = VerticalSections,
        SelfIntersections = CheckSelfIntersections,
        LinearInterpolation = LinearInterpolation,
        SectionOnDiscontinuities = SectionOnDiscontinuities,
        IgnorePlacementLocations = IgnorePlacementLocations,
        CrossSectionMode = Deformation,
        MaterialId = SelectedMaterial?.Id.IntegerValue ?? Autodesk.Revit.DB.ElementId.InvalidElementId.IntegerValue,
        Locations = SpansData.RawLocations(),
        ParameterizationMode = ParameterizationMode,
        Offsets = Offsets,
        Spans = SpansData.RawSpans(),
        Name = Name
      };
    }
  }
}
