using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using brarerio.model.bridge;
using BrareRio.Analysis.Import.Dialogs;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// The spans of a girder system and the placements they run between.
  /// </summary>
  public class IxGirderSpansData : DataNotifyPropertyBase
  {
    private ComponentLocationData m_locations = new ComponentLocationData();
    private ObservableCollection<AlignmentOptions.PlacementItem> m_placementIds = new ObservableCollection<AlignmentOptions.PlacementItem>();
    private ObservableCollection<SpanItem> m_spans = new ObservableCollection<SpanItem>();

    internal IxGirderSpansData() : base()
    {
    }

    public Axis Axis { get; set; }

    /// <summary>
    /// Id of the girder system the spans belong to.
    /// </summary>
    public string SystemId { get; set; }

    public GirderSystemInteractionData ModelPreview { get; set; } = new GirderSystemInteractionData()
    {
      ViewMode = ModelInteractionData.Mode.Curve3D | ModelInteractionData.Mode.Placements
    };

    /// <summary>
    /// The placements of the axis; those marked for export bound the spans.
    /// </summary>
    public ObservableCollection<AlignmentOptions.PlacementItem> PlacementIds
    {
      get { return m_placementIds; }
      set { m_placementIds = value; OnPropertyChanged(); }
    }

    public ObservableCollection<SpanItem> Spans
    {
      get { return m_spans; }
      set { m_spans = value; OnPropertyChanged(); }
    }

    /// <summary>
    /// Takes the locations and spans of a stored system. Without stored spans, one span is laid
    /// between each two neighbouring placements marked for export, in station order.
    /// </summary>
    public void load(ComponentLocationData locations, List<SpanDefinition> spans)
    {
      m_locations = locations ?? new ComponentLocationData();
      PlacementIds = new ObservableCollection<AlignmentOptions.PlacementItem>(
        (m_locations.PlacementIds ?? new Dictionary<string, AlignmentOptions.PlacementItem>()).Values.OrderBy(it => it.Station));
      var definitions = spans != null && spans.Any() ? spans : defaultSpans();
      Spans = new ObservableCollection<SpanItem>(definitions.Select(sp => new SpanItem(sp)));
    }

    /// <summary>
    /// Lays the spans anew, in the collection held: one between each two neighbouring placements
    /// marked for export, in station order.
    /// </summary>
    public void layoutSpans()
    {
      Spans.Clear();
      defaultSpans().ForEach(sp => Spans.Add(new SpanItem(sp)));
    }

    public List<SpanDefinition> RawSpans()
    {
      return Spans.Select(sp => sp.RawData()).ToList();
    }

    /// <summary>
    /// The locations loaded, holding the placements marked for export keyed by their uid.
    /// </summary>
    public ComponentLocationData RawLocations()
    {
      var locations = new ComponentLocationData(m_locations) { Axis = Axis };
      locations.PlacementIds = PlacementIds.Where(it => it.Export).ToDictionary(it => it.Uid, it => it);
      return locations;
    }

    private List<SpanDefinition> defaultSpans()
    {
      var placements = PlacementIds.Where(it => it.Export).ToList();
      return placements.Zip(placements.Skip(1), (start, end) => new SpanDefinition()
      {
        AxisId = Axis?.uid ?? AxisModeler.InvalidId,
        AxisLabel = Axis != null ? InfraExtension.getAxisName(Axis) : string.Empty,
        GirderSystemId = SystemId ?? string.Empty,
        PlacementIdAtStart = new PlacementId(start),
        PlacementIdAtEnd = new PlacementId(end),
        StationAtStart = start.Station,
        StationAtEnd = end.Station
      }).ToList();
    }
  }
}
