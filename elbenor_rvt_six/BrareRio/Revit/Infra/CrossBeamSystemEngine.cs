/*
 * Places a row of cross beams along a bridge axis in Revit, each beam being a straight line
 * between two reference axes at one station. processAxisData must run first. It sorts the
 * placements by station, builds coordinate systems at each one and generates interpolated
 * sections, and it marks the engine initialized only if at least one section exists.
 * DefineCrossBeamsGeometry then fills in each section's line by mapping its station onto the start
 * and end axes. The Create methods turn those lines into direct shapes or structural framing, and
 * framing handed in through setExistingInstances is reused. Each framing instance gets a station
 * record in its element dictionary, and the system definition can be stored on a host element and
 * read back.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.Analysis;
using BrareRio.DBUtils;
using BrareRio.Geometry;
using static BrareRio.Revit.Common;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.Infra.Dialogs;
using BrareRio.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Math = BrareRio.Utils.Math;

namespace BrareRio.Revit.Infra
{
  public class CrossBeamSystemEngine : StationElementEngine
  {
    private CrossBeamSystemDefinition m_definition;
    private ReferencedAxis m_startAxis;
    private ReferencedAxis m_endAxis;
    /// <summary>
    /// One entry per interpolated section; CrossGeometry stays null until defineCrossBeamGeometry
    /// builds a line for it.
    /// </summary>
    private List<CrossBeamSection> m_sections;
    /// <summary>
    /// Framing from an earlier run, keyed by element id; CreateItemsAsStructuralFraming matches
    /// these to sections by enumeration position.
    /// </summary>
    private Dictionary<ElementId, CrossBeamStation> m_instances;
    /// <summary>
    /// These three caches are filled on first access through StartAxis, EndAxis and Level and are
    /// not recomputed afterwards.
    /// </summary>
    private Curve3d m_startAlignment;
    private Curve3d m_endAlignment;
    private Level m_level;

    /// <summary>
    /// Both constructors leave the engine uninitialized and take the Revit document from the family
    /// symbol, so the symbol must not be null.
    /// </summary>
    public CrossBeamSystemEngine(brarerio.model.bridge.Axis axis, CrossBeamData data)
    {
      m_axisData = axis;
      m_startAxis = data.StartAxis;
      m_endAxis = data.EndAxis;
      m_Family = data.SelectedFamily;
      m_definition = data.Raw();
      m_placementStations = new List<CurveStation>();
      m_revitDocument = m_Family.Document;
      m_sections = new List<CrossBeamSection>();
      m_initialized = false;
    }

    public CrossBeamSystemEngine(brarerio.model.bridge.Axis axis, CrossBeamSystemDefinition data, ReferencedAxis axisAtStart, ReferencedAxis axisAtEnd, FamilySymbol fam)
    {
      m_axisData = axis;
      m_startAxis = axisAtStart;
      m_endAxis = axisAtEnd;
      m_Family = fam;
      m_definition = data;
      m_placementStations = new List<CurveStation>();
      m_revitDocument = m_Family.Document;
      m_sections = new List<CrossBeamSection>();
      m_initialized = false;
    }

    private class CrossBeamSection
    {
      public SectionLocation Location { get; set; }
      public Curve CrossGeometry { get; set; }
    }

    private CrossSectionTransformationMode Mode { get; set; } = CrossSectionTransformationMode.Shear;

    /// <summary>
    /// A dependent axis is derived from the main Axis using its U and V offsets with uniform
    /// parametrization; any other axis is built directly from its own geometry.
    /// </summary>
    private Curve3d StartAxis
    {
      get
      {
        if (m_startAlignment == null)
        {
          if (m_startAxis.IsDependentAxis)
          {
            m_startAlignment = InfraCurveFactory.computeSofDependentCurve(m_axisData, m_startAxis.DependentAxis.Offsets[DependentAxisDefinition.OffsetDirection.U],
              m_startAxis.DependentAxis.Offsets[DependentAxisDefinition.OffsetDirection.V], Axis, ParametrizationMode.UniformDistribution);
          }
          else
          {
            m_startAlignment = InfraCurveFactory.computeSofGeoCurve(m_startAxis.Axis.geometry);
          }
        }

        return m_startAlignment;
      }
    }

    /// <summary>
    /// Same construction as StartAxis, applied to the end reference axis.
    /// </summary>
    private Curve3d EndAxis
    {
      get
      {
        if (m_endAlignment == null)
        {
          if (m_endAxis.IsDependentAxis)
          {
            m_endAlignment = InfraCurveFactory.computeSofDependentCurve(m_axisData, m_endAxis.DependentAxis.Offsets[DependentAxisDefinition.OffsetDirection.U],
              m_endAxis.DependentAxis.Offsets[DependentAxisDefinition.OffsetDirection.V], Axis, ParametrizationMode.UniformDistribution);
          }
          else
          {
            m_endAlignment = InfraCurveFactory.computeSofGeoCurve(m_endAxis.Axis.geometry);
          }
        }

        return m_endAlignment;
      }
    }

    /// <summary>
    /// Looks for a level whose name is built from the axis id; if none exists, it creates one at
    /// elevation 0 and renames it, so later lookups for the same axis find it.
    /// </summary>
    private Level Level
    {
      get
      {
        if (m_level == null)
        {
          string name = makeLevelName();

          m_level = getElement<Level>(m_revitDocument, name);

          if (m_level == null)
          {
            m_level = Level.Create(m_revitDocument, 0);
            if (m_level.Name != name)
              m_level.Name = name;
          }
        }

        return m_level;
      }
    }

    public CrossBeamSystemDefinition Definition => m_definition;

    /// <summary>
    /// Without a definition, rotations are applied.
    /// </summary>
    protected override bool getApplyRotations() => m_definition?.ApplyRotations ?? true;
    protected override DistributionRule getLayout() => m_definition.Layout;

    public void setExistingInstances(Dictionary<ElementId, CrossBeamStation> items)
    {
      m_instances = items;
    }

    /// <summary>
    /// Placements are sorted by station so that the three sequences zipped below line up: the
    /// placements, their coordinate systems and the curve derivatives at the same stations.
    /// </summary>
    public bool processAxisData()
    {
      m_initialized = false;

      var orderedPlacements = m_axisData.placements.OrderBy(pl => pl.station).ToList();

      var trafos_psys = InfraCurveFactory.getDerivativesAtStations(Axis, orderedPlacements.Select(pl => pl.station), Orientation == brarerio.model.bridge.PlacementOrientation.left);

      var trafos_csys = getCorrdinateSystemsAtPlacement(orderedPlacements);

      // Each CurveStation takes its point from the coordinate system's origin; Zip stops at the
      // shortest sequence if the counts differ.
      m_placementStations = orderedPlacements.Zip(trafos_csys.Zip(trafos_psys, (b, c) => (b, c)), (a, t) => (a, t.b, t.c))
        .Select(rp => new CurveStation { Parameter = rp.a.station, Point = rp.b.Origin, Psys = rp.b, Csys = rp.c, PlacamentRotation = InfraCurveFactory.hasPlacementDistortion(rp.a) }).ToList();

      m_sections = generateInterpolatedSections();

      // Initialization succeeds only when at least one section was produced.
      m_initialized = m_sections.Any();
      return m_initialized;
    }

    /// <summary>
    /// Wraps each base-class section location with an empty CrossGeometry, which
    /// defineCrossBeamGeometry fills in later.
    /// </summary>
    private List<CrossBeamSection> generateInterpolatedSections()
    {
      var list = base.generateInterpolatedSections().Select(it => new CrossBeamSection() { Location = it, CrossGeometry = null }).ToList();
      return list;
    }

    /// <summary>
    /// Returns false when uninitialized; a section whose line cannot be built keeps a null
    /// CrossGeometry, and the creation methods then skip it.
    /// </summary>
    public bool DefineCrossBeamsGeometry()
    {
      if (!m_initialized)
        return false;

      var list = createElementsAtSections(defineCrossBeamGeometry).Cast<Curve>().ToList();
      return list.All(it => it != null);
    }

    /// <summary>
    /// Creates one direct shape for each section that has geometry; returns null when
    /// uninitialized.
    /// </summary>
    public List<ElementId> CreateItemsAsCurves()
    {
      if (!m_initialized)
        return null;

      return createElementsAtSections(createItemAsCurve).Cast<Element>().Select(e => e.Id).ToList();
    }

    /// <summary>
    /// Without earlier instances, new beams are created for every section that has geometry.
    /// Otherwise instances are paired with sections by position. With 5 sections and 7 instances,
    /// the last 2 are deleted and the first 5 are updated. With 5 sections and 3 instances, all 3
    /// are updated and 2 new beams are created.
    /// </summary>
    public List<ElementId> CreateItemsAsStructuralFraming()
    {
      if (!m_initialized || Symbol is null)
        return null;

      if (m_instances is null || !m_instances.Any())
        return createElementsAtSections(createItemAsStructuralFraiming).Cast<Element>().Select(e => e.Id).ToList();

      int n = m_sections.Count;

      var instances = m_instances.Skip(n).ToList();

      var rest = m_instances.Take(n).ToList();

      var restRest = m_sections.Skip(rest.Count);

      foreach (var it in instances)
      {
        // Instances beyond the section count are removed from the document.
        m_revitDocument.Delete(it.Key);
      }

      var processed = new List<ElementId>();

      //reuse
      foreach (var rst in m_sections.Take(rest.Count).Zip(rest, (sc, ex) => (sc, ex.Key)))
      {
        // The existing instance is looked up by id and updated in place for its paired section.
        var inst = processItemAsStructuralFraiming(rst.sc, DocumentHelper.getElement<FamilyInstance>(m_revitDocument, rst.Key));
        if (inst != null)
          processed.Add(inst.Id);
      }

      // Sections left over after the reused instances get new framing.
      foreach (var it in restRest)
      {
        var inst = createItemAsStructuralFraiming(it);
        if (inst != null)
          processed.Add(inst.Id);
      }

      return processed;
    }

    public void StoreData(Element host)
    {
      StoreData(host, Definition);
    }

    /// <summary>
    /// A null definition writes nothing; otherwise the definition is serialized under
    /// CrossBeamSystemDefinition.Sof_Key, which ReadCrossBeamData reads back.
    /// </summary>
    public static void StoreData(Element host, CrossBeamSystemDefinition definition)
    {
      if (definition == null)
        return;

      var access = new InfraElementDictionaryAccess(host);
      access.serializeToDictionary(CrossBeamSystemDefinition.Sof_Key, definition);
    }

    public List<ElementId> CreateItemsAsCurveSystem()
    {
      if (!m_initialized)
        return null;

      // All section lines go into a single direct shape, so exactly one id is returned.
      var system = GeomFunc.createModelCurvesAsDirectShape(m_sections.Select(sc => sc.CrossGeometry), m_revitDocument);

      return new List<ElementId> { system.Id };
    }

    /// <summary>
    /// Calls create once per section and keeps only the non-null results, so the returned list can
    /// be shorter than m_sections.
    /// </summary>
    private List<object> createElementsAtSections(Func<CrossBeamSection, object> create)
    {
      if (!m_initialized)
        return null;

      var list = new List<object>();

      foreach (var it in m_sections)
      {
        var item = create(it);
        if (!(item is null))
          list.Add(item);
      }

      return list;
    }

    private Element createItemAsCurve(CrossBeamSection sec)
    {
      if (sec.CrossGeometry == null)
        return null;

      var list = new List<Curve> { sec.CrossGeometry };

      var directShape = GeomFunc.createModelCurvesAsDirectShape(list, m_revitDocument);

      return directShape;
    }

    private Element createItemAsStructuralFraiming(CrossBeamSection sec)
    {
      return processItemAsStructuralFraiming(sec);
    }

    /// <summary>
    /// Either creates a beam on the section line at Level, or updates the given instance: its type
    /// is replaced only when it differs, and its location curve only when an endpoint has moved.
    /// </summary>
    private Element processItemAsStructuralFraiming(CrossBeamSection sec, FamilyInstance existing = null)
    {
      if (sec.CrossGeometry == null)
        return null;

      var framing = existing ?? m_revitDocument.Create.NewFamilyInstance(sec.CrossGeometry, Symbol, Level, StructuralType.Beam);

      if (existing != null)
      {
        if (!framing.Symbol.IsEqual(Symbol))
          framing.Symbol = Symbol;

        if (framing.Location is LocationCurve lc)
        {
          if (!lc.Curve.GetEndPoint(0).IsEqual(sec.CrossGeometry.GetEndPoint(0)) ||
            !lc.Curve.GetEndPoint(1).IsEqual(sec.CrossGeometry.GetEndPoint(1)))
          {
            lc.Curve = sec.CrossGeometry;
          }
        }

      }

      var zoffsetEP1 = framing.get_Parameter(BuiltInParameter.STRUCTURAL_BEAM_END0_ELEVATION);
      var zoffsetEP2 = framing.get_Parameter(BuiltInParameter.STRUCTURAL_BEAM_END1_ELEVATION);

      // When the beam is on another level and the level parameter is read-only, both end elevation
      // offsets are raised by 1 before the level is set.
      if (framing.LevelId.IntegerValue != Level.Id.IntegerValue)
      {
        var levelParam = framing.get_Parameter(BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM);
        if (levelParam is null)
          Application.Instance.logWarning($"Cannot set level parameter to beam {framing.Id.IntegerValue}");
        else
        {
          if (levelParam.IsReadOnly)
          {
            if (zoffsetEP1 != null)
              zoffsetEP1.Set(zoffsetEP1.AsDouble() + 1);
            if (zoffsetEP2 != null)
              zoffsetEP2.Set(zoffsetEP2.AsDouble() + 1);

          }

          levelParam.Set(Level.Id);
        }
      }

      // End offsets are measured from the level: with the level at 0 and an endpoint at Z = 12.5,
      // the offset is 12.5. Each offset is written only when it differs from the current value by
      // more than c_tol.
      var levelElevation = Level.Elevation;
      var offset1 = sec.CrossGeometry.GetEndPoint(0).Z - levelElevation;
      var offset2 = sec.CrossGeometry.GetEndPoint(1).Z - levelElevation;

      if (zoffsetEP1 != null && !Math.isEqual(zoffsetEP1.AsDouble(), offset1, c_tol))
      {
        zoffsetEP1.Set(offset1);
      }

      if (zoffsetEP2 != null && !Math.isEqual(zoffsetEP2.AsDouble(), offset2, c_tol))
      {
        zoffsetEP2.Set(offset2);
      }

      // Records on the beam which axis and station it was placed at.
      setStationData(sec, framing);

      return framing;
    }

    /// <summary>
    /// When the section has a deformed orientation, the X direction of its transform is passed as
    /// the mapping direction; otherwise the mapping gets no direction.
    /// </summary>
    private Curve defineCrossBeamGeometry(CrossBeamSection sec)
    {
      Transform csys = sec.Location.DeformedOrientation != null ? sec.Location.Xform : null;

      XYZ map(double station, Curve3d refAxis)
      {
        var dir = csys?.BasisX.Normalize();
        var d = dir == null ? null : new Vector3d(dir.X, dir.Y, dir.Z);

        // Alignment curves are evaluated by alignment parameter and other curves by length, and
        // the same mode is used for both the mapping and the evaluation.
        var refMode = refAxis is AlignmentCurve3d ? Curve3d.EvaluationMode.eByAlignment : Curve3d.EvaluationMode.eByLength;

        var t_ref = InfraCurveFactory.mapToReferenceAxis(refAxis, Axis, station, d, refMode);

        if (t_ref == null)
        {
          Application.Instance.logWarning($"Cannot map station to refeence axis {station}");
          return null;
        }

        var xform = new Xform();
        refAxis.eval(t_ref.Value, xform, refMode);

        return PointConverter.ToXYZ(xform.origin());
      }

      var p_s = map(sec.Location.Station, StartAxis);
      var p_e = map(sec.Location.Station, EndAxis);

      // Gives up and leaves CrossGeometry unset if either mapping fails or the two points lie
      // within ShortCurveTolerance of each other, because Line.CreateBound rejects curves that are
      // too short.
      if (p_s == null || p_e == null || Math.isLessOrEqual(p_s.DistanceTo(p_e), GeomFunc.ShortCurveTolerance))
      {
        return null;
      }

      var line = Line.CreateBound(p_s, p_e);
      sec.CrossGeometry = line;

      return line;
    }

    /// <summary>
    /// The name depends only on the decoded axis id, so every engine working on the same axis
    /// resolves to the same level.
    /// </summary>
    private string makeLevelName()
    {
      string name = "Base Level Axis " + InfraExtension.decodeAxisId(m_axisData.id);
      return name;
    }

    /// <summary>
    /// A null target is ignored; otherwise the station record is written under
    /// CrossBeamStation.Sof_Key.
    /// </summary>
    private void setStationData(CrossBeamSection sc, Element target)
    {
      if (target == null)
        return;

      var stationData = new CrossBeamStation()
      {
        AxisId = m_axisData.uid,
        Station = sc.Location.Station,
        TypeOfStation = AssociatedItemType.CrossBeam
      };

      var access = new InfraElementDictionaryAccess(target);
      access.serializeToDictionary(CrossBeamStation.Sof_Key, stationData);
    }

    /// <summary>
    /// Returns whatever deserialization yields for Sof_Key; this is the counterpart of StoreData.
    /// </summary>
    public static CrossBeamSystemDefinition ReadCrossBeamData(Element element)
    {
      var access = new InfraElementDictionaryAccess(element);
      access.deserializeFromDictionary(CrossBeamSystemDefinition.Sof_Key, out CrossBeamSystemDefinition data);
      return data;
    }
  }
}
