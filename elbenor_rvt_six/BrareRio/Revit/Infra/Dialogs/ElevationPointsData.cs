/*
 * Holds the editable state of an elevation-points dialog and turns it into an
 * ElevationPointsCreatorData request. The constructor seeds an axis with an invalid uid, a segment
 * that shares that axis, an empty points table and stationing settings. Bound properties raise
 * change notifications so the view stays in sync. RawData then gathers the table rows, output
 * flags, chosen coordinate system and stationing options into one object, keeping only the
 * placements marked for export.
 */
using Autodesk.Revit.DB;
using brarerio.model.bridge;
using static BrareRio.Analysis.Import.Dialogs.AlignmentOptions;
using BrareRio.DB;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using DB=BrareRio.DB;

namespace BrareRio.Revit.Infra.Dialogs {
  public class ElevationPointsData : FamilyInteractionData {
    public static readonly string Sof_Key = "BRARERIO_COMPONENT_ELEVATIONPOINTS_DATA";

    public Axis Axis { get; set; }

    public SupplementaryAxisDefinition AxisAdditionalData { get; set; }

    public BridgeSegment Segment { get; set; }

    public SimpleTableData<CrossSectionPointsTableContent> ComponentData { get; set; }

    public IxViewCreatorData StationingtData { get; set; }

    public string Id { get; set; }

    private Autodesk.Revit.DB.Units m_units;

    private int m_selectedCoordinateSystemIndex;

    private bool m_sectionSketch;
    private bool m_elevationsTable;
    private bool m_axisElevation;
    private bool m_lateralOffsetTable;

    /// <summary>
    /// SelectedCoordinateSystem casts the stored index directly to the enum, so the index holds the
    /// enum's numeric value rather than a position looked up in this list.
    /// </summary>
    public ObservableCollection<DB.CoordinateSystemType> CoordinateSystemSource { get; set; } = new ObservableCollection<DB.CoordinateSystemType>() {
      DB.CoordinateSystemType.LongitudinalLateralGlobalHeight,
      DB.CoordinateSystemType.CenterOffsetNonSegment,
      DB.CoordinateSystemType.CenterOffsetSegment
    };

    internal ElevationPointsData() : base() {
      m_units = Application.Instance.RevitDocument.GetUnits();
      // Segment is given this same Axis object, so changes made to the axis's members are visible
      // through Segment as well.
      Axis = new Axis() { uid = AxisModeler.InvalidId };
      Segment = new BridgeSegment() { Axis = Axis, Parameters = new List<SectionParameter>() };
      ComponentData = new SimpleTableData<CrossSectionPointsTableContent>();
      StationingtData = new IxViewCreatorData() { RotationVisibility = Visibility.Collapsed };
      Id = string.Empty;

      // The rotation controls stay collapsed unless the registry check under this key reports
      // experimental mode.
      if (Registry.isExperimentalModeEnabled(@"Software\BrareRio\SiX")) {
        StationingtData.RotationVisibility = Visibility.Visible;
      }
    }

    public int SelectedCoordinateSystemIndex {
      get { return m_selectedCoordinateSystemIndex; }
      set {
        // This property and SelectedCoordinateSystem share the same field, but each setter raises
        // only its own name, so a binding on the other property gets no notification.
        m_selectedCoordinateSystemIndex = value;
        OnPropertyChanged("SelectedCoordinateSystemIndex");
      }
    }

    public DB.CoordinateSystemType SelectedCoordinateSystem {
      get { return (DB.CoordinateSystemType)m_selectedCoordinateSystemIndex; }
      set {
        m_selectedCoordinateSystemIndex = (int)value;
        OnPropertyChanged("SelectedCoordinateSystem");
      }
    }

    public bool SectionSketch {
      get { return m_sectionSketch; }
      set {
        m_sectionSketch = value;
        OnPropertyChanged("SectionSketch");
      }
    }

    public bool ElevationsTable {
      get { return m_elevationsTable; }
      set {
        m_elevationsTable = value;
        OnPropertyChanged("ElevationsTable");
      }
    }

    public bool AxisElevation {
      get { return m_axisElevation; }
      set {
        m_axisElevation = value;
        OnPropertyChanged("AxisElevation");
      }
    }

    public bool LateralOffsetTable {
      get { return m_lateralOffsetTable; }
      set {
        m_lateralOffsetTable = value;
        OnPropertyChanged("LateralOffsetTable");
      }
    }

    /// <summary>
    /// Converts each table row with its own RawData, keeping table order, so a table with four rows
    /// yields a PointMapping of four points.
    /// </summary>
    public ElevationPointsCreatorData RawData() {
      var mapping = new List<CrossSectionPoint>();
      foreach (var cell in ComponentData.Content) {
        mapping.Add(cell.RawData());
      }

      // PlacementIds keeps only entries with Export set, keyed by Uid; ToDictionary throws if two
      // exported entries share a Uid. For example, three placements with two exported give two
      // entries.
      ElevationPointsCreatorData returnValue = new ElevationPointsCreatorData() {
        Axis = Axis,
        Data = AxisAdditionalData,
        Segment = Segment,
        PointMapping = mapping,
        CoordinateSystem = SelectedCoordinateSystem,
        CreateSectionSketch = SectionSketch,
        CreateElevationsTable = ElevationsTable,
        IncludeAxisElevation = AxisElevation,
        CreateLateralOffsetTable = LateralOffsetTable,
        Stationing = new ShopDrawingStationing() {
          Layout = StationingtData.Layout.toDistributionRule(),
          CreateEnvelope = StationingtData.ConsiderEnvelope,
          CreatePlacements = StationingtData.ConsiderPlacements,
          StartStationIncrement = StationingtData.StartStationIncrement,
          Interpolation = StationingtData.Interpolation,
          ConsiderInterpolationPoints = StationingtData.ConsiderInterpolationPoints,
          PlacementIds = StationingtData.PlacementIds.Where(it => it.Export).ToDictionary(it => it.Uid, it => it),
          ApplyRotations = StationingtData.ApplyRotations,
          Orientation = StationingtData.OrientationMode
        }
      };

      return returnValue;
    }

    public void load(ComponentDefinition source) {
    }

    /// <summary>
    /// A null source yields a fresh definition that holds only a new segment; otherwise missing
    /// Segment, Axis and Parameters are filled in on the passed instance itself, and that same
    /// instance is returned.
    /// </summary>
    private ComponentDefinition checkConsistency(ComponentDefinition source) {
      if (source == null) {
        return new ComponentDefinition() { Segment = new BridgeSegment() };
      }

      if (source.Segment == null) {
        source.Segment = new BridgeSegment();
      }

      if (source.Segment.Axis == null) {
        source.Segment.Axis = new Axis();
      }

      if (source.Segment.Parameters == null) {
        source.Segment.Parameters = new List<SectionParameter>();
      }

      return source;
    }

    private Autodesk.Revit.DB.Units getUnits() {
      // The constructor already fetches the units, so this fetches again only if that first call
      // returned null.
      if (m_units == null) {
        m_units = Application.Instance.RevitDocument.GetUnits();
      }

      return m_units;
    }
  }
}
