/*
 * Defines the serializable records that tie drawing annotations to an axis station, small pairs
 * that bind a Revit element to its station definition, and a static helper that reads and writes
 * family parameters by a fixed name table. The helper resolves an enum key to a parameter name,
 * looks the parameter up on the element, and accepts it only when its storage type matches the
 * overload called. Each setter compares the new value with the stored one first and writes only
 * when they differ, so unchanged elements are left unmodified. Every setter returns false when the
 * element, the name entry or a parameter with the matching storage type is missing.
 */
namespace BrareRio.Revit.Infra
{
  using Autodesk.Revit.DB;
  using BrareRio.Utils;
  using BrareRio.DBUtils;
  using brarerio.model.bridge;
  using System;
  using System.Collections.Generic;

  #region DataStores
  /// <summary>
  /// Base definition that binds an annotation to an axis through AxisId; subclasses add position
  /// data such as a station.
  /// </summary>
  [Serializable()]
  public class ShopDrawingAxisItem
  {
    #region Members
    public string AxisId = null;
    public bool ConsiderStationIncrement;
    #endregion

    #region Statics
    /// <summary>
    /// Static, so it is not part of an instance's serialized fields.
    /// </summary>
    public static readonly string Sof_Key = "SHOPDRAWING_AXIS_ITEM_DATA";
    #endregion
  }

  [Serializable()]
  public class ShopDrawingAxisStation: ShopDrawingAxisItem
  {
    #region Members
    /// <summary>
    /// Station defaults to 0.0 until set.
    /// </summary>
    public double Station = 0.0;
    #endregion

    #region Statics
    /// <summary>
    /// Declaring a field of the same name hides the base class's Sof_Key, so
    /// ShopDrawingAxisStation.Sof_Key and ShopDrawingAxisItem.Sof_Key give different strings.
    /// </summary>
    public static readonly string Sof_Key = "SHOPDRAWING_AXIS_STATION_DATA";
    #endregion
  }

  /// <summary>
  /// Station definition read back from elements; PlanViewGenerator includes a grid only when its
  /// AxisId equals the current axis uid and its TypeOfStation is PointStation.
  /// </summary>
  [Serializable()]
  public class ShopDrawingStation
  {
    #region Members
    public string AxisId = null;

    /// <summary>
    /// When false, PlanViewGenerator overwrites Station with the station of the axis placement
    /// whose id matches Placement, so the stored value follows moved placements.
    /// </summary>
    public bool IsSupplementary = false;

    public double Station = 0.0;

    public bool ApplyRotations;
    public bool StartStationIncrement;
    /// <summary>
    /// Defaults to LEFT on a new instance, whereas the stationing configurations built by the
    /// commands set RIGHT.
    /// </summary>
    public PlacementOrientation Orientation = PlacementOrientation.LEFT;
    /// <summary>
    /// PointStation is the default and is the only type PlanViewGenerator collects, so setting
    /// another type removes the grid from the plan view.
    /// </summary>
    public ShopDrawingStationType TypeOfStation = ShopDrawingStationType.PointStation;

    /// <summary>
    /// Initialized to a new instance so a freshly created definition never has a null Placement,
    /// and PlanViewGenerator can call UpdateFrom on it without a null check.
    /// </summary>
    public PlacementId Placement = new PlacementId();

    /// <summary>
    /// Kept so older stored data still deserializes; Placement is the field the commands use.
    /// </summary>
    [Obsolete]
    public string PlacementId = null;
    #endregion

    #region Statics
    public static readonly string Sof_Key = "SHOPDRAWING_STATION_POINT_DATA";
    #endregion
  }

  /// <summary>
  /// Binds an element to the axis definition read from it.
  /// </summary>
  public class RelatedAxisElement
  {
    public Element Element;
    public ShopDrawingAxisItem Definition;
  }

  /// <summary>
  /// Binds an element to the station definition read from it.
  /// </summary>
  public class PlacementElement
  {
    public Element Element;
    public ShopDrawingStation Definition;
  }

  /// <summary>
  /// Adds the axis Placement that the station definition resolves to.
  /// </summary>
  public class RelatedAxisPlacement : PlacementElement
  {
    public Placement Placement;
  }
  #endregion

