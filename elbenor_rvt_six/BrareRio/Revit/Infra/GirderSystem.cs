/*
 * Builds and updates Revit DirectShape elements for the spans of a girder or beams system along a
 * bridge axis, plus the two-point adaptive beam instances hosted on their edges.
 * CreateGirderSystem compares the requested spans with the existing span elements given through
 * SetExistingInstances, then deletes, updates or creates each span through processSpan. Span lines
 * pair subdivisions of the reference curves at the start and end placements, mapped through the
 * placement coordinate systems. Points hosted on span edges are detached before shapes change and
 * reattached afterwards, and static helpers read and write serialized definitions on elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

using BrareRio.DBUtils;
using BrareRio.Analysis;
using BrareRio.Utils;
using BrareRio.Geometry;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.Revit.Infra.Dialogs;

namespace BrareRio.Revit.Infra
{
  /// <summary>
  /// One instance serves one generation pass. Axis curves, graphics style ids and the axis element
  /// are computed lazily and cached, so the instance assumes the document and definition do not
  /// change while it is used.
  /// </summary>
  public class GirderSystem
  {
    #region private class used for spans creation

    /// <summary>
    /// Output of CreateSpanGeometry. Spans holds girder lines and is set only for girder spans.
    /// Beams holds one entry per subdivision, null where no beam is built, so a list index equals
    /// the beam Index. XformAtStart and XformAtEnd hold the base and optional deformed systems at
    /// the two placements.
    /// </summary>
    private class SpanGeometry
    {
      public SpanDefinition Definition;
      public List<Curve> Spans;
      public List<Curve> Beams;
      public DeformationMatrix XformAtStart;
      public DeformationMatrix XformAtEnd;
    }

    /// <summary>
    /// Adds the DirectShape that carries the geometry. After processSpanReferences, Beams may
    /// instead hold curves read back from that element, which carry the edge references that beam
    /// instances are hosted on.
    /// </summary>
    private class SpanElement : SpanGeometry
    {
      public Element Element;
    }

    #endregion


    internal const string s_GirderSystemViewerName = "BrareRio_Girder_System_Creator";
    /// <summary>
    /// ApplicationDataId for girder span DirectShapes. GetAllSpans accepts only elements tagged
    /// with this value or with BeamsSystemID.
    /// </summary>
    internal const string GeoID = "GirderSystem_SiX";
    internal const string BeamsSystemID = "BeamsSystem_SiX";

    private Document m_revitDocument;
    /// <summary>
    /// Existing span elements of this system. CreateGirderSystem partitions them into delete and
    /// update sets, and they supply the beams system and family per span when BeamsSystem or
    /// BeamsFamily is not set.
    /// </summary>
    private List<RelatedSpanItem> m_items;
    private List<GirderSystemDefinition> m_sourceSystems;
    private brarerio.model.bridge.Axis m_axisData;
    private Element m_element;
    /// <summary>
    /// Caches for Axis and MainAxis; filled on first read and never reset.
    /// </summary>
    private Curve3d m_alignment;
    private Curve3d m_mainAlignment;
    private GirderSystemDefinition m_definition;
    private ParameterEvaluator m_evaluator;
    /// <summary>
    /// Shared cache of every graphics style in the document, used by both style getters so the
    /// collection runs at most once.
    /// </summary>
    private List<GraphicsStyle> m_allGraphicsStyles;
    private ElementId m_graphicsStyleGirderSystem;
    private GraphicsStyle m_invisibleGraphicsStyle;
    /// <summary>
    /// Both delegates are null unless the definition has a dependent axis; the private wrappers
    /// then return the station unchanged.
    /// </summary>
    private Func<double, double> m_mapTo;
    private Func<double, double> m_mapFrom;
    public static readonly Autodesk.Revit.DB.BuiltInCategory GirderSystemCategory = Autodesk.Revit.DB.BuiltInCategory.OST_StructuralFraming;
    /// <summary>
    /// When assigned through Spans, this list takes precedence over the beams system spans and the
    /// definition spans.
    /// </summary>
    private List<SpanDefinition> m_explicitSpans;
    /// <summary>
    /// Point-on-curve locations of reference points that belong to beam instances being updated,
    /// keyed by reference point id. CreateGirderSystem fills it so createBeamInstance can rehost a
    /// reused beam at its previous location instead of at the curve ends.
    /// </summary>
    private Dictionary<ElementId, PointLocationOnCurve> m_pointLocations;

    private const double c_tol = 0.0001;  //consider coordinates of two points differ if they are further then this
    private const double c_rad_eps = 1e-6; // zero value: definition of orthogonal systems

    /// <summary>
    /// Does no document work; the axis curves, graphics styles and axis element are resolved on
    /// first use.
    /// </summary>
    public GirderSystem(GirderSystemDefinition definition, Dictionary<string, GirderSystemReferences> girderReferences, List<ReferencedAxis> axes, Document rvtDoc)
    {
      m_axisData = definition.Segment.Axis;
      m_definition = definition;
      m_revitDocument = rvtDoc;

      // The lambdas read MainAxis and Axis only when invoked, so no curve is computed here.
      m_mapFrom = definition.DependentAxis != null ? (s) => InfraCurveFactory.mapFromDependentAxis(MainAxis, Axis, s) : (Func<double, double>)null;
      m_mapTo = definition.DependentAxis != null ? (s) => InfraCurveFactory.mapToDependentAxis(Axis, MainAxis, s) : (Func<double, double>)null;
      // GroupBy followed by First keeps a single referenced axis per Id, so ToDictionary cannot
      // fail on duplicate ids.
      m_evaluator = new ParameterEvaluator(m_axisData, axes != null ? axes.GroupBy(da => da.Id).ToDictionary(it => it.First().Id, it => it.First()) : null); //might not worked for old projects, force regeneration
      m_items = new List<RelatedSpanItem>();

      GirderReferences = girderReferences;
      m_sourceSystems = new List<GirderSystemDefinition>();
      m_pointLocations = new Dictionary<ElementId, PointLocationOnCurve>();
    }
    public BeamsSystemDefinition BeamsSystem { get; set; }
    public FamilySymbol BeamsFamily { get; set; }

    private bool HasBeamsDefinition => BeamsSystem != null && BeamsFamily != null;
    /// <summary>
    /// Activates the symbol on first read, because placing an instance of an inactive symbol fails.
    /// Activation modifies the document, so a transaction must be open.
    /// </summary>
    protected FamilySymbol Symbol
    {
      get
      {
        if (BeamsFamily == null)
          return null;
        if (!BeamsFamily.IsActive)
          BeamsFamily.Activate();
        return BeamsFamily;
      }
    }

    /// <summary>
    /// Resolved from the axis data on first read unless a value was assigned; the result is cached.
    /// </summary>
    public Element AxisElement
    {
      get
      {
        if (m_element == null)
          m_element = AxisModeler.getRelatedAxisElement(m_axisData, m_revitDocument);
        return m_element;
      }
      set { m_element = value; }
    }
    /// <summary>
    /// if independent or dependent geometry depending on situation.
    /// </summary>
    protected Curve3d  Axis
    {
      // A dependent component uses a curve offset from MainAxis by the U and V offsets with
      // uniform parameterization; otherwise Axis is MainAxis itself. The cached value does not
      // follow later changes to the definition.
      get
      {
        if (m_alignment == null)
          m_alignment = IsDependentComponent
                               ? InfraCurveFactory.computeSofDependentCurve(m_axisData, m_definition.DependentAxis.Offsets[DependentAxisDefinition.OffsetDirection.U], m_definition.DependentAxis.Offsets[DependentAxisDefinition.OffsetDirection.V], MainAxis,ParametrizationMode.UniformDistribution)
                               : MainAxis;
        return m_alignment;
      }
    }
    /// <summary>
    /// independent Geometry <see cref="Axis"/>
    /// </summary>
    private Curve3d MainAxis
    {
      get
      {
        // Built from the raw axis geometry and cached for the lifetime of the instance.
        if (m_mainAlignment == null)
          m_mainAlignment = InfraCurveFactory.computeSofGeoCurve(m_axisData.geometry);
        return m_mainAlignment;
      }
    }

    /// <summary>
    /// Reading gives null when there is no evaluator; assigning null is ignored.
    /// </summary>
    public Dictionary<string, FieldFunction> Fields { get { return m_evaluator?.GetFields(); } set { if (value != null) m_evaluator?.SetFields(value); } }

    private bool IsDependentComponent
    {
      get { return m_definition.DependentAxis != null; }
    }
    public Dictionary<string, GirderSystemReferences> GirderReferences { get; private set; }
    /// <summary>
    /// Uses the graphics style named "BrareRio-Girder-System" if it exists. Otherwise it creates
    /// that subcategory with orange lines under the generic model category in a family document, or
    /// under the axis category in a project, and takes its projection style. It returns null when
    /// the category cannot take subcategories. Creating the subcategory needs an open transaction,
    /// and the id is cached once found.
    /// </summary>
    private ElementId GraphicsStyleGirderSystem
    {
      get
      {
        if(m_graphicsStyleGirderSystem != null)
          return m_graphicsStyleGirderSystem;

        if (m_allGraphicsStyles == null)
          m_allGraphicsStyles = m_revitDocument.collectElements<GraphicsStyle>();

        var style = m_allGraphicsStyles.FirstOrDefault(it => it.Name == "BrareRio-Girder-System");

        if (style == null)
        {
          var cat = Category.GetCategory(m_revitDocument, m_revitDocument.IsFamilyDocument ? Autodesk.Revit.DB.BuiltInCategory.OST_GenericModel : AxisFactory.AxisCategory);
          if (cat == null || !cat.CanAddSubcategory)
            return null;

          var subCat = m_revitDocument.Settings.Categories.NewSubcategory(cat, "BrareRio-Girder-System");
          if (subCat == null)
            return null;
          subCat.LineColor = new Color(255, 128, 0);
          style = subCat.GetGraphicsStyle(GraphicsStyleType.Projection);
        }
        m_graphicsStyleGirderSystem = style.Id;
        return m_graphicsStyleGirderSystem;
      }
    }
    /// <summary>
    /// Picks the first graphics style whose category id matches the fixed value; beam curves are
    /// drawn with it so processSpanReferences can tell them apart from girder curves. The found
    /// style is cached.
    /// </summary>
    private ElementId InvisibleGraphicsStyle
    {
      get
      {
        if (m_invisibleGraphicsStyle == null)
        {
          if (m_allGraphicsStyles == null)
            m_allGraphicsStyles = m_revitDocument.collectElements<GraphicsStyle>();

          var style = m_allGraphicsStyles.FirstOrDefault(g => g.GraphicsStyleCategory != null && g.GraphicsStyleCategory.Id.IntegerValue == -2000064);
          if (style != null)
            m_invisibleGraphicsStyle = style;
        }
        return m_invisibleGraphicsStyle.Id;
      }
    }
    /// <summary>
    /// Order of precedence: explicitly assigned spans, then the beams system spans, then the
    /// definition spans, then an empty list.
    /// </summary>
    public List<SpanDefinition> Spans
    {
      get
      {
        if (m_explicitSpans != null)
          return m_explicitSpans;
        if(BeamsSystem != null)
          return BeamsSystem.Spans;
        return m_definition?.Spans ?? new List<SpanDefinition>();
      }
      set { m_explicitSpans = value; }
    }

    private double mapToDependentAxis(double s)
    {
      if (m_mapTo != null)
        return m_mapTo(s);

      return s;
    }
    /// <summary>
    /// Sends the station through the dependent-axis mapping when there is one. Callers use the
    /// result as the station at which the evaluator reads parameter values.
    /// </summary>
    private double mapFromDependentAxis(double s)
    {
      if (m_mapFrom != null)
        return m_mapFrom(s);

      return s;
    }

    public bool PreprocessData()
    {
      return true;
    }
    /// <summary>
    /// Must be called before CreateGirderSystem for existing spans to be updated; otherwise m_items
    /// stays empty and every valid span is created as a new element.
    /// </summary>
    public void SetExistingInstances(List<RelatedSpanItem> items)
    {
      m_items = items;
    }
    public List<ElementId> CreateGirderSystem()
    {
      var stationRange = m_axisData.placements;
      // Keeps only spans whose start and end placement ids both still exist on the axis. A span
      // whose placement was removed from the axis therefore ends up in the delete set.
      var cSpans = Spans.Where(sp => stationRange.Any(it => it.HasEqualId(sp.PlacementIdAtStart)) && stationRange.Any(it => it.HasEqualId(sp.PlacementIdAtEnd))).ToList();
      var cSpanIds = new HashSet<string>(cSpans.Select(sp => sp.Id));
      // Partition by span id. For example, existing {A,B} with kept spans {B,C} deletes A, updates
      // B and creates C.
      var cToDelete = m_items.Where(sp => !cSpanIds.Contains(sp.Definition.Id)).ToList();
      var cToUpdate = m_items.Where(sp => cSpanIds.Contains(sp.Definition.Id)).ToList();
      var cToCreate = cSpans.Where(sp => !cToUpdate.Any(it => it.Definition.Id == sp.Id)).ToList();

      foreach (var del in cToDelete)
      {
        m_revitDocument.Delete(del.Element.Id);
      }

      // Existing beams are collected only when something is updated. cCheckExisting holds their
      // instance ids so their hosted points are recorded as positions to keep, not as references
      // to restore.
      var cExisting = cToUpdate.Any() ? this.collectExistingBeams() : null;
      var cCheckExisting = cExisting != null ? new HashSet<int>(cExisting.SelectMany(it => it.Value.Select(a => a.Item1.Id.IntegerValue))) : new HashSet<int>();
      // Points hosted on edges of the elements being updated are detached before their shapes
      // change. Points of other instances come back in cUpdatedReferences for reattachment, and
      // points of existing beam instances go to m_pointLocations for createBeamInstance.
      var (cUpdatedReferences, cUpdatedPoints) = removeReferencesToSpanElement(m_revitDocument, new HashSet<int>(cToUpdate.Select(it => it.Element.Id.IntegerValue)), cCheckExisting);
      this.m_pointLocations = cUpdatedPoints;

      var cIds = new List<ElementId>();

      foreach (var it in cToUpdate)
      {
        // Prefers the current definition from Spans and falls back to the one stored on the
        // element.
        SpanDefinition span = cSpans.FirstOrDefault(sp => sp.Id == it.Definition.Id) ?? it.Definition;
        var id = processSpan(span, it.Element, cExisting);
        if (id != null)
          cIds.Add(id);
      }

      // Reattaches the detached points once every updated shape is rebuilt; the method regenerates
      // first so the edge references can resolve.
      resetReferencesToSpanElement(m_revitDocument, cUpdatedReferences);

      foreach(var sp in cToCreate)
      {
        var id = processSpan(sp);
        if (id != null)
          cIds.Add(id);
      }

      // Only span DirectShape ids are returned; the beam instance ids produced by postProcessSpan
      // are not included.
      return cIds;
    }
    /// <summary>
    /// Builds the span geometry, writes it to a new or reused DirectShape, regenerates, swaps the
    /// beam curves for referenced ones, places the beams, then stores span and system data on the
    /// element. It returns null when no geometry can be built, and deletes the existing element
    /// when neither girders nor beams apply.
    /// </summary>
    private ElementId processSpan(SpanDefinition span, DirectShape existing = null, Dictionary<string, List<Tuple<FamilyInstance, BeamInSpanDefinition>>> existingBeams = null)
    {
      var sysReferences = GetSystemReferences(span);
      // Falls back to this system's definition when the span's system has no entry in
      // GirderReferences.
      var currsys = sysReferences?.System ?? m_definition;
      var beamsSystem = GetBeamsSystem(span);
      var beams = GetBeamsInSpan(span, beamsSystem);
      List<Tuple<FamilyInstance, BeamInSpanDefinition>> items = null;
      if (existingBeams != null)
        existingBeams.TryGetValue(span.Id, out items);
      // Offset overrides stored on existing beam instances replace the system offsets for the beam
      // with the same index.
      var expectedOffsets = getOffsetOverrides(beams, items);


      var geo = CreateSpanGeometry(span, Axis, sysReferences, currsys.CrossSectionMode, beams, expectedOffsets);
      if (geo == null)
        return null;
      // Both lists are null when the span is not a girder span and no beams are defined, so
      // nothing is left to draw and any existing element is removed.
      if (geo.Spans == null && geo.Beams == null)
      {
        if (existing != null)
          m_revitDocument.Delete(existing.Id);
        return null;
      }

      // Girder curves get the visible style and beam curves the invisible one.
      // processSpanReferences later groups the element's curves by these two style ids.
      if (geo.Spans != null)
        InfraExtension.setGraphicsStyle(geo.Spans, GraphicsStyleGirderSystem);

      if (geo.Beams != null)
        InfraExtension.setGraphicsStyle(geo.Beams.Where(bm => bm != null), InvisibleGraphicsStyle);

      // Update or Create Dirctshape for the span
      var name = string.Format("{0}:{1}-{2}", currsys.Name, span.PlacementIdAtStart, span.PlacementIdAtEnd);
      // The ApplicationDataId decides whether GetAllSpans reads the element back as a girder span
      // or as a beams system span.
      var objId = span.Type == SpanType.Girder ? GeoID : BeamsSystemID;
      var ds = CreateSpanElement(m_revitDocument, name, processSpanGeometry(geo), objId, existing);
      if (ds == null)
        return null;

      // Regeneration makes the new shape and its edge references available before
      // processSpanReferences reads the geometry back.
      m_revitDocument.Regenerate();

      ds = processSpanReferences(ds, geo);
      //beams demand intersections that were available after regeneration
      var ids = postProcessSpan(ds, beamsSystem, items);

      // The stored span, system and, for beams spans, beams-system data let GetAllSpans and
      // GetRelatedGirderSystems rebuild everything later from the element alone.
      SetSpanData(span, ds.Element);
      SetGirderSytemData(currsys, ds.Element);
      if (span.Type == SpanType.BeamsSystem)
        SetBeamsSytemData(beamsSystem, ds.Element);

      return ds.Element.Id;
    }
    /// <summary>
    /// Collects the offset overrides of existing beams that match the index of the expected beams
    /// </summary>
    /// <param name="beams">beams expected to be created</param>
    /// <param name="items">existing beams to check</param>
    private Dictionary<string, LinearOffsetsData> getOffsetOverrides(List<BeamInSpanDefinition> beams, List<Tuple<FamilyInstance, BeamInSpanDefinition>> items)
    {
      // Returns null when either list is null. Otherwise each expected beam is paired with the
      // existing instance of the same Index. For example, an instance with Index 2 that carries
      // overrides yields an entry under the Id of the expected beam with Index 2.
      if (beams == null || items == null)
        return null;
      var cDat = new Dictionary<string, LinearOffsetsData>();

      foreach(var beam in beams)
      {
        var item = items.FirstOrDefault(it => it.Item2.Index == beam.Index);
        if(item != null)
        {
          var cOverrid = ReadOffsetsOverridesData(item.Item1);
          if (cOverrid != null)
            cDat[beam.Id] = cOverrid;
        }
      }
      return cDat;
    }

    /// <summary>
    /// The explicit BeamsSystem wins; otherwise the system stored with the existing element of the
    /// same span id is used, or null when none is found.
    /// </summary>
    private BeamsSystemDefinition GetBeamsSystem(SpanDefinition span)
    {
      if (BeamsSystem != null)
        return BeamsSystem;
      if (m_items == null)
        return null;
      var match = m_items.FirstOrDefault(it => it.Definition.Id == span.Id && it.BeamsSystem != null);
      if (match == null)
        return null;
      return match.BeamsSystem;
    }
    /// <summary>
    /// Same lookup order as GetBeamsSystem. A symbol taken from an existing element is activated
    /// before use, as Symbol does for the explicit family.
    /// </summary>
    private FamilySymbol GetBeamsSystemFamilySymbol(SpanDefinition span)
    {
      if (BeamsFamily != null)
        return Symbol;
      if (m_items == null)
        return null;
      var match = m_items.FirstOrDefault(it => it.Definition.Id == span.Id && it.BeamFamily != null);
      if (match == null || match.BeamFamily == null)
        return null;
      if (!match.BeamFamily.IsActive)
        match.BeamFamily.Activate();
      return match.BeamFamily;
    }

    /// <summary>
    /// Walks the beam curves by index. A null curve deletes the existing instance with that Index,
    /// and any other curve reuses or creates an instance and tags it with a new
    /// BeamInSpanDefinition. It returns an empty list when there are no beams or no system.
    /// </summary>
    private List<ElementId> postProcessSpan(SpanElement ds, BeamsSystemDefinition system, List<Tuple<FamilyInstance, BeamInSpanDefinition>> existing = null)
    {
      var ids = new List<ElementId>();
      if (ds.Beams == null || system == null)
        return ids;

      for (int i = 0; i < ds.Beams.Count; i++)
      {
        // Existing instances are paired with curves only by their stored Index, which is also how
        // the next run finds them again.
        var oldBeam = existing?.FirstOrDefault(it => it.Item2.Index == i);
        var curve = ds.Beams[i];
        if (curve == null)
        {
          if (oldBeam != null)
            m_revitDocument.Delete(oldBeam.Item1.Id);
          continue;
        }

        var beam = createBeamInstance(ds, system, curve, oldBeam?.Item1);
        if (beam == null)
          continue;
        // OffsetsData records the system offsets, not the per-instance overrides; those stay in
        // the separate offsets entry on the instance.
        var cData = new BeamInSpanDefinition()
        {
          AxisId = ds.Definition.AxisId,
          AxisLabel = ds.Definition.AxisLabel,
          Create = true,
          Id = beam.UniqueId,
          Index = i,
          OffsetsData = system.Offsets,
          SpanId = ds.Definition.Id,
          SpanLabel = string.Format("{0}-{1}", ds.Definition.PlacementIdAtStart, ds.Definition.PlacementIdAtEnd),
        };
        SetBeamInSpanData(cData, beam);
        ids.Add(beam.Id);
      }

      if (existing == null)
        return ids;

      // Existing beams at indices past the new curve count are removed.
      if (ds.Beams.Count < existing.Count)
      {
        //beam count has changed. delete extra
        foreach (var extra in existing.Where(it => it.Item2.Index >= ds.Beams.Count))
        {
          m_revitDocument.Delete(extra.Item1.Id);
        }
      }

      return ids;
    }

    private FamilyInstance createBeamInstance(SpanElement se, BeamsSystemDefinition system, Curve curve, FamilyInstance existing = null)
    {
      // Without a symbol no instance can be made; the error is logged and the curve is skipped.
      var fam = GetBeamsSystemFamilySymbol(se.Definition);
      if (fam == null)
      {
        Application.Instance.logError("GirderSystem: cannot find Family Symbol for span " + se.Definition.Id);
        return null;
      }
      // A reused instance keeps its identity and stored data; only its symbol, parameters and
      // point hosts are refreshed.
      var cInstance = existing ?? AdaptiveComponentInstanceUtils.CreateAdaptiveComponentInstance(m_revitDocument, fam);
      if (cInstance == null)
      {
        Application.Instance.logError("GirderSystem: cannot create FamilyInstance for span " + se.Definition.Id);
        return null;
      }

      if(!cInstance.Symbol.IsEqual(fam))
        cInstance.Symbol = fam;

      var pointRefIds = AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds(cInstance);
      // The family must expose exactly two placement points. Otherwise the instance is deleted,
      // even a reused one, and null is returned.
      if (pointRefIds == null || pointRefIds.Count != 2)
      {
        Application.Instance.logError($"GirderSystem: cannot create FamilyInstance for {fam.Name} using {pointRefIds?.Count ?? 0} points");
        m_revitDocument.Delete(cInstance.Id);
        return null;
      }

      // The section locations at both ends carry the base and deformed systems that parameter
      // evaluation reads.
      var start = SectionLocation.CreateSection(se.XformAtStart.BaseSystem, false, se.Definition.StationAtStart, se.XformAtStart);
      var end = SectionLocation.CreateSection(se.XformAtEnd.BaseSystem, false, se.Definition.StationAtEnd, se.XformAtEnd);
      // Parameters are set before the points are hosted.
      setParametricValues(cInstance, system.Segment.Parameters, start, end, curve);

      for (int i = 0; i < pointRefIds.Count; i++)
      {
        var rpt = m_revitDocument.getElement<ReferencePoint>(pointRefIds[i]);
        if (rpt == null)
          return null;
        // Points are hosted only when the curve carries a reference, which holds for curves
        // swapped in by processSpanReferences.
        if (curve.Reference != null)
        {
          // A new instance, or a point with no recorded location, is hosted at normalized
          // parameter 0 for the first point and 1 for the second. A reused instance keeps the
          // location recorded before its edge host was detached.
          if(existing == null || !m_pointLocations.TryGetValue(rpt.Id, out var pointLocation))
            pointLocation = new PointLocationOnCurve(PointOnCurveMeasurementType.NormalizedCurveParameter, i == 0 ? 0 : 1, PointOnCurveMeasureFrom.Beginning);
          var referrence = m_revitDocument.Application.Create.NewPointOnEdge(curve.Reference, pointLocation);
          if (referrence != null)
            rpt.SetPointElementReference(referrence);

          // Each point gets an orthonormal system whose x axis follows the curve tangent at its
          // end and whose origin is that end point.
          Transform transform = curve.ComputeDerivatives(i == 0 ? 0 : 1, true);
          var partitionCoordinateSystem = GeomFunc.createOrthoNormalAxisBasis(transform.BasisX, c_rad_eps);
          partitionCoordinateSystem.Origin = transform.Origin;
          rpt.SetCoordinateSystem(partitionCoordinateSystem);
        }
      }

      return cInstance;
    }
    /// <summary>
    /// For beams spans, replaces the computed beam curves with the matching curves read back from
    /// the element, because only those carry edge references for hosting. When counts differ, or a
    /// beam has no match, the span is returned unchanged. Null slots are kept so indices stay
    /// aligned.
    /// </summary>
    private SpanElement processSpanReferences(SpanElement ds, SpanGeometry geo)
    {
      if (geo.Beams == null || geo.Definition.Type == SpanType.Girder)
        return ds;

      // ComputeReferences makes each curve carry its Reference, and IncludeNonVisibleObjects makes
      // sure curves that are not displayed are collected too.
      var gOptions = new Options()
      {
        ComputeReferences = true,
        DetailLevel = ViewDetailLevel.Fine,
        IncludeNonVisibleObjects = true
      };
      var collector = new CurveCollector();
      var collectedGeo = collector.collectGeometryObjects(ds.Element.get_Geometry(gOptions));
      var items = collectedGeo.Select(it => it as Curve).ToList();
      var dat = items.GroupBy(cv => cv.GraphicsStyleId.IntegerValue).ToDictionary(gp => gp.Key, gp => gp.ToList());
      dat.TryGetValue(GraphicsStyleGirderSystem.IntegerValue, out var girders);

      if(dat.TryGetValue(InvisibleGraphicsStyle.IntegerValue, out var invisible))
      {
        // One element curve is expected per non-null beam; any difference leaves the original span
        // element as it is.
        if (invisible.Count != geo.Beams.Count( bm => bm != null))
          return ds;
      }
      var dat2 = new SpanElement()
      {
        Definition = geo.Definition,
        Element = ds.Element,
        Spans = girders ?? geo.Spans,
        Beams = new List<Curve>(),
        XformAtStart = geo.XformAtStart,
        XformAtEnd = geo.XformAtEnd,
      };

      for (int i = 0; i < geo.Beams.Count; i++)
      {
        var curve = geo.Beams[i];
        if (curve == null)
        {
          dat2.Beams.Add(null);
          continue;
        }

        var start = curve.GetEndPoint(0);
        // Curves are matched by start point within c_tol. For example, a read-back start of (1, 2,
        // 3.00005) matches a computed start of (1, 2, 3).
        var match = invisible.FirstOrDefault(bm => bm.GetEndPoint(0).IsEqual(start, c_tol));
        if(match == null)
        {
          Application.Instance.logError("Error processing span references.Cannot find source girder.");
          return ds;
        }
        dat2.Beams.Add(match);
      }
      return dat2;
    }
    private GirderSystemReferences GetSystemReferences(SpanDefinition span)
    {
      if (GirderReferences.TryGetValue(span.GirderSystemId, out var references))
        return references;
      return null;
    }
    private List<BeamInSpanDefinition> GetBeamsInSpan(SpanDefinition span, BeamsSystemDefinition current = null)
    {
      current = current ?? BeamsSystem;
      if (current == null)
        return null;
      // Beam lists are keyed by span id in the beams system.
      if (current.Beams.TryGetValue(span.Id, out var beams))
        return beams;
      return null;
    }
    /// <summary>
    /// Girder curves come first, then the non-null beam curves. Null beam slots are dropped here
    /// but stay in the SpanGeometry itself.
    /// </summary>
    private List<GeometryObject> processSpanGeometry(SpanGeometry geometry)
    {
      if (geometry.Beams == null)
        return processSpanGeometry(geometry.Spans);
      if (geometry.Spans == null)
        return processSpanGeometry(geometry.Beams.Where(bm => bm != null).ToList());
      return processSpanGeometry(geometry.Spans.Concat(geometry.Beams.Where(bm => bm != null)).ToList());
    }
    private List<GeometryObject> processSpanGeometry(List<Curve> curves)
    {
      return curves.toGeometryObjects();
    }
    /// <summary>
    /// Runs in two passes. The first sets every parameter, resetting composite ones to their stored
    /// value. The second follows the order from OrderParametersReferencedAxis and regenerates and
    /// rereads the section profile before each parameter, so each value sees the geometry left by
    /// the previous one. It returns false at the first parameter the instance lacks.
    /// </summary>
    private bool setParametricValues(FamilyInstance instance, List<brarerio.model.bridge.SectionParameter> parameters, SectionLocation cs0, SectionLocation cs1, Curve curve)
    {
      ElevationSection undeformed = null;

      bool setParameter(brarerio.model.bridge.SectionParameter param, bool resetRefereces2Axis)
      {
        var rvtParam = instance.LookupParameter(param.name);
        if (rvtParam == null)
        {
          Application.Instance.logError(string.Format("Cannot set parameter values for Component at {0}", cs0.Station));
          return false;
        }
        double? value;
        // Precedence: reset composite values in the first pass, then angular variables measured on
        // the curve, then values evaluated at the station.
        if (resetRefereces2Axis && param.type == brarerio.model.bridge.ParameterVariation.Composite)
          value = param.value; //reset to hardcoded value
        else if (isAngularParameter(param))
          value = getAngleAtPoint(cs0, cs1, param, curve);
        else
          value = getValueAtPoint(cs0, param, undeformed);

        // Writes only when the value differs by more than c_tol, so unchanged parameters cause no
        // document change.
        if (value.HasValue && !rvtParam.AsDouble().isEqual(value.Value, c_tol))
          rvtParam.Set(value.Value);
        return true;
      }

      foreach (var dat in parameters)
      {
        if (!setParameter(dat, true))
          return false;
      }

      var referencedAxis = m_evaluator.OrderParametersReferencedAxis(parameters, mapFromDependentAxis(cs0.Station));
      foreach (var dat in referencedAxis)
      {
        instance.Document.Regenerate();
        undeformed = instance.defineSectionFromProfile();
        if (!setParameter(dat, false))
          return false;
      }
      return true;
    }
    private double? getValueAtPoint(SectionLocation cs, brarerio.model.bridge.SectionParameter param, ElevationSection geometry)
    {
      var station = mapFromDependentAxis(cs.Station);
      // The deformed orientation is passed only when a non-identity deformation exists; otherwise
      // evaluation uses the undeformed section.
      var deformed = cs.Deformation != null && !cs.Deformation.IsIdentity ? cs.DeformedOrientation : null;
      var value = m_evaluator.GetParameterAtStation(station, param, deformed, 0, geometry);
      return value;
    }
    private bool isAngularParameter(brarerio.model.bridge.SectionParameter parameter)
    {
      return parameter.type == brarerio.model.bridge.ParameterVariation.Variable && BeamsSystemItemsProvider.Instance.AngularVariableType.ContainsKey(parameter.variable.name);
    }
    /// <summary>
    /// The Start flag picks the start section and curve parameter 0, otherwise the end section and
    /// parameter 1. The XY flag measures in the plane with normal BasisZ, otherwise BasisY. The
    /// angle runs from the beam tangent to the section x direction, deformed when a deformation
    /// exists. It returns null when the variable is not angular.
    /// </summary>
    private double? getAngleAtPoint(SectionLocation cs0, SectionLocation cs1, brarerio.model.bridge.SectionParameter param, Curve curve)
    {
      if (!BeamsSystemItemsProvider.Instance.AngularVariableType.TryGetValue(param.variable.name, out var angleAt))
        return null;

      var cs = angleAt.HasFlag(BeamsSystemItemsProvider.AngleAtEnd.Start) ? cs0 : cs1;
      var curveParameter = angleAt.HasFlag(BeamsSystemItemsProvider.AngleAtEnd.Start) ? 0.0 : 1.0;
      var normal = angleAt.HasFlag(BeamsSystemItemsProvider.AngleAtEnd.XY) ? cs.Xform.BasisZ : cs.Xform.BasisY;
      var deformed = cs.Deformation != null && !cs.Deformation.IsIdentity ? cs.DeformedOrientation : null;
      var direction = deformed == null ? cs.Xform.BasisX : deformed.BasisX;
      var tangent = curve.ComputeDerivatives(curveParameter, true).BasisX.Normalize();
      var angle = tangent.AngleOnPlaneTo(direction, normal);
      return angle;
    }
    /// <summary>
    /// Builds the axis curve from the axis geometry on every call.
    /// </summary>
    public static List<Curve> CreateSpan(SpanDefinition span, brarerio.model.bridge.Axis axis, Dictionary<string, GirderReferenceDefinition> distributionCurves, CrossSectionTransformationMode mode = CrossSectionTransformationMode.Udeformed)
    {
      var curve = InfraCurveFactory.computeSofGeoCurve(axis.geometry);
      return CreateSpan(span, curve, distributionCurves, mode);
    }
    public static List<Curve> CreateSpan(SpanDefinition span, Curve3d axis, Dictionary<string, GirderReferenceDefinition> distributionCurves, CrossSectionTransformationMode mode = CrossSectionTransformationMode.Udeformed)
    {
      // A beams system span is cloned as a girder span so girder lines are produced. The result is
      // null when references are missing for either placement.
      return CreateSpanGeometry(span.Type == SpanType.Girder ? span : span.CloneAsGirderSystem(), axis, distributionCurves, mode)?.Spans;
    }
    /// <summary>
    /// Computes girder lines or beam lines between two placements. It maps the reference geometry
    /// at each placement into the coordinate system there and pairs equal-index subdivisions of the
    /// start and end curves. It returns null without references for both placements.
    /// </summary>
    private static SpanGeometry CreateSpanGeometry(SpanDefinition span, Curve3d axis, Dictionary<string, GirderReferenceDefinition> distributionCurves, CrossSectionTransformationMode mode = CrossSectionTransformationMode.Udeformed, List<BeamInSpanDefinition> beams = null, Dictionary<string, LinearOffsetsData> offsets = null)
    {
      if (distributionCurves == null)
        return null;
      // References are keyed by placement Guid, and both ends must have one.
      if (!distributionCurves.TryGetValue(span.PlacementIdAtStart.Guid, out var startReference) || !distributionCurves.TryGetValue(span.PlacementIdAtEnd.Guid, out var endReference))
        return null;

      // The start placement's orientation is applied to both ends and defaults to vertical.
      var orientation = startReference.Placement.default_orientation ?? brarerio.model.bridge.PlacementOrientation.Vertical;
      var undeformed = mode == CrossSectionTransformationMode.Udeformed;
      var isVertical = orientation == brarerio.model.bridge.PlacementOrientation.Vertical;
      // Undeformed mode takes the axis derivatives at the station; other modes take the
      // placement's own coordinate system.
      var sysAtStart = undeformed ? InfraCurveFactory.getDerivativesAtStation(axis, startReference.Placement.station, isVertical) : InfraCurveFactory.getPlacementCoordinateSystem(axis, startReference.Placement);
      var sysAtEnd = undeformed ? InfraCurveFactory.getDerivativesAtStation(axis, endReference.Placement.station, isVertical) : InfraCurveFactory.getPlacementCoordinateSystem(axis, endReference.Placement);
      Transform deformedAtStart = null;
      Transform deformedAtEnd = null;
      // For deformed modes, both end systems are derived from the pair of stations together. The
      // deformed systems then replace the base systems when points are transformed.
      if (!undeformed)
      {
        var csysAtStart = InfraCurveFactory.getDerivativesAtStation(axis, startReference.Placement.station, false);
        var csysAtEnd = InfraCurveFactory.getDerivativesAtStation(axis, endReference.Placement.station, false);
        var stations = new List<CurveStation>()
        {
          new CurveStation() { Parameter = startReference.Placement.station, Point = sysAtStart.Origin, Psys = sysAtStart, Csys = csysAtStart, PlacamentRotation = InfraCurveFactory.hasPlacementDistortion(startReference.Placement) },
          new CurveStation() { Parameter = endReference.Placement.station, Point = sysAtEnd.Origin, Psys = sysAtEnd, Csys = csysAtEnd, PlacamentRotation = InfraCurveFactory.hasPlacementDistortion(endReference.Placement) }
        };
        deformedAtStart = ShopDrawingEngine.defineCoordinateSystem(startReference.Placement.station, csysAtStart, sysAtStart, stations, mode, orientation, true).Item2;
        deformedAtEnd = ShopDrawingEngine.defineCoordinateSystem(endReference.Placement.station, csysAtEnd, sysAtEnd, stations, mode, orientation, true).Item2;
      }

      var startDomain = BrareRio.Revit.Interval.create(startReference.Geometry.domain());
      var endDomain = BrareRio.Revit.Interval.create(endReference.Geometry.domain());
      // Both reference domains are subdivided with the same Layout and paired by position; Zip
      // stops at the shorter list. For example, four parameters on each curve give four lines with
      // indices 0 to 3.
      var divisions = startDomain.subdivide(span.Layout).Zip(endDomain.subdivide(span.Layout), (a, b) => new { a, b });
      var createBeams = span.Type == SpanType.BeamsSystem && beams != null;
      var spans = span.Type == SpanType.Girder ? new List<Curve>() : null;
      var beamCurves = createBeams ? new List<Curve>() : null;

      int index = -1;
      foreach (var division in divisions)
      {
        index++;
        var ptStart = new Point3d();
        var ptEnd = new Point3d();
        var drStart = new Vector3d();
        var drEnd = new Vector3d();
        // The reference curves are evaluated in section coordinates, and the results become model
        // points through the end transforms.
        startReference.Geometry.eval(division.a, ptStart, drStart);
        endReference.Geometry.eval(division.b, ptEnd, drEnd);
        var xformStart = deformedAtStart ?? sysAtStart;
        var xformEnd = deformedAtEnd ?? sysAtEnd;

        if (span.Type == SpanType.Girder)
          spans.Add(Autodesk.Revit.DB.Line.CreateBound(xformStart.OfPoint(ptStart.ToXYZ()), xformEnd.OfPoint(ptEnd.ToXYZ())));

        if (!createBeams)
          continue;

        // When no beam definition has this index, a new one is built from the first beam that has
        // offsets. With no such template the slot stays null.
        var beam = beams.FirstOrDefault(bm => bm.Index == index);
        if (beam == null)
        {
          if (!beams.Any(bm => bm.OffsetsData != null))
          {
            beamCurves.Add(null);
            continue;
          }
          var template = beams.First(bm => bm.OffsetsData != null);
          beam = new BeamInSpanDefinition()
          {
            AxisId = template.AxisId,
            AxisLabel = template.AxisLabel,
            Index = index,
            OffsetsData = template.OffsetsData,
            SpanId = template.SpanId,
            SpanLabel = template.SpanLabel,
            Create = true
          };
        }
        // A beam marked not to be created still takes a null slot so later indices stay aligned.
        if (!beam.Create)
        {
          beamCurves.Add(null);
          continue;
        }

        // Overrides read from an existing instance take precedence over the definition offsets.
        if (offsets == null || !offsets.TryGetValue(beam.Id, out var beamOffsets))
          beamOffsets = beam.OffsetsData;

        var offsetAtStart = beamOffsets.Start.AsVector();
        var offsetAtEnd = beamOffsets.End.AsVector();
        // Only the Y and Z parts of the offsets move the point within the section before it is
        // transformed; X is handled below.
        var beamStart = xformStart.OfPoint(ptStart.ToXYZ() + offsetAtStart.YZ());
        var beamEnd = xformEnd.OfPoint(ptEnd.ToXYZ() + offsetAtEnd.YZ());
        Curve beamLine = Autodesk.Revit.DB.Line.CreateBound(beamStart, beamEnd);
        // A non-zero X offset slides each end along the beam line to a plane normal to the section
        // x axis, placed X units along that axis from the end point.
        if (!offsetAtStart.X.isEqual(0, c_tol) || !offsetAtEnd.X.isEqual(0, c_tol))
        {
          var sLn = Line3d.create(beamStart.ToPoint(), beamEnd.ToPoint());

          // constructs a plane at the point and returns the result of the intersection
          XYZ computeIntersectionPoint(Transform sys, XYZ vec, XYZ origin)
          {
            var vec1 = sys.BasisX.Normalize().ToVector();
            var xform = Xform.translation(vec1 * vec.X); //get the coordinates in sys
            var planeAt = new InfinitePlane(origin.ToPoint().transform(xform), vec1);
            double par1 = 0;
            double par2 = 0;
            if (!sLn.intersectWith(planeAt, ref par1, ref par2, Curve3d.EvaluationMode.Extrapolation) || !par2.isEqual(0, c_tol))
              return null;
            Xform cSys = new Xform();
            sLn.eval(par1, cSys, Curve3d.EvaluationMode.Extrapolation);
            return cSys.origin().ToXYZ();
          }

          // Example: a start offset X of 0.5 moves the start plane 0.5 along the start section's x
          // axis, and the intersection of the extended beam line with that plane becomes the new
          // start.
          var intersectionAtStart = computeIntersectionPoint(sysAtStart, offsetAtStart, beamStart);
          var intersectionAtEnd = computeIntersectionPoint(sysAtEnd, offsetAtEnd, beamEnd);
          // If either intersection fails, the unadjusted line is kept.
          if (intersectionAtStart != null && intersectionAtEnd != null)
            beamLine = Autodesk.Revit.DB.Line.CreateBound(intersectionAtStart, intersectionAtEnd);
        }
        beamCurves.Add(beamLine);
      }

      return new SpanGeometry()
      {
        Definition = span,
        Spans = spans,
        Beams = beamCurves,
        XformAtStart = new DeformationMatrix() { BaseSystem = sysAtStart, DeformedSystem = deformedAtStart, Shear = null },
        XformAtEnd = new DeformationMatrix() { BaseSystem = sysAtEnd, DeformedSystem = deformedAtEnd, Shear = null }
      };
    }
    #region Referenced Axes data

    /// <summary>
    /// Collect the Parameters that use axes from the Building model. For backward compatibility
    /// This modifies the model but this time it uses the default variables (Revit API restriction)
    /// Modifying the Model seems dangerous but it should be a one-time operation. After defining this, the
    /// referenced axes are stored in the GirderSystemSerializableDefinition. Removing referenced Axis in the Revit model will
    /// default the parameter to zero. In this ocassion the Revit parameter value can be modified for correct results
    /// </summary>
    public static Dictionary<string, GirderReferenceDefinition> DefineGirderReferences(GirderSystemDefinition definition, FamilySymbol fam, ParameterEvaluator evaluator = null)
    {
      if (definition == null)
        return null;
      var axis = definition.Segment.Axis;

      if (evaluator == null)
        evaluator = new ParameterEvaluator(axis);
      var defs = new Dictionary<string, GirderReferenceDefinition>();
      // Only associated curves drawn with the "BrareRio_Girder_Reference" line style take part;
      // each is cloned.
      Func<List<AssociatedCurve>, List<Curve>> transform = curves => curves.Where(cv => cv.Element != null && cv.Element.LineStyle.Name == "BrareRio_Girder_Reference")
                                                                           .Select(cv => cv.GeometryCurve.Clone()).ToList(); //for some reason new elements are oriented incorrectly

      // When every parameter is constant the section does not vary, so one reference built at the
      // segment start placement is shared by all placements. Otherwise the family is evaluated at
      // each placement's station.
      var referenceAtCreation = definition.Segment.Parameters.All(param => param.type == brarerio.model.bridge.ParameterVariation.Constant);
      Curve3d reference = null;
      if (referenceAtCreation)
      {
        var geo = GetFamilyGeometryAtStation<Curve>(fam, definition.Segment.start_placement.station, definition.Segment.Parameters, evaluator, transform);
        reference = DefineGirderReferenceGeometry(geo, definition.ParameterizationMode, definition.Offsets);
        if (reference == null)
          return null;
      }

      foreach (var p in axis.placements)
      {
        var reference2 = referenceAtCreation ? reference : DefineGirderReferenceGeometry(GetFamilyGeometryAtStation<Curve>(fam, p.station, definition.Segment.Parameters, evaluator, transform), definition.ParameterizationMode, definition.Offsets);


        // Placements whose reference cannot be built get no entry, and CreateSpanGeometry returns
        // null for spans that touch them.
        if (reference2 != null)
          defs[p.uid] = new GirderReferenceDefinition()
          {
            Placement = p,
            Geometry = reference2
          };
      }
      return defs;
    }
    /// <summary>
    /// Opens the family for editing, selects or creates the type named like the symbol, sets the
    /// parameters for the station and collects associated curves ordered by id. The transform turns
    /// those curves into the result. The transaction is rolled back so the family stays unchanged,
    /// and the family document is closed without saving even on failure.
    /// </summary>
    internal static List<T> GetFamilyGeometryAtStation<T>(FamilySymbol fam, double station, List<brarerio.model.bridge.SectionParameter> parameters, ParameterEvaluator evaluator, Func<List<AssociatedCurve>, List<T>> transform)
    {
      if (fam == null)
        return null;
      List<T> toRet = null;
      Document fDoc = null;
      try
      {
        //set family parameters
        var fmd = new FamilyDocumentManager();
        // The failure processor covers only the call that opens the family document.
        using (new InfraApplicationFailureProcessor(fam.Document.Application))
        {
          fDoc = fmd.editFamily(fam.Document, fam.Family);
        }

        if (fDoc == null)
          return null;
        using (var transaction = new InfraFamilyCreationTransaction(fDoc, "setParameter"))
        {
          transaction.Start();
          //get default type or active
          if (fDoc.FamilyManager.CurrentType == null || fDoc.FamilyManager.CurrentType.Name != fam.Name)
          {
            var type = fDoc.FamilyManager.getFamilyType(fam) ?? fDoc.FamilyManager.NewType(fam.Name); //we'll end up with activated family type
            fDoc.FamilyManager.CurrentType = type;
          }
          setFamilyParameters(fDoc, station, parameters, evaluator);
          // Ordering by id keeps the output order stable between stations, which matters when
          // curves are later joined into loops.
          var curves = fDoc.collectAssociateCurves().OrderBy(cv => cv.Id).ToList();
          toRet = transform(curves);
          transaction.RollBack();
        }
      }
      finally
      {
        fDoc?.Close(false);
      }
      return toRet;
    }
    /// <summary>
    /// Family document counterpart of setParametricValues: a reset pass, then referenced-axis
    /// parameters in evaluator order, each using a section rebuilt from the current associated
    /// curves. Missing or non-double parameters are skipped without notice.
    /// </summary>
    private static void setFamilyParameters(Document fDoc, double station, List<brarerio.model.bridge.SectionParameter> parameters, ParameterEvaluator evaluator)
    {
      var fm = fDoc.FamilyManager;
      ElevationSection undeformed = null;

      //we need to reset some parameters before actual calculation and construction
      //side effect of using Revit Curve as Shoelace point
      // once the shoelace is created, changing the parameters referenced to a shoelace reference makes the shoelace to move.
      // Unlike creaing it from scrath hard coded values are used as reference and everything works as it should

      void setParameter(brarerio.model.bridge.SectionParameter dat, bool resetRefereces2Axis)
      {
        var param = fm.get_Parameter(dat.name);
        if (param == null || param.StorageType != StorageType.Double)
          return;
        if (resetRefereces2Axis && dat.type == brarerio.model.bridge.ParameterVariation.Composite)
        {
          fm.Set(param, dat.value); //reset to hardcoded value, dat.value is composite value, composite mode parameters should work
          return;
        }

        var newVal = evaluator.GetParameterAtStation(station, dat, null, 0, undeformed);
        // Only writes when the value changed by more than c_tol, which avoids extra regenerations.
        if (!newVal.HasValue || fm.CurrentType.AsDouble(param).Value.isEqual(newVal.Value, c_tol))
          return;
        fm.Set(param, newVal.Value);
      }

      foreach (var dat in parameters)
      {
        setParameter(dat, true); //reset to fixed values when necessary
      }

      var referemcedAxis1 = evaluator.OrderParametersReferencedAxis(parameters, station);
      var curves = referemcedAxis1.Any() ? fDoc.collectAssociateCurves().OrderBy(cv => cv.Id).ToList() : null;

      foreach (var dat in referemcedAxis1)
      {
        // Setting a parameter can invalidate the collected curves, so they are collected again
        // before the next section is built.
        if(curves.Any(cv => !cv.IsValidObject))
          curves = fDoc.collectAssociateCurves().OrderBy(cv => cv.Id).ToList();

        var geo = curves.Select(cv => cv.GeometryCurve.Clone()).ToList();
        undeformed = geo.defineSectionFromProfile();
        setParameter(dat, false);
      }
    }
    #endregion //Referenced Axes data

    #region storedData
    public static SpanDefinition ReadSpanData(Element element)
    {
      var dat = new InfraElementDictionaryAccess(element);
      // Returns null when the element carries no span data. A missing Id gets a fresh Guid that is
      // not written back, and invalid placement ids are rebuilt from the plain placement values.
      dat.deserializeFromDictionary(SpanDefinition.Sof_Key, out SpanDefinition cDat);

      if (cDat == null)
        return cDat;
      if (string.IsNullOrEmpty(cDat.Id))
        cDat.Id = Guid.NewGuid().ToString();//this should never happen
      if (cDat.PlacementIdAtStart == null || !cDat.PlacementIdAtStart.IsValid)
        cDat.PlacementIdAtStart = new PlacementId(cDat.PlacementAtStart);
      if (cDat.PlacementIdAtEnd == null || !cDat.PlacementIdAtEnd.IsValid)
        cDat.PlacementIdAtEnd = new PlacementId(cDat.PlacementAtEnd);
      return cDat;
    }
    public static void SetSpanData(SpanDefinition span, Element element)
    {
      if (span == null || element == null)
        return;
      var dat = new InfraElementDictionaryAccess(element);
      dat.serializeToDictionary(SpanDefinition.Sof_Key, span);
    }
    public static GirderSystemDefinition ReadGirderSytemData(Element element)
    {
      var dat = new InfraElementDictionaryAccess(element);
      dat.deserializeFromDictionary(GirderSystemSerializableDefinition.Sof_Key, out GirderSystemSerializableDefinition cDat);
      if (cDat == null)
        return null;

      // Repairs each stored span the same way ReadSpanData does, before the serializable form is
      // converted to a definition.
      cDat.Spans?.ForEach(sp =>
      {
        if (string.IsNullOrEmpty(sp.Id))
          sp.Id = Guid.NewGuid().ToString();//this should never happen
        if (sp.PlacementIdAtStart == null || !sp.PlacementIdAtStart.IsValid)
          sp.PlacementIdAtStart = new PlacementId(sp.PlacementAtStart);
        if (sp.PlacementIdAtEnd == null || !sp.PlacementIdAtEnd.IsValid)
          sp.PlacementIdAtEnd = new PlacementId(sp.PlacementAtEnd);
      });

      return cDat?.toDefinition();
    }
    public static void SetGirderSytemData(GirderSystemDefinition system, Element element)
    {
      if (system == null || element == null)
        return;
      var dat = new InfraElementDictionaryAccess(element);
      dat.serializeToDictionary(GirderSystemSerializableDefinition.Sof_Key, system.asSerializable());
    }
    public static List<RelatedSpanItem> GetRelatedSpans(string girderSystem, Document rvtDoc)
    {
      var items = GetAllSpans(rvtDoc);
      // Filters all spans in the document down to those whose GirderSystemId equals the given id.
      if (!items.Any())
        return items;
      return items.Where(sp => sp.Definition.GirderSystemId == girderSystem).ToList();
    }

    public static BeamInSpanDefinition ReadBeamInSpanData(Element element)
    {
      var dat = new InfraElementDictionaryAccess(element);
      dat.deserializeFromDictionary(BeamInSpanDefinition.Sof_Key, out BeamInSpanDefinition cDat);

      return cDat;
    }
    public static void SetBeamInSpanData(BeamInSpanDefinition span, Element element)
    {
      if (span == null || element == null)
        return;
      var dat = new InfraElementDictionaryAccess(element);
      dat.serializeToDictionary(BeamInSpanDefinition.Sof_Key, span);
    }
    public static void RemoveBeamInSpanData(Element element)
    {
      if (element == null)
        return;
      var dat = new InfraElementDictionaryAccess(element);
      // Removes both the beam link and any offset overrides, so the instance is no longer
      // collected as a beam.
      dat.removeFromDictionary(BeamInSpanDefinition.Sof_Key);
      dat.removeFromDictionary(LinearOffsetsData.Sof_Key);
    }

    public static LinearOffsetsData ReadOffsetsOverridesData(Element element)
    {
      var dat = new InfraElementDictionaryAccess(element);
      dat.deserializeFromDictionary(LinearOffsetsData.Sof_Key, out LinearOffsetsData cDat);

      return cDat;
    }

    public static BeamsSystemDefinition ReadBeamsSytemData(Element element)
    {
      var dat = new InfraElementDictionaryAccess(element);
      dat.deserializeFromDictionary(BeamsSystemSerializableDefinition.Sof_Key, out BeamsSystemSerializableDefinition cDat);
     
      return cDat?.toDefinition();
    }
    public static void SetBeamsSytemData(BeamsSystemDefinition system, Element element)
    {
      if (system == null || element == null)
        return;
      var dat = new InfraElementDictionaryAccess(element);
      dat.serializeToDictionary(BeamsSystemSerializableDefinition.Sof_Key, system.asSerializable());
    }
    public static List<RelatedSpanItem> GetAllSpans(Document rvtDoc)
    {
      var items = new List<RelatedSpanItem>();

      // Only DirectShapes tagged with this application's id and one of the two span data ids are
      // read. A beams system is attached only when its family symbol resolves among the document's
      // families. Duplicate span ids keep the first element found.
      var girders = rvtDoc.collectElements<DirectShape>();
      if (!girders.Any())
        return items;
      var allFamilies = rvtDoc.collectElements<Family>();
      items = girders.Select(ds =>
                         {
                           if (ds.ApplicationId != StructuralHelper.s_AppID || (ds.ApplicationDataId != GeoID && ds.ApplicationDataId != BeamsSystemID))
                             return null;
                           var span = ReadSpanData(ds);
                           if (span == null)
                             return null;
                           var it = new RelatedSpanItem() { Definition = span, Element = ds };
                           var system = ReadBeamsSytemData(ds);
                           if (system == null)
                             return it;
                           var family = system.setFamilySymbol(allFamilies);
                           if (family == null)
                             return it;
                           it.BeamsSystem = system;
                           it.BeamFamily = family;
                           return it;
                         }).Where(it => it != null)
                          .GroupBy(it => it.Definition.Id)
                          .Select(it => it.First()).ToList();
      return items;
    }
    public static List<RelatedGirderSystem> GetRelatedGirderSystems(Document rvtDoc, brarerio.model.bridge.Axis axis, List<DependentAxisDefinition> dependentAxes = null)
    {
      // Spans are limited to the given axis and grouped by GirderSystemId; each system definition
      // is read from the first element of its group.
      var items = GetAllSpans(rvtDoc).Where(sp => sp.Definition.AxisId == axis.uid).ToList();
      if (!items.Any())
        return new List<RelatedGirderSystem>();
      var related = items.GroupBy(it => it.Definition.GirderSystemId)
                         .Select(it =>
                         {
                           var def = ReadGirderSytemData(it.First().Element);
                           if (def == null)
                             return null;
                           def.Segment.UpdateFromAxis(axis);
                           def.Locations.UpdateFromAxis(axis);
                           // A reversed segment is swapped and its offsets exchanged and negated.
                           // For example, start 120 and end 80 with start offset 2 and end offset
                           // -1 become start 80 and end 120 with start offset 1 and end offset -2.
                           if(def.Segment.start_placement.station > def.Segment.end_placement.station)
                           {
                             var pt2 = def.Segment.start_placement;
                             def.Segment.start_placement = def.Segment.end_placement;
                             def.Segment.end_placement = pt2;
                             if(def.Segment.start_offset != null || def.Segment.end_offset != null)
                             {
                               var so = def.Segment.start_offset;
                               def.Segment.start_offset = - def.Segment.end_offset;
                               def.Segment.end_offset = -so;
                             }
                           }

                           // Parameter variables are replaced by the axis variables of the same
                           // name.
                           foreach ( var para in def.Segment.Parameters)
                           {
                             var cVar = axis.variables.FirstOrDefault(v => v.name == para.variable.name);
                             if (cVar != null) //update building variables. they are all axis. BridgeDeckModeler does not write building variables
                               para.variable = cVar;
                           }
                           // The vertical-section flag follows the first placement's default
                           // orientation when one is set.
                           if (axis.placements.Any() && axis.placements.First().default_orientation.HasValue)
                             def.VerticalSections = axis.placements.First().default_orientation == brarerio.model.bridge.PlacementOrientation.Vertical;

                           if(def.DependentAxis != null && dependentAxes != null)
                           {
                             // The dependent axis definition is replaced by the matching one
                             // supplied by the caller, rebound to this axis.
                             var axisDef = dependentAxes.FirstOrDefault(ax => def.DependentAxis.AxisId == ax.AxisId && def.DependentAxis.Id == ax.Id);
                             if(axisDef != null)
                             {
                               axisDef.Axis = axis;
                               axisDef.AxisId = axis.uid;
                               def.DependentAxis = axisDef;
                             }
                           }

                           // The system's spans are rebuilt from its elements and refreshed from
                           // the axis.
                           def.Spans = it.Select(sp => sp.Definition).ToList();
                           def.Spans.ForEach(sp => sp.UpdateFromAxis(axis));
                           var ret = new RelatedGirderSystem() { Definition = def, Spans = it.ToList() };
                           return ret;
                         })
                         .Where(it => it != null).ToList();
      return related;
    }

    /// <summary>
    /// Detaches every placement point of the given instances that is hosted on an edge by clearing
    /// its host parameter. It does not check which element owns the edge and returns nothing for
    /// reattachment.
    /// </summary>
    public static void RemoveReferencesToSpanElement(List<FamilyInstance> instances)
    {
      if (instances == null || !instances.Any())
        return;

      var rvtDoc = instances.First().Document;
       var points = instances.SelectMany(it => AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds(it).Select(pt => new { id = it.Id.IntegerValue, rpt = pt })
                                            .Select(jt => new { id = jt.id, pt = rvtDoc.getElement<ReferencePoint>(jt.rpt) })).ToList();

      var references = new Dictionary<ElementId, Tuple<Reference, PointLocationOnCurve>>();
      var updated = new Dictionary<ElementId, PointLocationOnCurve>();

      foreach (var it in points)
      {
        var pt = it.pt;
        var param = pt.get_Parameter(BuiltInParameter.REFERENCE_POINT_HOST_PARAM);
        if (param != null && !param.IsReadOnly && param.HasValue && param.AsInteger() != 0)
        {
          var preference = pt.GetPointElementReference() as PointOnEdge;
          if (preference != null && preference.LocationOnCurve != null)
          {
            var rf = preference.GetEdgeReference();
            if (rf != null)
            {
              param.Set(0); //reset it will be set back to valid reference after the object mofifications
            }
          }
        }
      }
    }
    public static void RemoveSpanReferences(List<RelatedSpanItem> items)
    {
      if (!items.Any())
        return;
      var rvtDoc = items.First().Element.Document;

      // Points hosted on edges of these span elements are detached first; with an empty update set
      // every such point lands in the returned references.
      var (references, updated) = removeReferencesToSpanElement(rvtDoc, new HashSet<int>(items.Select(it => it.Element.Id.IntegerValue)), new HashSet<int>());

      var gOptions = new Options()
      {
        ComputeReferences = true,
        DetailLevel = ViewDetailLevel.Fine,
        IncludeNonVisibleObjects = true
      };
      // Each span shape is rewritten with just the first curve group whose style category does not
      // match the fixed value used by InvisibleGraphicsStyle, so beam curves are dropped from the
      // shape.
      foreach (var it in items)
      {
        var collector = new CurveCollector();
        var collectedGeo = collector.collectGeometryObjects(it.Element.get_Geometry(gOptions));
        var curves = collectedGeo.Select(it1 => it1 as Curve).Where(it1 => it1 != null).ToList();
        var dat = curves.GroupBy(cv => cv.GraphicsStyleId.IntegerValue).ToDictionary(gp => gp.Key, gp => gp.ToList());

        if (dat.Any())
        {
          var items2 = dat.FirstOrDefault(gp =>
                                           {
                                             var gps = rvtDoc.getElement<GraphicsStyle>(new ElementId(gp.Key));
                                             if (gps == null)
                                               return false;
                                             return gps.GraphicsStyleCategory != null && gps.GraphicsStyleCategory.Id.IntegerValue != -2000064;
                                           });

          if(items2.Value != null )
            it.Element.SetShape(items2.Value.toGeometryObjects());
        }
      }
    }
    #endregion storedData

    #region CurveManipulation
    /// <summary>
    /// Orders the section curves into contiguous loops
    /// </summary>
    /// <param name="sectionCurves">section curves at start definition of distribution definitions</param>
    public static List<Autodesk.Revit.DB.Curve> ProcessGirderReferenceCurves(List<Curve> sectionCurves)
    {
      // Returns null for empty input or when the loops found do not account for every input curve.
      // Each loop is made contiguous, and if any loop fails the ungrouped loop order is kept. The
      // loops are returned as one flat list.
      if (sectionCurves == null || !sectionCurves.Any())
        return null;

      var groupedCurver = sectionCurves.defineCurveLoops(1e-08, 10);
      if (groupedCurver == null || groupedCurver.Sum(lp => lp.Count) != sectionCurves.Count)
      {
        // Unable to split the section curves into loops.
        //Using an uncontiguous array will probably cause problems
        Application.Instance.logWarning("GirderSystem: Cannot define section loops");
        return null;
      }
      var curveLoops = groupedCurver.Select(lp => (IList<Curve>)lp.makeContiguous(1e-09)).ToList(); //we make a copy
      if (curveLoops.Any(it => it == null))
        curveLoops = groupedCurver.Select(lp => lp as IList<Curve>).ToList();// if failed, fall back

      return curveLoops.SelectMany(it => it).ToList();
    }
    /// <summary>
    /// Defines and orientates the borefer curve that defines distribution reference
    /// according to the compisite variable or boundery curves
    /// </summary>
    /// <param name="sectionCurves">section curves at start definition of distribution definitions</param>
    /// <param name="mode">geometrical parameterization mode: linear, horizontal projection, uniform distribution or axis</param>
    public static Curve3d DefineGirderReferenceGeometry(List<Curve> sectionCurves, ParametrizationMode mode, LinearOffsetsData offsets = null)
    {
      // Each reference curve is tessellated, converted in the given parameterization mode and
      // appended to a polycurve. X offsets then trim the polycurve or extend it with straight
      // extrapolated pieces.
      var curves = ProcessGirderReferenceCurves(sectionCurves);
      if (curves == null)
        return null;

      var poly = PolyCurve3d.create();

      Curve3d extrapolate(double p0, double p1)
      {
        var pt0 = new Point3d();
        var pt1 = new Point3d();
        var dr0 = new Vector3d();
        var dr1 = new Vector3d();
        poly.eval(p0, pt0, dr0, Curve3d.EvaluationMode.Extrapolation);
        poly.eval(p1, pt1, dr1, Curve3d.EvaluationMode.Extrapolation);
        var cVal = InfraCurveFactory.CreateAsGeoCurve(new List<Autodesk.Revit.DB.XYZ>(2) { pt0.ToXYZ(), pt1.ToXYZ() }, mode);
        return cVal;
      }
      foreach (var it in curves)
      {
        // In horizontal projection mode vertical lines are skipped, since they have no horizontal
        // length.
        if (mode == ParametrizationMode.HorizontalProjection && it is Autodesk.Revit.DB.Line && it.ComputeDerivatives(0, true).BasisX.Normalize().isParallel(Autodesk.Revit.DB.XYZ.BasisZ, c_tol))
          continue;

        var geo = InfraCurveFactory.CreateAsGeoCurve(it.Tessellate().ToList(), mode);
        if (geo == null)
        {
          Application.Instance.logError("GirderSystem: Cannot convert reference geometry.");
          return null;
        }

        poly.push_back(geo);
      }

      var orientation = InfraCurveFactory.SofGeoCoordinateSystem;
      // The polycurve's local Z is set to the Z axis of the shared geo coordinate system.
      poly.setLocalZ(new Vector3d(orientation.BasisZ.X, orientation.BasisZ.Y, orientation.BasisZ.Z));

      // With both X offsets zero within c_tol, the untrimmed polycurve is returned.
      if (offsets == null || (offsets.Start.OffsetXValue.isEqual(0, c_tol) && offsets.End.OffsetXValue.isEqual(0, c_tol)))
        return poly;

      // Offsets move the domain ends. For example, domain [0,10] with start offset 1 and end
      // offset -2 trims to [1,8].
      var domain = poly.domain();
      var start = domain.start() + offsets.Start.OffsetXValue;
      var end = domain.end() + offsets.End.OffsetXValue;
      if (domain.contains(start) && domain.contains(end))
        return poly.trim(new BrareRio.Geometry.Interval(start, end));

      // An end outside the domain gets a straight piece between extrapolated points. For example,
      // start offset -1 on [0,10] prepends a piece from parameter -1 to 0.
      var ps = domain.contains(start) ? null : extrapolate(start, domain.start());
      var pe = domain.contains(end) ? null : extrapolate(domain.end(), end);

      var poly2 = PolyCurve3d.create();
      if (ps != null)
        poly2.push_back(ps.duplicate());
      int n = poly.nCurves();
      double s = domain.start();
      // Segments that end before start are skipped and the loop stops at the first one that begins
      // after end. Segments holding start or end are trimmed in local parameters, so segment [4,8]
      // with start 5 is trimmed to [1,4]. Others are copied whole.
      for (int i = 0; i < n; i++)
      {
        var cr = poly.at(i);
        var dm = poly.domain(i);
        if (dm.end().isLess(start + c_tol))
          continue;
        if (dm.start().isGreater(end - c_tol))
          break;

        if (dm.contains(start, -c_tol) || dm.contains(end, -c_tol))
        {
          var idom = new BrareRio.Geometry.Interval(System.Math.Max(start, dm.start()) - dm.start(), System.Math.Min(end, dm.end()) - dm.start());
          poly2.push_back(cr.trim(idom).duplicate());
        }
        else
          poly2.push_back(cr.duplicate());
      }
      if (pe != null)
        poly2.push_back(pe.duplicate());

      return poly2;
    }
    #endregion CurveManipulation

    #region revit modeling

    private static DirectShape CreateSpanElement(Document rvtDoc, string name, ShapeBuilder geometry, DirectShape existing = null)
    {
      var appID = StructuralHelper.s_AppID;
      var objID = GirderSystem.GeoID;
      var cVal = existing ?? DirectShape.CreateElement(rvtDoc, new ElementId(GirderSystemCategory));
      cVal.ApplicationId = appID;
      cVal.ApplicationDataId = objID;
      cVal.SetName(name);
      cVal.SetShape(geometry);
      return cVal;
    }
    /// <summary>
    /// Reuses the given DirectShape or creates one in the structural framing category, then stamps
    /// the application ids, name and shape. SpanElement wraps it without any geometry lists.
    /// </summary>
    private static SpanElement CreateSpanElement(Document rvtDoc, string name, List<GeometryObject> geometry, string objId, DirectShape existing = null)
    {
      var appID = StructuralHelper.s_AppID;
      var cVal = existing ?? DirectShape.CreateElement(rvtDoc, new ElementId(GirderSystemCategory));
      cVal.ApplicationId = appID;
      cVal.ApplicationDataId = objId;
      cVal.SetName(name);
      cVal.SetShape(geometry);
      return new SpanElement() { Element = cVal };
    }
    /// <summary>
    /// Regenerates so the rebuilt shapes exist, then rehosts each stored point at its saved
    /// location. A point whose reference no longer resolves to geometry stays unhosted.
    /// </summary>
    private static void resetReferencesToSpanElement(Document rvtDoc, Dictionary<ElementId, Tuple<Reference, PointLocationOnCurve>> references)
    {
      rvtDoc.Regenerate();

      foreach (var it in references)
      {
        var pt = rvtDoc.getElement<ReferencePoint>(it.Key);
        if (pt != null)
        {
          var ct = rvtDoc.getElement(it.Value.Item1);
          if (ct != null)
          {
            var cur = ct.GetGeometryObjectFromReference(it.Value.Item1);
            if (cur == null)
              continue;
            var reference = rvtDoc.Application.Create.NewPointOnEdge(it.Value.Item1, it.Value.Item2);
            if (reference != null)
              pt.SetPointElementReference(reference);
          }
        }
      }
    }
    private Dictionary<string, List<Tuple<FamilyInstance, BeamInSpanDefinition>>> collectExistingBeams()
    {
      return CollectExistingBeams(m_revitDocument);
    }
    /// <summary>
    /// Reads every adaptive instance that carries BeamInSpanDefinition data and groups them by
    /// SpanId. Instances without that data are ignored.
    /// </summary>
    public static Dictionary<string, List<Tuple<FamilyInstance, BeamInSpanDefinition>>> CollectExistingBeams(Document rvtDoc)
    {
      var instances = rvtDoc.getAdaptiveFamilyInstances(2);
      
      var cOut = instances.Select(it =>
                                  {
                                    var cdat = ReadBeamInSpanData(it);
                                    if (cdat == null)
                                      return null;
                                    return Tuple.Create(it, cdat);
                                  })                       
                          .Where(it => it != null)
                          .GroupBy(it => it.Item2.SpanId)
                          .ToDictionary(it => it.Key, it => it.ToList());

      return cOut;
    }

    /// <summary>
    /// existing holds the ids of host elements whose edges should be released, and toUpdate holds
    /// the ids of instances whose points are being kept in place. Each hosted point on such an edge
    /// is detached. Points of toUpdate instances go to the second dictionary as a location only,
    /// and all others go to the first with their edge reference so they can be reattached. Both are
    /// empty when existing is empty.
    /// </summary>
    private static (Dictionary<ElementId, Tuple<Reference, PointLocationOnCurve>>, Dictionary<ElementId, PointLocationOnCurve>) removeReferencesToSpanElement(Document rvtDoc, HashSet<int> existing, HashSet<int> toUpdate)
    {
      if (!existing.Any())
        return (new Dictionary<ElementId, Tuple<Reference, PointLocationOnCurve>>(), new Dictionary<ElementId, PointLocationOnCurve>());

      var instances = rvtDoc.getAdaptiveFamilyInstances(1, (a, b) => a >= b);

      var points = instances.SelectMany(it => AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds(it).Select(pt => new { id = it.Id.IntegerValue, rpt = pt })
                                            .Select(jt => new { id = jt.id, pt = rvtDoc.getElement<ReferencePoint>(jt.rpt) })).ToList();

      var references = new Dictionary<ElementId, Tuple<Reference, PointLocationOnCurve>>();
      var updated = new Dictionary<ElementId, PointLocationOnCurve>();

      foreach (var it in points)
      {
        var pt = it.pt;
        var param = pt.get_Parameter(BuiltInParameter.REFERENCE_POINT_HOST_PARAM);
        // A non-zero host parameter marks a point that is currently hosted; setting it to zero
        // frees the point before its host geometry changes.
        if (param != null && !param.IsReadOnly && param.HasValue && param.AsInteger() != 0)
        {
          var preference = pt.GetPointElementReference() as PointOnEdge;
          if (preference != null && preference.LocationOnCurve != null)
          {
            var rf = preference.GetEdgeReference();
            if (rf != null && existing.Contains(rf.ElementId.IntegerValue))
            {
              param.Set(0); //reset it will be set back to valid reference after the object mofifications
              if (!toUpdate.Contains(it.id))
              {
                references[pt.Id] = Tuple.Create(rf, preference.LocationOnCurve);
              }
              else
              {
                updated[pt.Id] = preference.LocationOnCurve;
              }
            }
          }
        }
      }
      return (references, updated);
    }
    #endregion revit modeling
    private static Solid createCurvesAs2dSolid(IList<Curve> curves, ElementId materialId = null)
    {
      BRepBuilder breps = new BRepBuilder(BRepType.OpenShell);
      foreach (Curve curve in curves)
      {
        var derivatives = curve.ComputeDerivatives(0, true);
        var dirc = derivatives.BasisX.Normalize();

        var partitionCoordinateSystem = GeomFunc.createOrthoNormalSystem(dirc);
        var dist = 1;

        var translation1 = Transform.CreateTranslation(partitionCoordinateSystem.BasisY * dist);
        var translation2 = Transform.CreateTranslation(partitionCoordinateSystem.BasisY * -dist);
        var curve2 = curve.CreateTransformed(translation1);
        var curve3 = curve.CreateTransformed(translation2);
        var loop = new CurveLoop();
        loop.Append(curve2);
        var loop2 = new CurveLoop();
        loop2.Append(curve3);
        var curves1 = new List<CurveLoop>() { loop, loop2 };
        Solid solid = GeometryCreationUtilities.CreateLoftGeometry(curves1, new SolidOptions(ElementId.InvalidElementId, ElementId.InvalidElementId));
        if (solid == null || solid.Faces.Size == 0)
          continue;
        var firstFace = solid.Faces.get_Item(0);
        var surface = BRepBuilderSurfaceGeometry.Create(firstFace.GetSurface(), null);
        var faceId = breps.AddFace(surface, false);
        var loopId = breps.AddLoop(faceId);
        // add new edges from outer loop
        var edges = new List<BRepBuilderGeometryId>();
        foreach (var edge in firstFace.GetEdgesAsCurveLoops().SelectMany(it => it))
        {
          var e = BRepBuilderEdgeGeometry.Create(edge);
          var id = breps.AddEdge(e);
          edges.Add(id);
        }
        foreach (var edgeId in edges)
        {
          breps.AddCoEdge(loopId, edgeId, false);
        }
        breps.FinishLoop(loopId);
        breps.FinishFace(faceId);
        if (materialId != null && materialId != ElementId.InvalidElementId)
          breps.SetFaceMaterialId(faceId, materialId);
      }
      var result = breps.Finish();
      if (result == BRepBuilderOutcome.Failure)
      {
        Application.Instance.logError("Cannot create Face as solid");
        return null;
      }
      var solid2 = breps.GetResult();
      return solid2;
    }
    private static List<Solid> createCurvesAsSolid(IList<Curve> curves, ElementId materialId = null, ElementId graphicstyle = null)
    {
      var solids = new List<Solid>();
      foreach (Curve curve in curves)
      {
        var derivatives = curve.ComputeDerivatives(0, true);
        var dirc = derivatives.BasisX.Normalize();
        var partitionCoordinateSystem = GeomFunc.createOrthoNormalSystem(dirc);
        var dist = 1;
        var translation1 = Transform.CreateTranslation(partitionCoordinateSystem.BasisZ * dist);
        var translation2 = Transform.CreateTranslation(partitionCoordinateSystem.BasisZ * -dist);
        var curve2 = curve.CreateTransformed(translation1);
        var curve3 = curve;
        var loop = new CurveLoop();
        loop.Append(curve2);
        var loop2 = new CurveLoop();
        loop2.Append(curve3);
        var curves1 = new List<CurveLoop>() { loop, loop2 };
        var solid = GeometryCreationUtilities.CreateLoftGeometry(curves1, new SolidOptions(materialId ?? ElementId.InvalidElementId, graphicstyle ?? ElementId.InvalidElementId));
        if (solid == null || solid.Faces.Size == 0)
          continue;

        solids.Add(solid);
      }
      return solids;
    }
  }
}
