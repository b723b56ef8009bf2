/*
 * Creates annotation-view generators that build a shop-drawing stationing configuration, hand it
 * to a shared engine through the GridAnnotationGenerator base, and store it for replay.
 * AxisAnnotationGenerator asks the user to pick a point, projects it onto the axis and configures
 * a single supplementary station there. PlanViewGenerator gathers the grids carrying point-station
 * data for the current axis, asks for a structural view family type and options in a dialog, then
 * creates the plan and, if chosen, station details on it. When AQS.IsAQS holds, both skip all
 * prompts and return the configuration stored under their replay key.
 */
namespace BrareRio.Revit.Infra
{
  using Autodesk.Revit.Attributes;
  using Autodesk.Revit.DB;
  using Autodesk.Revit.DB.Structure;
  using Autodesk.Revit.UI;
  using Autodesk.Revit.UI.Selection;
  using static BrareRio.Analysis.Import.Dialogs.AlignmentOptions;
  using BrareRio.DBUtils;
  using static BrareRio.ExternalCommandBase;
  using BrareRio.Geometry;
  using BrareRio.Revit.ExtensionMethods;
  using BrareRio.Revit.Geometry;
  using BrareRio.Revit.Infra.Dialogs;
  using BrareRio.Utils;
  using brarerio.model.bridge;
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Linq;

  [Transaction(TransactionMode.Manual)]
  [HelpResource("https://docs.example/documentation/2020/en/bridge_modeler/cmdref/shop_drawings/axis_station.html", "en", true, HelpResourceAttribute.HelpResourceType.Online)]
  [HelpResource("https://docs.example/documentation/2020/de/bridge_modeler/cmdref/shop_drawings/axis_station.html", "de", false, HelpResourceAttribute.HelpResourceType.Online)]
  public class AxisAnnotationGenerator : GridAnnotationGenerator
  {
    private const string s_ShopDrawingAxisStationAnnotationCreatorData = "BRARERIO_SIX_SHOPDRAWING_AXIS_STATION_DATA";
    /// <summary>
    /// The key separates this command's stored configuration from the plan-view one, so replays
    /// read back the right data.
    /// </summary>
    override protected string getReplayStorageKey()
    {
      return s_ShopDrawingAxisStationAnnotationCreatorData;
    }

