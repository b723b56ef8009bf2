/*
 * Places and updates Revit family instances for bridge substructure components at stations along
 * an alignment axis. The constructor keeps only the axis placements whose uid is in the requested
 * set. processAxisData must run next: it builds the alignment and a Revit coordinate frame for
 * each kept placement, and createSubstructureItmes returns null until that has succeeded.
 * createSubstructureItmes then reconciles the preselected instances with the placements, deleting,
 * creating or updating elements. Each target frame is the alignment frame at the station,
 * optionally turned vertical, then offset and rotated by the definition's orientation flags. The
 * static updateSubstructureLocation overloads repeat that positioning for existing components
 * without needing a generator.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using XYZ = Autodesk.Revit.DB.XYZ;
using Point = Autodesk.Revit.DB.ReferencePoint;
using Math = BrareRio.Utils.Math;

using Autodesk.Revit.DB;

using BrareRio.DBUtils;
using BrareRio.Geometry;
using BrareRio.Utils;
using BrareRio.Revit;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.Revit.Geometry;
using brarerio.model.bridge;

namespace BrareRio.Revit.Infra
{
  public class SubstructureGenerator
  {
    /// <summary>
    /// Pairs a placement with its station and the Revit frame computed by processAxisData; S and
    /// CSys stay unset until that call.
    /// </summary>
    private class ExtendedPlacement
    {
      public double S;
      public Placement Placement;
      public Transform CSys;
    }

    private Document m_revitDocument;

    private Axis m_axisData;
    private IGeoCurve m_axis;
    private SubstructureDefinition m_definition;

    private List<ExtendedPlacement> m_placements;
    private FamilySymbol m_eFamily;
    private Dictionary<string, double> m_familyParameters;

    /// <summary>
    /// True only after processAxisData has built the axis and every kept placement's frame;
    /// createSubstructureItmes checks it.
    /// </summary>
    bool m_initialized;
    /// <summary>
    /// c_eps is the length and parameter tolerance, also passed to curve conversion; c_rad_eps is
    /// the angle in radians below which a rotation is skipped.
    /// </summary>
    const double c_eps = 0.0001;
    const double c_rad_eps = 1e-06;

    public SubstructureGenerator(Document rvtDoc, SubstructureDefinition def, FamilySymbol eFam, HashSet<string> placementIds, Dictionary<string, double> parameters)
    {
      m_revitDocument = rvtDoc;
      m_axisData = def.Axis;

      m_eFamily = eFam;
      m_definition = def;
      m_familyParameters = parameters;

      Options opts = new Options()
      {
        ComputeReferences = true,
        DetailLevel = ViewDetailLevel.Fine,
        IncludeNonVisibleObjects = true
      };
      SolidCollector solids = new SolidCollector() { UseInstanceGeometry = true };

      // Placements whose uid is not in placementIds are dropped here, so adding and updating later
      // only ever see this subset, in axis order.
      m_placements = m_axisData.placements.Where((pl) => placementIds.Contains(pl.uid))
                                          .Select((it) => new ExtendedPlacement() { Placement = it })
                                          .ToList();
      // Starts empty so createSubstructureItmes works without setPreselectedInstances, creating
      // every kept placement fresh.
      m_instances = new Dictionary<ElementId, RelatedSubstructureComponent>();
      m_initialized = false;
    }

    /// <summary>
    /// Activates the type on first use, since Revit needs an active symbol before placing
    /// instances; yields null when no type was given.
    /// </summary>
    private FamilySymbol Symbol
    {
      get
      {
        if (m_eFamily == null)
        {
          return null;
        }
        if (!m_eFamily.IsActive)
        {
          m_eFamily.Activate();
        }
        return m_eFamily;
      }
    }

    public bool processSubstructureData()
    {
      return true;
    }

    private Dictionary<ElementId, RelatedSubstructureComponent> m_instances;
    /// <summary>
    /// Replaces the map rather than merging; keys are existing element ids, values tie each element
    /// to the placement definition it came from.
    /// </summary>
    public void setPreselectedInstances(Dictionary<ElementId, RelatedSubstructureComponent> items)
    {
      m_instances = items;
    }

    public bool processAxisData()
    {
      // Reset first so a failed run leaves the generator uninitialised even after an earlier
      // success.
      m_initialized = false;

      Curve3d alignment = InfraCurveFactory.computeSofGeoCurve(m_axisData.geometry);
      // A null curve aborts before any frames are computed, so m_initialized stays false.
      m_axis = InfraCurveFactory.toGeoCurve(alignment, true, c_eps, 0.0005, false);
      if (m_axis == null)
      {
        return false;
      }

      foreach (var pl in m_placements)
      {
        pl.CSys = computeCoordinateSystemAtPlacement(alignment, pl.Placement, m_definition.CreateVertical);
        pl.S = pl.Placement.station;
      }

      m_initialized = true;
      return m_initialized;
    }

    public Dictionary<string, Tuple<ElementId, PlacementId>> createSubstructureItmes()
    {
      if (!m_initialized)
      {
        return null;
      }

      Dictionary<string, Tuple<ElementId, PlacementId>> ret = new Dictionary<string, Tuple<ElementId, PlacementId>>();

      // Matching is by HasEqualId on the definition id: selset holds instances with no kept
      // placement, updated those with one, addSet placements with no instance. These queries are
      // deferred and run in the loops below against the unchanged m_instances.
      var selset = m_instances.Where((it) => !m_placements.Any((pl) => pl.Placement.HasEqualId(it.Value.Definition.Id)));
      var updated = m_instances.Where((it) => m_placements.Any((pl) => pl.Placement.HasEqualId(it.Value.Definition.Id)));

      var addSet = m_placements.Where((pl) => !m_instances.Any((it) => pl.Placement.HasEqualId(it.Value.Definition.Id)));

      // Stale instances are deleted even when no placements remain, so an empty selection clears
      // them all and returns an empty map.
      foreach (var item in selset)
      {
        m_revitDocument.Delete(item.Key);
      }

      if (!m_placements.Any())
      {
        return ret;
      }

      // New entries are keyed by placement uid; placements whose creation fails are left out of
      // the map.
      foreach (var item in addSet)
      {
        var id = createSubstructureItem(item);
        if (id != null)
        {
          ret[item.Placement.uid] = Tuple.Create(id, new PlacementId(item.Placement));
        }
      }

      foreach (var item in updated)
      {
        // An instance of the same family takes the chosen type and is edited in place, keeping its
        // element id. An instance of another family is deleted and created again from the matching
        // placement.
        if (m_eFamily.FamilyName == item.Value.Instance.Symbol.FamilyName)
        {
          var id = updateSubstructureItem(item.Value);
          if (id != null)
          {
            // Updated entries are keyed by the definition id's Guid with that same id as value.
            ret[item.Value.Definition.Id.Guid] = Tuple.Create(id, item.Value.Definition.Id);
          }
          continue;
        }

        m_revitDocument.Delete(item.Key);
        // First cannot miss here, because updated only holds instances that have a matching
        // placement.
        var _id = createSubstructureItem(m_placements.First((p) => p.Placement.HasEqualId(item.Value.Definition.Id)));
        if (_id != null)
        {
          ret[item.Value.Definition.Id.Guid] = Tuple.Create(_id, item.Value.Definition.Id);
        }
      }

      return ret;
    }

    private ElementId createSubstructureItem(ExtendedPlacement placement)
    {
      // Adaptive families with at least one placement point take the adaptive path; all others,
      // including adaptive families with no points, become structural column instances.
      if (AdaptiveComponentFamilyUtils.IsAdaptiveComponentFamily(m_eFamily.Family) &&
          AdaptiveComponentFamilyUtils.GetNumberOfPlacementPoints(m_eFamily.Family) > 0)
      {
        return createSubstructureAdaptiveInstance(placement);
      }
      return createSubstructureInstance(placement);
    }

    private ElementId createSubstructureInstance(ExtendedPlacement placement)
    {
      if (Symbol == null)
      {
        return null;
      }

      // The instance is created at the origin and then moved and rotated toward the target frame.
      FamilyInstance item = m_revitDocument.IsFamilyDocument
        ? m_revitDocument.FamilyCreate.NewFamilyInstance(XYZ.Zero, Symbol, Autodesk.Revit.DB.Structure.StructuralType.Column)
        : m_revitDocument.Create.NewFamilyInstance(XYZ.Zero, Symbol, Autodesk.Revit.DB.Structure.StructuralType.Column);

      if (item == null)
      {
        Application.Instance.logError("Substructure: cannot create FamilyInstance for " + m_eFamily.Name + " - " + placement.Placement.id);
        return null;
      }

      setParametersToInstance(item, placement.Placement.id);

      Transform trans = computeRotationsAtPlacement(placement.CSys, m_definition);

      // If Move fails, the unrotated instance is still kept and its id returned.
      if (!item.Location.Move(trans.Origin))
      {
        return item.Id;
      }


      // X, Y and Z are aligned in turn, rereading the transform after each rotation so the next
      // angle is measured from the actual orientation. The rotation axis is the cross product of
      // the current and target vectors; it is zero only when they are opposite, and then another
      // basis vector is used. Example: current X (1,0,0), target (0,1,0) gives angle π/2 about
      // (0,0,1) through the origin.
      Transform cSys = item.GetTransform();
      var angX = cSys.BasisX.AngleTo(trans.BasisX);
      if (!Math.isEqual(angX, 0.0, c_rad_eps))
      {
        XYZ vecX = cSys.BasisX.CrossProduct(trans.BasisX);
        vecX = vecX.IsZeroLength() ? cSys.BasisZ : vecX;
        item.Location.Rotate(Line.CreateBound(cSys.Origin, cSys.Origin + vecX), angX);

        cSys = item.GetTransform();
      }

      var angY = cSys.BasisY.AngleTo(trans.BasisY);
      if (!Math.isEqual(angY, 0.0, c_rad_eps))
      {
        var vecY = cSys.BasisY.CrossProduct(trans.BasisY);
        vecY = vecY.IsZeroLength() ? cSys.BasisX : vecY;

        item.Location.Rotate(Line.CreateBound(cSys.Origin, cSys.Origin + vecY), angY);
        cSys = item.GetTransform();
      }

      var angZ = cSys.BasisZ.AngleTo(trans.BasisZ);
      if (!Math.isEqual(angZ, 0.0, c_rad_eps))
      {
        var vecZ = cSys.BasisZ.CrossProduct(trans.BasisZ);
        vecZ = vecZ.IsZeroLength() ? cSys.BasisY : vecZ;
        item.Location.Rotate(Line.CreateBound(cSys.Origin, cSys.Origin + vecZ), angZ);
      }

      return item.Id;
    }

    private ElementId createSubstructureAdaptiveInstance(ExtendedPlacement placement)
    {
      if (Symbol == null)
      {
        return null;
      }

      FamilyInstance item = AdaptiveComponentInstanceUtils.CreateAdaptiveComponentInstance(m_revitDocument, Symbol);
      if (item == null)
      {
        Application.Instance.logError("Substructure: cannot create FamilyInstance for " + m_eFamily.Name + " - " + placement.Placement.id);
        return null;
      }

      IList<ElementId> ids = AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds(item);

      // Without placement points, the new instance is deleted so no unpositioned adaptive
      // component remains.
      if (ids == null || !ids.Any())
      {
        m_revitDocument.Delete(item.Id);
        return null;
      }

      ElementId pnt_id = ids.First();
      var pt = DocumentHelper.getElement<Point>(m_revitDocument, pnt_id);
      if (pt == null)
      {
        return null;
      }

      setParametersToInstance(item, placement.Placement.id);
      Transform trans = computeRotationsAtPlacement(placement.CSys, m_definition);

      // Only the first placement point is driven; its position and coordinate system together
      // orient the component.
      pt.Position = trans.Origin;
      pt.SetCoordinateSystem(trans);
      return item.Id;
    }

    /// <summary>
    /// Takes the placement frame on the alignment and converts it to Revit coordinates. When
    /// vertical is set, a rotation about the frame origin turns its Z onto the factory's global Z;
    /// frames already parallel are left as they are.
    /// </summary>
    private static Transform computeCoordinateSystemAtPlacement(Curve3d algnmt, Placement placement, bool vertical)
    {
      Transform cSys = InfraCurveFactory.getPlacementCoordinateSystem(algnmt, placement);
      Transform trans = InfraCurveFactory.SiX2Rvt(cSys);
      if (vertical && !GeometryHelper.isParallel(trans.BasisZ, InfraCurveFactory.CoordinateSystem.BasisZ))
      {
        Transform rotation = GeomFunc.matchTransformation(trans.BasisZ, InfraCurveFactory.CoordinateSystem.BasisZ, trans.Origin);
        trans = rotation.Multiply(trans);
      }
      return trans;
    }

    private static Transform computeRotationsAtPlacement(Transform sys, SubstructureDefinition definition)
    {
      // Works on a copy so the stored placement frame is not changed.
      Transform cSys = new Transform(sys);
      Func<bool, XYZ> evalOffset = (local) =>
      {
        // DX/DY/DZ select offsets along the frame's own axes, which OfVector turns into global
        // directions; X/Y/Z add the same offsets along global axes, and both kinds can apply.
        // Example: flags DX|Z, OffsetX 2, OffsetZ 1, frame X along global Y: the local part is
        // (0,2,0), the global part (0,0,1), so the origin moves by (0,2,1).
        XYZ offset = new XYZ(
          definition.Orientation.HasFlag(local ? SubstructureElementOrientation.DX : SubstructureElementOrientation.X) ? definition.OffsetX : 0.0,
          definition.Orientation.HasFlag(local ? SubstructureElementOrientation.DY : SubstructureElementOrientation.Y) ? definition.OffsetY : 0.0,
          definition.Orientation.HasFlag(local ? SubstructureElementOrientation.DZ : SubstructureElementOrientation.Z) ? definition.OffsetZ : 0.0);
        return local ? cSys.OfVector(offset) : offset;
      };
      var locOffset = evalOffset(true);
      if (!locOffset.IsZeroLength())
      {
        cSys.Origin += locOffset;
      }

      var gloOffset = evalOffset(false);
      if (!gloOffset.IsZeroLength())
      {
        cSys.Origin += gloOffset;
      }

      // One angle is applied about each flagged axis in X, Y, Z order, each axis taken from the
      // frame after the previous rotation and passing through the shifted origin.
      if (!Math.isEqual(definition.Rotation, 0.0, c_rad_eps))
      {
        if (definition.Orientation.HasFlag(SubstructureElementOrientation.RX))
        {
          Transform rotx = Transform.CreateRotationAtPoint(cSys.BasisX, definition.Rotation, cSys.Origin);
          cSys = rotx.Multiply(cSys);
        }
        if (definition.Orientation.HasFlag(SubstructureElementOrientation.RY))
        {
          Transform roty = Transform.CreateRotationAtPoint(cSys.BasisY, definition.Rotation, cSys.Origin);
          cSys = roty.Multiply(cSys);
        }
        if (definition.Orientation.HasFlag(SubstructureElementOrientation.RZ))
        {
          Transform rotz = Transform.CreateRotationAtPoint(cSys.BasisZ, definition.Rotation, cSys.Origin);
          cSys = rotz.Multiply(cSys);
        }
      }
      return cSys;
    }

    /// <summary>
    /// A missing or non-double parameter is logged and skipped. A value is written only when it
    /// differs from the current one by more than c_eps; an unset parameter counts as 0, so a
    /// requested 0 leaves it unset.
    /// </summary>
    private void setParametersToInstance(FamilyInstance item, string id)
    {
      foreach (var param in m_familyParameters)
      {
        var p = item.LookupParameter(param.Key);
        if (p == null)
        {
          Application.Instance.logError("Cannot set parameter values in " + m_eFamily.Name + " at placement " + id);
        }
        else if (p.StorageType != StorageType.Double)
        {
          Application.Instance.logError("Invalid parameter StorageType [" + param.Key + "] in " + m_eFamily.Name + " at placement " + id);
        }
        else
        {
          double value = p.HasValue ? p.AsDouble() : 0.0;
          if (!Math.isEqual(value, param.Value, c_eps))
          {
            p.Set(param.Value);
          }
        }
      }
    }

    /// <summary>
    /// The element keeps its id: the type is switched, then parameters and location are reapplied;
    /// the definition id's Name labels log messages.
    /// </summary>
    private ElementId updateSubstructureItem(RelatedSubstructureComponent component)
    {
      component.Instance.Symbol = Symbol;
      setParametersToInstance(component.Instance, component.Definition.Id.Name);
      updateSubstructureLocation(component);
      return component.Instance.Id;
    }

    /// <summary>
    /// The &amp;= makes result sticky: after one failure the later items are still repositioned,
    /// but their definitions are no longer written to the element dictionary.
    /// </summary>
    public static bool updateSubstructureLocation(List<RelatedSubstructureComponent> items)
    {
      bool result = true;
      foreach (var item in items)
      {
        result &= updateSubstructureLocation(item);
        if (result && item.Instance != null)
        {
          var sdef = item.Definition.asSerializable();
          var ida = new InfraElementDictionaryAccess(item.Instance);
          ida.serializeToDictionary("BRARERIO_SIX_SUBSTRUCTURE_COMPONENT_DATA", sdef);
        }
      }
      return result;
    }

    /// <summary>
    /// Uses the same adaptive-or-ordinary rule as creation, but decided from the existing instance.
    /// </summary>
    public static bool updateSubstructureLocation(RelatedSubstructureComponent item)
    {
      if (AdaptiveComponentInstanceUtils.IsAdaptiveComponentInstance(item.Instance) &&
          AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds(item.Instance).Count > 0)
      {
        return updateAdaptiveSubstructureLocation(item);
      }
      return updateInstanceSubstructureLocation(item);
    }

    private static bool updateInstanceSubstructureLocation(RelatedSubstructureComponent item)
    {
      // The alignment is rebuilt from the definition's axis for each item, independent of any
      // generator state.
      Curve3d alignment = InfraCurveFactory.computeSofGeoCurve(item.Definition.Axis.geometry);
      Transform cSys = computeCoordinateSystemAtPlacement(alignment, item.Placement, item.Definition.CreateVertical);
      cSys = computeRotationsAtPlacement(cSys, item.Definition);

      Transform trans = item.Instance.GetTransform();
      var offset = cSys.Origin - trans.Origin;
      // Moves only for a nonzero offset; if Move fails, the rotations below still start from the
      // old transform. They then align X, Y and Z as in createSubstructureInstance, with cSys as
      // target.
      if (!offset.IsZeroLength() && item.Instance.Location.Move(offset))
      {
        trans = item.Instance.GetTransform();
      }

      var angX = trans.BasisX.AngleTo(cSys.BasisX);
      if (!Math.isEqual(angX, 0.0, c_rad_eps))
      {
        XYZ vecX = trans.BasisX.CrossProduct(cSys.BasisX);
        vecX = vecX.IsZeroLength() ? trans.BasisZ : vecX;
        item.Instance.Location.Rotate(Line.CreateBound(trans.Origin, trans.Origin + vecX), angX);

        trans = item.Instance.GetTransform();
      }

      var angY = trans.BasisY.AngleTo(cSys.BasisY);
      if (!Math.isEqual(angY, 0.0, c_rad_eps))
      {
        var vecY = trans.BasisY.CrossProduct(cSys.BasisY);
        vecY = vecY.IsZeroLength() ? trans.BasisX : vecY;
        item.Instance.Location.Rotate(Line.CreateBound(trans.Origin, trans.Origin + vecY), angY);

        trans = item.Instance.GetTransform();
      }

      var angZ = trans.BasisZ.AngleTo(cSys.BasisZ);
      if (!Math.isEqual(angZ, 0.0, c_rad_eps))
      {
        var vecZ = trans.BasisZ.CrossProduct(cSys.BasisZ);
        vecZ = vecZ.IsZeroLength() ? trans.BasisY : vecZ;
        item.Instance.Location.Rotate(Line.CreateBound(trans.Origin, trans.Origin + vecZ), angZ);
      }
      // Returns true whether or not the moves and rotations took effect.
      return true;
    }

    private static bool updateAdaptiveSubstructureLocation(RelatedSubstructureComponent item)
    {
      Document doc = item.Instance.Document;
      IList<ElementId> ids = AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds(item.Instance);
      // Returns false when the instance has no placement points, the first point element is not
      // found, or the alignment cannot be built.
      if (ids == null || !ids.Any())
      {
        return false;
      }

      ElementId pnt_id = ids.First();
      var pt = DocumentHelper.getElement<Point>(doc, pnt_id);
      if (pt == null)
      {
        return false;
      }

      Curve3d alignment = InfraCurveFactory.computeSofGeoCurve(item.Definition.Axis.geometry);
      if (alignment == null)
      {
        return false;
      }

      Transform cSys = computeCoordinateSystemAtPlacement(alignment, item.Placement, item.Definition.CreateVertical);
      Transform trans = InfraCurveFactory.SiX2Rvt(cSys);
      trans = computeRotationsAtPlacement(trans, item.Definition);

      // As at creation, only the first placement point receives the target position and frame.
      pt.Position = trans.Origin;
      pt.SetCoordinateSystem(trans);

      return true;
    }


  }
}