  /// <summary>
  /// Names of the family parameters the annotations set; a missing entry or a wrong storage type
  /// makes every accessor return null or false.
  /// </summary>
  internal static class ShopDrawingParameters
  {
    /// <summary>
    /// Several keys share a name, such as "Station_m" for axis and grid stations, so both refer to
    /// the same family parameter.
    /// </summary>
    static readonly Dictionary<ShopDrawingParameterNames, string> ParameterNames = new Dictionary<ShopDrawingParameterNames, string>()
    {
      {ShopDrawingParameterNames.AxisAnnotation_Station, "Station_m"},
      {ShopDrawingParameterNames.AxisAnnotation_ShowStation, "Show_Station"},
      {ShopDrawingParameterNames.AxisAnnotation_ShowA_L, "Show_A_left"},
      {ShopDrawingParameterNames.AxisAnnotation_ShowA_R, "Show_A_right"},
      {ShopDrawingParameterNames.AxisAnnotation_ShowRad0_L, "Show_R_left"},
      {ShopDrawingParameterNames.AxisAnnotation_ShowRad0_R, "Show_R_right"},
      {ShopDrawingParameterNames.AxisAnnotation_ShowRadLabel_L, "Show_R_inf_left"},
      {ShopDrawingParameterNames.AxisAnnotation_ShowRadLabel_R, "Show_R_inf_right"},
      {ShopDrawingParameterNames.AxisAnnotation_Station_Prefix, "Station_km"},
      {ShopDrawingParameterNames.AxisAnnotation_A_L, "Hor_Align_A_Left"},
      {ShopDrawingParameterNames.AxisAnnotation_A_R, "Hor_Align_A_Right"},
      {ShopDrawingParameterNames.AxisAnnotation_Rad_L, "Hor_Align_R_Left"},
      {ShopDrawingParameterNames.AxisAnnotation_Rad_R, "Hor_Align_R_Right"},
      {ShopDrawingParameterNames.ElevationPoints_Name, "BrareRio_ElevationPoint_Name"},
      {ShopDrawingParameterNames.DetailItemSection_Name, "Name"},
      {ShopDrawingParameterNames.DetailItemSection_Id, "ElementId"},
      {ShopDrawingParameterNames.DetailItemSection_Material, "Material"},
      {ShopDrawingParameterNames.VerticalAilgnment_ExternalDistance,"External_Distance"},
      {ShopDrawingParameterNames.VerticalAilgnment_ArrowLength_L, "Arrow_Length_Left"},
      {ShopDrawingParameterNames.VerticalAilgnment_ArrowLength_R, "Arrow_Length_Right"},
      {ShopDrawingParameterNames.VerticalAilgnment_Inclination_L, "Inclination_Left"},
      {ShopDrawingParameterNames.VerticalAilgnment_Inclination_R, "Inclination_Right"},
      {ShopDrawingParameterNames.VerticalAilgnment_RadiusVertical, "Radius_Vertical"},
      {ShopDrawingParameterNames.VerticalAilgnment_StationDistance_L, "Station_Distance_Left"},
      {ShopDrawingParameterNames.VerticalAilgnment_StationDistance_R, "Station_Distance_Right"},
      {ShopDrawingParameterNames.VerticalAilgnment_VerticalLength, "Vertical_Curve_Length"},
      {ShopDrawingParameterNames.VerticalAilgnment_VerticalIntersectionHeight, "Vertical_Intersection_Height"},
      {ShopDrawingParameterNames.VerticalAilgnment_VerticalStationKm, "Vertical_Station_km"},
      {ShopDrawingParameterNames.VerticalAilgnment_VerticalStationM, "Vertical_Station_m"},
      {ShopDrawingParameterNames.Grid_Name, "Grid_Name"},
      {ShopDrawingParameterNames.Grid_StationKm, "Station_km"},
      {ShopDrawingParameterNames.Grid_StationM, "Station_m"},
      {ShopDrawingParameterNames.Grid_Depth, "Depth"},
      {ShopDrawingParameterNames.Grid_Height, "Height"},
      {ShopDrawingParameterNames.Grid_LabelHeight, "H_Mileage"},
    };
    #region Extended access
    /// <summary>
    /// The enum is resolved through ParameterNames first; a key with no entry returns null before
    /// the element is looked at, and storage defaults to Double.
    /// </summary>
    public static Parameter GetParameter(Element element, ShopDrawingParameterNames parameterName, StorageType storage = StorageType.Double)
    {
      if (!ParameterNames.TryGetValue(parameterName, out var name))
      {
        return null;
      }

      return GetParameter(element, name, storage);
    }