    /// <summary>
    /// Returns null, which ends the command without a configuration, when the pick is cancelled,
    /// HAxis is unset, or the point cannot be mapped to the axis.
    /// </summary>
    override protected ShopDrawingCreatorData getEngineConfiguration()
    {
      if (AQS.IsAQS)
      {
        return getReplayComponentCreatrorData();
      }

      XYZ pt = selectTargetPoint();
      if (pt == null || HAxis == null)
        return null;

      PlacementItem item = mapToAxis(pt);
      if (item == null)
      {
        Application.Instance.logWarning("No intersections found between placements an Axis");
        return null;
      }

      // Exactly one placement is passed, keyed by its own Uid; no placements or envelope are
      // created and rotations are applied.
      ShopDrawingStationing config = new ShopDrawingStationing()
      {
        CreatePlacements = false,
        PlacementIds = new Dictionary<string, PlacementItem>() { { item.Uid, item } },
        Orientation = PlacementOrientation.RIGHT,
        ApplyRotations = true,
        ConsiderInterpolationPoints = false,
        CreateEnvelope = false,
        Interpolation = false,
        StartStationIncrement = true
      };

      ShopDrawingCreatorData data = new ShopDrawingCreatorData()
      {
        Axis = m_axisData,
        Data = m_axisSupplement,
        Stationing = config,
      };

      // Stored before returning so a later AQS run can return the same configuration without
      // prompting.
      setReplayComponentCreatrorData(data);
      return data;
    }
    /// <summary>
    /// Uses the station of the point on Axis nearest to the pick; if nearest reports failure the
    /// caller logs a warning and stops.
    /// </summary>
    private PlacementItem mapToAxis(Autodesk.Revit.DB.XYZ pt)
    {
      double sta = 0.0;
      double dist = 0.0;
      if (!Axis.nearest(pt.ToPoint(), out sta, out dist))
      {
        return null;
      }

      string idAx = InfraExtension.getAxisName(m_axisData);
      // The station is labelled with its length formatted in the document units, falling back to
      // an empty name when formatting gives null; each call gets a fresh GUID as Uid.
      PlacementItem item = new PlacementItem()
      {
        Axis = idAx,
        Export = true,
        IsSuplementary = true,
        Station = sta,
        Name = UnitFormatHelper.Format(m_revitDocument.GetUnits(), UnitType.UT_Length, sta, true, true) ?? "",
        Uid = Guid.NewGuid().ToString(),
      };

      return item;
    }
    XYZ selectTargetPoint3D()
    {
      XYZ pt = null;
      try
      {
        pt = m_UIDocument.Selection.PickPoint(Autodesk.Revit.UI.Selection.ObjectSnapTypes.Endpoints |
                                              Autodesk.Revit.UI.Selection.ObjectSnapTypes.Midpoints |
                                              Autodesk.Revit.UI.Selection.ObjectSnapTypes.Nearest |
                                              Autodesk.Revit.UI.Selection.ObjectSnapTypes.WorkPlaneGrid |
                                              Autodesk.Revit.UI.Selection.ObjectSnapTypes.Intersections |
                                              Autodesk.Revit.UI.Selection.ObjectSnapTypes.Centers |
                                              Autodesk.Revit.UI.Selection.ObjectSnapTypes.Perpendicular |
                                              Autodesk.Revit.UI.Selection.ObjectSnapTypes.Tangents |
                                              Autodesk.Revit.UI.Selection.ObjectSnapTypes.Quadrants |
                                              Autodesk.Revit.UI.Selection.ObjectSnapTypes.Points,
                                              InfraResources.Instance.Provider.GetString("SIX_POINT_SELECT"));
      }
      catch (Exception) { }

      return pt;
    }

    /// <summary>
    /// Picks a point on an element and, where possible, replaces it by the axis point where a plane
    /// through the picked geometry cuts the axis; otherwise returns the raw picked point.
    /// </summary>
    XYZ selectTargetPoint()
    {
      Reference sref = null;
      try
      {
        sref = m_UIDocument.Selection.PickObject(ObjectType.PointOnElement, InfraResources.Instance.Provider.GetString("SIX_POINT_SELECT"));
      }
      catch (Exception) { return null; }

      Element elem = m_revitDocument.getElement(sref);
      if (elem == null)
        return null;

      // Only linear and surface references have a curve or face to intersect with; every other
      // reference keeps the exact picked point.
      if (sref.ElementReferenceType != ElementReferenceType.REFERENCE_TYPE_LINEAR &&
          sref.ElementReferenceType != ElementReferenceType.REFERENCE_TYPE_SURFACE)
      {
        return sref.GlobalPoint;
      }

      // A straight grid defines a plane through its origin whose normal is BasisY of the frame
      // built on its direction; the axis station where that plane is crossed gives the returned
      // axis point. Curved grids fall through to the geometry checks below.
      if (elem is Grid grid)
      {
        if (grid.Curve is Line gridLine)
        {
          Transform trans = gridLine.Direction.createOrthoNormalSystem();
          InfinitePlane plane = new InfinitePlane(gridLine.Origin.ToPoint(), trans.BasisY.ToVector());

          double sta = 0.0;
          double dist = 0.0;

          if (Axis.intersectWith(plane, out sta, out dist))
          {
            var deriv = Axis.getDerivativesAtStation(sta, false);
            return deriv.Origin;
          }
        }
      }

      GeometryObject geom = elem.GetGeometryObjectFromReference(sref);
      if (geom == null)
      {
        return sref.GlobalPoint;
      }

      // A planar face uses its own plane directly, so picking a pier face yields the axis point in
      // that face's plane.
      if (geom is PlanarFace face)
      {
        InfinitePlane plane = new InfinitePlane(face.Origin.ToPoint(), face.FaceNormal.ToVector());
        double sta = 0.0;
        double dist = 0.0;

        if (Axis.intersectWith(plane, out sta, out dist))
        {
          var deriv = Axis.getDerivativesAtStation(sta, false);
          return deriv.Origin;
        }
      }
      else if (geom is Line line && AxisModeler.readAxisData(elem) == null)
      {
        // An unbound line is given the parameter range 0 to 100 before its origin and direction
        // are read.
        if (!line.IsBound)
          line.MakeBound(0.0, 100.0);

        Transform trans = line.Direction.createOrthoNormalSystem();
        InfinitePlane plane = new InfinitePlane(line.Origin.ToPoint(), trans.BasisY.ToVector());

        double sta = 0.0;
        double dist = 0.0;

        if (Axis.intersectWith(plane, out sta, out dist))
        {
          var deriv = Axis.getDerivativesAtStation(sta, false);
          return deriv.Origin;
        }
      }

      // Reached when no intersection with the axis was found or the geometry is of another kind.
      return sref.GlobalPoint;
    }
  }

