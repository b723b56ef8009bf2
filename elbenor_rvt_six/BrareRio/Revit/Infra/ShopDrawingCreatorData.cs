/*
 * Holds the settings passed to the shop-drawing engine and their serializable forms.
 * ShopDrawingCreatorData carries the live Axis, while the serializable classes hold only
 * stationing and supplementary data, so asSerializable drops the axis and toShopDrawingCreatorData
 * takes it back as an argument. The elevation-points variants add point mapping, table and sketch
 * options, and store the bridge segment as a JSON string in the serializable form.
 */
namespace BrareRio.Revit.Infra
{
  using Autodesk.Revit.DB;
  using BrareRio.DBUtils;
  using BrareRio.Revit.Geometry;
  using brarerio.model.bridge;
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// Defaults favour creating placements on the left; callers in the annotation commands override
  /// most of these per command.
  /// </summary>
  [Serializable()]
  public class ShopDrawingStationing
  {
    #region Members
    public bool CreatePlacements = true;
    public bool CreateEnvelope = false;
    public bool Interpolation = false;
    public bool ApplyRotations = true;
    public bool StartStationIncrement = true;
    public bool ConsiderInterpolationPoints = false;
    public PlacementOrientation Orientation = PlacementOrientation.LEFT;
    /// <summary>
    /// Defaults to a maximum-spacing layout with two items and a distance of m2ft(2.5).
    /// </summary>
    public DistributionRule Layout = new DistributionRule()
    {
      Distance = Utils.Units.m2ft(2.5),
      LayoutRule = SpacingRuleLayout.MaximumSpacing,
      NumberOfItems = 2
    };

    /// <summary>
    /// Keyed by each placement's Uid, matching how the annotation commands fill it.
    /// </summary>
    public Dictionary<string,Analysis.Import.Dialogs.AlignmentOptions.PlacementItem> PlacementIds = new Dictionary<string, Analysis.Import.Dialogs.AlignmentOptions.PlacementItem>();
    #endregion

    #region Statics
    public static readonly string Sof_Key = "SHOPDRAWING_CREATOR_DATA";
    #endregion
  }

  public class ShopDrawingCreatorData
  {
    #region Members
    public ShopDrawingStationing Stationing = null;
    public Axis Axis = null;
    public SupplementaryAxisDefinition Data = null;
    #endregion

    #region Methods
    /// <summary>
    /// Stationing and Data are assigned by reference, so the serializable copy shares the same
    /// stationing instance.
    /// </summary>
    public virtual ShopDrawingCreatorSerializableData asSerializable()
    {
      ShopDrawingCreatorSerializableData data = new ShopDrawingCreatorSerializableData()
      {
        Stationing = this.Stationing,
        Data = Data,
      };
      return data;
    }
    #endregion
  }

  [Serializable()]
  public class ShopDrawingCreatorSerializableData
  {
    #region Members
    public ShopDrawingStationing Stationing = null;
    public SupplementaryAxisDefinition Data = null;
    #endregion

    #region Methods
    public virtual ShopDrawingCreatorData toShopDrawingCreatorData(Axis axis)
    {
      ShopDrawingCreatorData data = new ShopDrawingCreatorData()
      {
        Stationing = this.Stationing,
        Data = Data,
        Axis = axis
      };
      return data;
    }
    #endregion
  }


  [Serializable()]
  public class CrossSectionPoint
  {
    public int Id = 0;
    public string Name = null;
    public bool Active = false;
  }
  public class ElevationPointsCreatorData : ShopDrawingCreatorData
  {
    #region Members
    public BridgeSegment Segment = null;
    public List<CrossSectionPoint> PointMapping = null;

    public DB.CoordinateSystemType CoordinateSystem;
    public bool CreateSectionSketch = false;
    public bool CreateElevationsTable = false;
    public bool IncludeAxisElevation = false;
    public bool CreateLateralOffsetTable = false;
    #endregion
    /// <summary>
    /// PointMapping must not be null here, since the List constructor rejects null; the new list
    /// shares the CrossSectionPoint objects.
    /// </summary>
    public override ShopDrawingCreatorSerializableData asSerializable()
    {
      ElevationPointsCreatorSerializableData data = new ElevationPointsCreatorSerializableData()
      {
        Stationing = this.Stationing,
        Data = Data,
        CreateSectionSketch = CreateSectionSketch,
        CreateElevationsTable = CreateElevationsTable,
        IncludeAxisElevation = IncludeAxisElevation,
        CreateLateralOffsetTable = CreateLateralOffsetTable,
        CoordinateSystem = CoordinateSystem,
        PointMapping = new List<CrossSectionPoint>(PointMapping),
        Segment = AxisModeler.serializeToJson(Segment),
      };
      return data;
    }
  }

  [Serializable()]
  public class ElevationPointsCreatorSerializableData : ShopDrawingCreatorSerializableData
  {
    #region Members
    public string Segment = null;
    public List<CrossSectionPoint> PointMapping = null;

    public DB.CoordinateSystemType CoordinateSystem;
    public bool CreateSectionSketch = false;
    public bool CreateElevationsTable = false;
    public bool IncludeAxisElevation = false;
    public bool CreateLateralOffsetTable = false;
    #endregion
    /// <summary>
    /// Restores the segment from its JSON form and attaches the given axis, the reverse of
    /// asSerializable above.
    /// </summary>
    public override ShopDrawingCreatorData toShopDrawingCreatorData(Axis axis)
    {
      ElevationPointsCreatorData data = new ElevationPointsCreatorData()
      {
        Stationing = this.Stationing,
        Data = Data,
        CreateSectionSketch = CreateSectionSketch,
        CreateElevationsTable = CreateElevationsTable,
        IncludeAxisElevation = IncludeAxisElevation,
        CreateLateralOffsetTable = CreateLateralOffsetTable,
        CoordinateSystem = CoordinateSystem,
        PointMapping = new List<CrossSectionPoint>(PointMapping),
        Segment = AxisModeler.deserializeFromJson<BridgeSegment>(Segment),
        Axis = axis
      };
      return data;
    }
  }
}