    /// <summary>
    /// Lookup is by the parameter's name on the element, so it only finds what the element's family
    /// defines under that exact name.
    /// </summary>
    public static Parameter GetParameter(Element element, string name, StorageType storage = StorageType.Double)
    {
      if (element == null)
      {
        return null;
      }

      Parameter par = element.LookupParameter(name);
      // A parameter of another storage type is treated as absent, so a family with the right name
      // but the wrong type is silently skipped.
      if (par == null || par.StorageType != storage)
        return null;

      return par;
    }

    public static bool SetParameter(Element element, ShopDrawingParameterNames name, double value)
    {

      Parameter par = GetParameter(element, name, StorageType.Double);
      if (par == null)
      {
        return false;
      }

      // Values within 0.0001 count as unchanged and are not written, so unchanged elements are not
      // modified; the result is still true.
      if (BrareRio.Utils.Math.isEqual(value, par.AsDouble(), 0.0001))
      {
        return true;
      }

      // Example: a stored 12.0 and a new 12.0002 differ by more than the tolerance, so Set writes
      // the new value and its result is returned.
      return par.Set(value);
    }
    /// <summary>
    /// Needs Integer storage, so a parameter of that name stored as Double makes this return false
    /// rather than converting.
    /// </summary>
    public static bool SetParameter(Element element, ShopDrawingParameterNames name, bool value)
    {
      Parameter par = GetParameter(element, name, StorageType.Integer);
      if (par == null)
      {
        return false;
      }

      // Yes/no parameters are stored as integers 1 and 0.
      if (((value) ? 1 : 0) == par.AsInteger())
      {
        return true;
      }

      // Example: true against a stored 0 writes 1; true against a stored 1 has already returned
      // true without writing.
      return par.Set((value) ? 1 : 0);
    }

    public static bool SetParameter(Element element, ShopDrawingParameterNames name, ElementId value)
    {
      Parameter par = GetParameter(element, name, StorageType.ElementId);
      if (par == null)
      {
        return false;
      }

      // Throws when value is null, since its IntegerValue is read before any null check.
      if (value.IntegerValue == par.AsElementId().IntegerValue)
      {
        return true;
      }

      return par.Set(value);
    }

    /// <summary>
    /// Uses the same Integer storage as the bool overload, so a Yes/No parameter can also be set
    /// with any integer, not just 0 or 1.
    /// </summary>
    public static bool SetParameter(Element element, ShopDrawingParameterNames name, int value)
    {
      Parameter par = GetParameter(element, name, StorageType.Integer);
      if (par == null)
      {
        return false;
      }

      if (value == par.AsInteger())
      {
        return true;
      }

      return par.Set(value);

    }

    public static bool SetParameter(Element element, ShopDrawingParameterNames name, string value)
    {
      Parameter par = GetParameter(element, name, StorageType.String);
      if (par == null)
      {
        return false;
      }

      // String equality here is ordinal and case-sensitive, so "A" replacing "a" still causes a
      // write.
      if (value == par.AsString())
      {
        return true;
      }

      return par.Set(value);

    }

    /// <summary>
    /// These overloads resolve the element by id; an unresolved element gives false through the
    /// null check in GetParameter.
    /// </summary>
    public static bool SetParameter(Document rvtDoc, ElementId id, ShopDrawingParameterNames name, double value)
    {
      // rvtDoc must be non-null, because getElement is called on it before the element is checked.
      return SetParameter(rvtDoc.getElement(id), name, value);
    }
    public static bool SetParameter(Document rvtDoc, ElementId id, ShopDrawingParameterNames name, bool value)
    {
      return SetParameter(rvtDoc.getElement(id), name, value);
    }
    public static bool SetParameter(Document rvtDoc, ElementId id, ShopDrawingParameterNames name, int value)
    {
      return SetParameter(rvtDoc.getElement(id), name, value);
    }
    public static bool SetParameter(Document rvtDoc, ElementId id, ShopDrawingParameterNames name, string value)
    {
      return SetParameter(rvtDoc.getElement(id), name, value);
    }
    #endregion
  }
}