  [Transaction(TransactionMode.Manual)]
  [HelpResource("https://docs.example/documentation/2020/en/bridge_modeler/cmdref/shop_drawings/plan_view.html", "en", true, HelpResourceAttribute.HelpResourceType.Online)]
  [HelpResource("https://docs.example/documentation/2020/de/bridge_modeler/cmdref/shop_drawings/plan_view.html", "de", false, HelpResourceAttribute.HelpResourceType.Online)]
  public class PlanViewGenerator : GridAnnotationGenerator
  {
    /// <summary>
    /// Set from the dialog in getEngineConfiguration and read later in run, so run relies on that
    /// call coming first.
    /// </summary>
    private bool m_createDetailsOnGrids = false;
    private bool m_createDetailsOnAxis = false;
    private Autodesk.Revit.DB.ViewFamilyType m_familyType = null;

    private const string s_ShopDrawingPlanViewCreatorData = "BRARERIO_SIX_SHOPDRAWING_PLAN_VIEW_DATA";
    override protected string getReplayStorageKey()
    {
      return s_ShopDrawingPlanViewCreatorData;
    }
    /// <summary>
    /// Returns null when the dialog is closed without confirming, which ends the command before
    /// anything is created.
    /// </summary>
    override protected ShopDrawingCreatorData getEngineConfiguration()
    {
      if (AQS.IsAQS)
      {
        return getReplayComponentCreatrorData();
      }

      Dictionary<string, PlacementItem> dict = getTargetItems();
      var viewTemplates = InfraExtension.getViewFamilyTypes(m_revitDocument, ViewFamily.Structural) ?? new List<Autodesk.Revit.DB.ViewFamilyType>();
      List<Dialogs.ViewFamilyType> templates = viewTemplates.Select(it =>
      {
        return new Dialogs.ViewFamilyType()
        {
          FamilyType = it,
        };
      }).ToList();

      // A leading entry with a null FamilyType is the default selection, so unless the user picks
      // one the engine receives no view family type.
      templates.Insert(0, new Dialogs.ViewFamilyType()
      {
        FamilyType = null
      });

      ViewPlanData selectionData = new ViewPlanData()
      {
        ViewTemplates = new System.Collections.ObjectModel.ObservableCollection<Dialogs.ViewFamilyType>(templates),
        SelectedTemplate = templates.First(),
      };

      IxViewPlanWindow window = new IxViewPlanWindow(selectionData);

      WindowHandle.setRevitAsOwner(window);
      var res = window.ShowDialog();
      if (!res.HasValue || !res.Value)
      {
        return null;
      }

      m_familyType = window.Data.SelectedTemplate.FamilyType;
      m_createDetailsOnGrids = window.Data.StationDetails;
      m_createDetailsOnAxis = window.Data.AxisAnnotations;

      // Unlike the axis command, an envelope is created, rotations are not applied and the station
      // increment follows the dialog choice.
      ShopDrawingStationing config = new ShopDrawingStationing()
      {
        CreatePlacements = false,
        PlacementIds = dict,
        Orientation = PlacementOrientation.RIGHT,
        ApplyRotations = false,
        ConsiderInterpolationPoints = false,
        CreateEnvelope = true,
        Interpolation = false,
        StartStationIncrement = window.Data.StationingIncrement
      };

      ShopDrawingCreatorData data = new ShopDrawingCreatorData()
      {
        Axis = m_axisData,
        Data = m_axisSupplement,
        Stationing = config,
      };

      setReplayComponentCreatrorData(data);
      return data;
    }

