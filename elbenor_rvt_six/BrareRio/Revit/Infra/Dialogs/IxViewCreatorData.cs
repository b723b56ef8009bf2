using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using brarerio.model.bridge;
using BrareRio.Analysis.Import.Dialogs;
using static BrareRio.Revit.Reinforcement.Dialogs.RebarLayoutProperties;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Stationing settings of the view, grid, elevation point and component creators: where items
  /// are placed along the axis and how they are oriented. RawData gives them as stationing.
  /// </summary>
  public class IxViewCreatorData : DataNotifyPropertyBase
  {
    bool m_considerPlacements;
    bool m_considerEnvelope;
    bool m_interpolation;
    bool m_applyRotations;
    bool m_startStationIncrement;
    bool m_considerInterpolationPoints;
    PlacementOrientation m_orientationMode;
    ObservableCollection<AlignmentOptions.PlacementItem> m_placementIds = new ObservableCollection<AlignmentOptions.PlacementItem>();
    // Kept as flags, so that the data holds no WPF value; the properties show them as visibilities.
    bool m_rotationHidden;
    bool m_orientationHidden;

    /// <summary>
    /// Starts from the defaults of a new stationing.
    /// </summary>
    public IxViewCreatorData()
    {
      load(new ShopDrawingStationing(), true);
    }

    /// <summary>
    /// Creates items at the placements of the axis.
    /// </summary>
    public bool ConsiderPlacements
    {
      get { return m_considerPlacements; }
      set { m_considerPlacements = value; OnPropertyChanged(); }
    }

    /// <summary>
    /// Creates the envelope of the items.
    /// </summary>
    public bool ConsiderEnvelope
    {
      get { return m_considerEnvelope; }
      set { m_considerEnvelope = value; OnPropertyChanged(); }
    }

    /// <summary>
    /// Creates items between the placements after Layout.
    /// </summary>
    public bool Interpolation
    {
      get { return m_interpolation; }
      set { m_interpolation = value; OnPropertyChanged(); }
    }

    public bool ApplyRotations
    {
      get { return m_applyRotations; }
      set { m_applyRotations = value; OnPropertyChanged(); }
    }

    public bool StartStationIncrement
    {
      get { return m_startStationIncrement; }
      set { m_startStationIncrement = value; OnPropertyChanged(); }
    }

    public bool ConsiderInterpolationPoints
    {
      get { return m_considerInterpolationPoints; }
      set { m_considerInterpolationPoints = value; OnPropertyChanged(); }
    }

    public PlacementOrientation OrientationMode
    {
      get { return m_orientationMode; }
      set { m_orientationMode = value; OnPropertyChanged(); }
    }

    /// <summary>
    /// Distribution of the items between the placements.
    /// </summary>
    public RebarLayoutItem Layout { get; set; }

    /// <summary>
    /// The placements offered; those marked for export are taken.
    /// </summary>
    public ObservableCollection<AlignmentOptions.PlacementItem> PlacementIds
    {
      get { return m_placementIds; }
      set { m_placementIds = value; OnPropertyChanged(); }
    }

    public System.Windows.Visibility RotationVisibility
    {
      get { return m_rotationHidden ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible; }
      set { m_rotationHidden = value != System.Windows.Visibility.Visible; OnPropertyChanged(); }
    }

    public System.Windows.Visibility OrientationVisibility
    {
      get { return m_orientationHidden ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible; }
      set { m_orientationHidden = value != System.Windows.Visibility.Visible; OnPropertyChanged(); }
    }

    /// <summary>
    /// Takes the stationing of a creator; without one the settings stay as they are.
    /// </summary>
    public void load(ShopDrawingCreatorData source)
    {
      if (source?.Stationing != null)
        load(source.Stationing, true);
    }

    /// <summary>
    /// Takes the settings of a stationing; useSingle also offers a single item as layout.
    /// </summary>
    public void load(ShopDrawingStationing source, bool useSingle)
    {
      ConsiderPlacements = source.CreatePlacements;
      ConsiderEnvelope = source.CreateEnvelope;
      Interpolation = source.Interpolation;
      ApplyRotations = source.ApplyRotations;
      StartStationIncrement = source.StartStationIncrement;
      ConsiderInterpolationPoints = source.ConsiderInterpolationPoints;
      OrientationMode = source.Orientation;
      Layout = new RebarLayoutItem(source.Layout, useSingle);
      PlacementIds = new ObservableCollection<AlignmentOptions.PlacementItem>(
        (source.PlacementIds ?? new Dictionary<string, AlignmentOptions.PlacementItem>()).Values.OrderBy(it => it.Station));
    }

    /// <summary>
    /// The settings as stationing, keyed by the uid of each placement marked for export.
    /// </summary>
    public ShopDrawingStationing RawData()
    {
      return new ShopDrawingStationing()
      {
        Layout = Layout.toDistributionRule(),
        CreateEnvelope = ConsiderEnvelope,
        CreatePlacements = ConsiderPlacements,
        StartStationIncrement = StartStationIncrement,
        Interpolation = Interpolation,
        ConsiderInterpolationPoints = ConsiderInterpolationPoints,
        PlacementIds = PlacementIds.Where(it => it.Export).ToDictionary(it => it.Uid, it => it),
        ApplyRotations = ApplyRotations,
        Orientation = OrientationMode
      };
    }
  }
}