    /// <summary>
    /// Builds one placement per grid whose stored station data belongs to this axis and is a point
    /// station, keyed by the grid's UniqueId.
    /// </summary>
    private Dictionary<string, PlacementItem> getTargetItems()
    {
      string idAx = InfraExtension.getAxisName(m_axisData);
      var Grids = m_revitDocument.collectElements<Grid>();
      var dict = Grids.Select(it =>
      {
        var data = ShopDrawingEngine.readStationData(it);
        if (data == null || data.AxisId != m_axisData.uid ||
            data.TypeOfStation != ShopDrawingStationType.PointStation)
        {
          // no data or not our axis or disabled => ignore point
          return null;
        }

        Placement p = null;
        // For stations tied to an axis placement, the station and placement are refreshed from the
        // axis placement with the same id, so a moved placement gives the current station; if none
        // matches, the stored station is kept.
        if (!data.IsSupplementary)
        {
          p = m_axisData.placements.FirstOrDefault(t => t.HasEqualId(data.Placement));
          if (p != null)
          {
            data.Station = p.station;
            data.Placement.UpdateFrom(p);
          }
        }

        var axisItem = new PlacementItem()
        {
          Axis = idAx,
          Export = true,
          IsSuplementary = true,
          Station = data.Station,
          Name = it.UniqueId,
          Uid = it.UniqueId
        };

        return axisItem;
      }).Where(it => it != null).ToDictionary(it => it.Uid, it => it);

      return dict;
    }

    /// <summary>
    /// Fails without an engine or when no plan id comes back; an InvalidElementId is treated as
    /// success with nothing to open.
    /// </summary>
    override protected Autodesk.Revit.UI.Result run(ref string message)
    {
      if (m_engine == null)
      {
        return Result.Failed;
      }

      ElementId idPlan = m_engine.createAxisAnnotations(m_element as DirectShape, m_familyType, m_createDetailsOnAxis);
      if (idPlan == null)
      {
        return Result.Failed;
      }

      if (idPlan == ElementId.InvalidElementId)
      {
        return Result.Succeeded;
      }

      m_createdViews = new List<ElementId>() { idPlan };
      // done with main plan

      // create detail items:
      if (!m_createDetailsOnGrids)
        return Result.Succeeded; // success

      // Grid station details are placed into the newly created plan view.
      ViewPlan plan = m_revitDocument.getElement<ViewPlan>(idPlan);
      var idStations = m_engine.createGridStationAnnotations(plan, null);
      return Result.Succeeded; // success
    }

    /// <summary>
    /// Opens the created plan only when exactly one view was recorded; a failure to activate it is
    /// logged rather than thrown.
    /// </summary>
    override protected void postprocess()
    {
      if (m_createdViews == null || m_createdViews.Count != 1)
        return;

      try
      {
        View view = m_revitDocument.getElement<View>(m_createdViews.First());
        if (view != null)
        {
          m_UIDocument.ActiveView = view;
        }      
      }
      catch (Exception ex)
      {
        Application.Instance.logWarning("Cannot open created views: " + ex.Message);
      }
    }
  }
}
