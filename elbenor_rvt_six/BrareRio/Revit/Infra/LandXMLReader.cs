/*
 * Reads a LandXML file and turns one of its alignments into an Axis model plus a
 * SupplementaryAxisDefinition. ParseSource must run first: it loads m_xml, checks the root,
 * Alignment and Units elements, and records the unit system and the linear, angular and direction
 * units that later parsing depends on. SetupAlignment then lists every alignment/profile pair in a
 * dialog, stores the chosen node in m_node and, when updating, the picked axis in ExistingAxis.
 * CreateAxis builds the plan view from the CoordGeom children, takes origin and direction from the
 * first element, trims to the chosen station range, attaches the profile rebuilt from PVI data,
 * checks the end point against the file and fills or remaps placements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Geometry;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.Infra.Dialogs;
using BrareRio.Utils;
using Math = System.Math;
using System.Xml;
using BrareRio.DBUtils;
using brarerio.model.bridge;

namespace BrareRio.Revit.Infra
{
  /// <summary>
  /// ExternalAxisReader specialised for LandXML; it overrides ParseSource, SetupAlignment,
  /// CreateAxis and the numeric parse so that the INF token is understood.
  /// </summary>
  public class LandXMLReader : ExternalAxisReader
  {
    /// <summary>
    /// Loaded once by ParseSource and then queried by SetupAlignment and CreateAxis; nothing else
    /// writes to it.
    /// </summary>
    private XmlDocument m_xml;
    /// <summary>
    /// Alignment picked in the dialog, set by SetupAlignment and used by CreateAxis when the import
    /// data carries no SelectedAlignment.
    /// </summary>
    private LandXmlAlignmentNode m_node;
    /// <summary>
    /// Unit used by getDirection to turn dir/dirStart attribute text into internal angles; radians
    /// until ParseSource reads directionUnit.
    /// </summary>
    private DisplayUnitType m_directionUnit;
    /// <summary>
    /// Both approximation values start from the StructuralComponent defaults and are replaced by
    /// stored project data in initializeAccuracySettings; InterpolationTolerance is the limit
    /// checkAccuracy compares end points against.
    /// </summary>
    private double InterpolationDistance { get; set; } = StructuralComponent.s_DefaultInterpolationDistance;
    private double InterpolationTolerance { get; set; } = StructuralComponent.s_DefaultinterpolationTolerance;
    
    /// <summary>
    /// Element names and attribute values below are compared with C# string equality, so matching
    /// is exact and case-sensitive.
    /// </summary>
    private const string c_landxml         = "LandXML";
    private const string c_AlignmentsTag   = "Alignments";
    private const string c_UnitsTag        = "Units";
    private const string c_ImperialTag     = "Imperial";
    private const string c_MetricTag       = "Metric";
    private const string c_linearUnitTag   = "linearUnit";
    private const string c_elevationUnitTag   = "elevationUnit";
    private const string c_heightUnitTag   = "heightUnit";
    private const string c_angularUnitTag  = "angularUnit";
    private const string c_directionUnitTag  = "directionUnit";
    /// <summary>
    /// Unit attribute values; kilometer and mile do not get a unit of their own, getLinearUnits
    /// sets m_isKilometer for them instead.
    /// </summary>
    private const string c_kilometerTag    = "kilometer";
    private const string c_meterTag        = "meter";
    private const string c_centimeterTag   = "centimeter";
    private const string c_millimeterTag   = "millimeter";
    private const string c_radiansTag      = "radians";
    private const string c_gradsTag        = "grads";
    /// <summary>
    /// Matched as the whole attribute value, including the space.
    /// </summary>
    private const string c_decimaldegreesTag  = "decimal degrees";
    private const string c_decimalddmmssTag  = "decimal dd.mm.ss";
    private const string c_footTag         = "foot";
    private const string c_USSurveyFootTag = "USSurveyFoot";
    private const string c_inchTag         = "inch";
    private const string c_mileTag         = "mile";
    
    private const string c_CoordinateSystemTag  = "CoordinateSystem";
    
    private const string c_AlignmentTag  = "Alignment";
    /// <summary>
    /// Start station of the alignment; read into PlanView.station.
    /// </summary>
    private const string c_stationTag    = "staStart";
    private const string c_hGeometryTag  = "CoordGeom";
    /// <summary>
    /// dir is tried first and dirStart second when getOrigin needs a direction from text.
    /// </summary>
    private const string c_directionTag  = "dir";
    private const string c_directionStartTag = "dirStart";
    private const string c_directionEndTag   = "dirEnd";
    private const string c_LineTag         = "Line";
    private const string c_CurveTag        = "Curve";
    private const string c_CurveTypeTag    = "crvType";
    /// <summary>
    /// Of the spiral type values, getSpiral dispatches only clothoid, bloss, sinusoid and cosine;
    /// any other value yields null, which makes the whole horizontal alignment fail.
    /// </summary>
    private const string c_ArcTag          = "arc";
    private const string c_SpiralTag       = "Spiral";
    private const string c_SpiralTypeTag   = "spiType";
    private const string c_ClothoidTag     = "clothoid";
    private const string c_BlossTag        = "bloss";
    private const string c_BiquadraticTag  = "biquadratic";
    private const string c_CosineTag       = "cosine";
    private const string c_CubicTag        = "cubic";
    private const string c_SinusoidTag     = "sinusoid";
    private const string c_CubicParabolaTag  = "cubicParabola";
    private const string c_WeinerBogenTag    = "weinerBogen";
    private const string c_StartTag        = "Start";
    private const string c_EndTag          = "End";
    private const string c_CenterTag       = "Center";
    /// <summary>
    /// PI point; when present getOrigin takes the start direction as the line from Start toward it.
    /// </summary>
    private const string c_IntersectionTag = "PI";
    /// <summary>
    /// parse returns positive infinity for this token, and getTransitionCurve turns an infinite
    /// radius into a null radius.
    /// </summary>
    private const string c_INFTag          = "INF";
    private const string c_lengthTag       = "length";
    private const string c_ChordTag        = "chord";
    private const string c_radiusTag       = "radius";
    private const string c_radiusStartTag  = "radiusStart";
    private const string c_radiusEndTag    = "radiusEnd";
    private const string c_rotTag          = "rot";
    /// <summary>
    /// Any non-empty rot value other than cw negates the radius, so ccw gives a negative radius.
    /// </summary>
    private const string c_clockwiseTag       = "cw";
    private const string c_counterclockwiseTag = "ccw";

    private const string c_ProfileTag = "Profile";
    private const string c_ProfAlignTag = "ProfAlign";

    /// <summary>
    /// Profile child elements recognised by getElevationPoint; any other child of ProfAlign is
    /// skipped with a warning.
    /// </summary>
    private const string c_PviTag = "PVI";
    private const string c_ParaCurveTag = "ParaCurve";
    private const string c_CircCurveTag = "CircCurve";
    private const string c_UnsymParaCurveTag = "UnsymParaCurve";
    private const string c_lengthInTag = "lengthIn";
    private const string c_lengthOutTag = "lengthOut";
    

    /// <summary>
    /// Reader-local curve kind used only by computeCrests; it is separate from
    /// brarerio.model.bridge.VerticalCurveType, and None is the default left on plain PVI points.
    /// </summary>
    enum VerticalCurveType { None, Parabolic, Circular, Asymmetrical }

    /// <summary>
    /// Ctor.
    /// </summary>
    /// <param name="file"></param>
    /// <param name="rvtDoc"></param>
    public LandXMLReader(string file, Document rvtDoc) : base(file, rvtDoc)
    {
      // Empty document until ParseSource loads the file.
      m_xml = new XmlDocument();
      m_node = null;
      // Direction text read before ParseSource has run is interpreted as radians.
      m_directionUnit = DisplayUnitType.DUT_RADIANS;
      // Must follow the base constructor so the stored tolerances replace the defaults.
      initializeAccuracySettings(rvtDoc);
    }
    /// <summary>
    /// Read the raw approximation preferences data from the stored project data.
    /// </summary>
    /// <param name="rvtDoc">The Revit document.</param>
    private void initializeAccuracySettings(Document rvtDoc) {
      // Without a document the default interpolation values stay in place.
      if (rvtDoc is null)
        return;
      var dictionaryAccess = new ProjectDictionaryAccess(rvtDoc);
      // When the out value comes back null the defaults are kept.
      dictionaryAccess.deserializeFromDictionary(AxisApproximationData.Sof_Key, out AxisApproximationData axisApprox);
      if (!(axisApprox is null)) {
        // Only the raw absolute tolerance of each stored value is taken.
        this.InterpolationDistance = axisApprox.InterpolationDistance.RawAbsoluteTol;
        this.InterpolationTolerance = axisApprox.InterpolationTolerance.RawAbsoluteTol;
      }
    }

    /// <summary>
    /// Read the underlying LandXml document and converting it into an internal format.
    /// </summary>
    /// <param name="message">Any message.</param>
    /// <returns>True if parsing was successful.</returns>
    public override bool ParseSource(ref string message)
    {
      // Reset first so that any early return leaves the reader invalid; CreateAxis refuses to run
      // while m_isValid is false.
      m_isValid = false;
      try {
        // Load failures such as a missing file or malformed XML are caught, logged, and reported
        // by appending a localised text to message.
        m_xml.Load(m_path);
      }
      catch (Exception e) {
        BrareRio.Application.Instance.logError("Cannot load LandXml file: " + e.Message);
        message += InfraResources.Instance.Provider.GetString("SIX_AXIS_IMPORT_LANDXML_CANNOT_LOAD");
        return false;
      }
      // The root element must be named exactly LandXML.
      if (m_xml.DocumentElement == null || m_xml.DocumentElement.Name != c_landxml) {
        message += InfraResources.Instance.Provider.GetString("SIX_AXIS_IMPORT_LANDXML_NOT_VALID");
        return false;
      }
      // - - - - - - - - - - - - - - - - - - - - - - - - -
      var  nodes = m_xml.GetElementsByTagName(c_AlignmentTag);
      if (nodes.Count == 0) {
        message += InfraResources.Instance.Provider.GetString("SIX_AXIS_IMPORT_LANDXML_NO_ALIGNMENT");
        return false;
      }
      // Only the first Units element is used later; further ones are ignored.
      nodes = m_xml.GetElementsByTagName(c_UnitsTag);
      if (nodes.Count == 0) {
        message += InfraResources.Instance.Provider.GetString("SIX_AXIS_IMPORT_LANDXML_NO_UNITS");
        return false;
      }

      var list = nodes.ToList();
      // Besides existing, the first Units element must have at least one child, since that child
      // carries the unit attributes.
      if (!list.Any() || list.First().ChildNodes.Count == 0) {
        message += InfraResources.Instance.Provider.GetString("SIX_AXIS_IMPORT_LANDXML_NO_UNITS");
        return false;
      }
      // The first child of Units (Metric or Imperial) holds the unit attributes read below.
      var unit = list.First().FirstChild;

      // Order matters: getLinearUnits reads m_unitSystem for its fallbacks, so the unit system
      // must be set before it.
      m_unitSystem   = getUnitSystem(unit);
      m_lengthUnit   = getLinearUnits(unit);
      m_angleUnit    = getAnglularUnits(unit);
      m_directionUnit = getDirectionUnits(unit);
      // Set only after every unit has been read, so a failure above leaves the reader invalid.
      m_isValid = true;
      return m_isValid;
    }

    /// <summary>
    /// Convert LandXml unit type into Revit formatted values.
    /// </summary>
    /// <param name="nd">The Xml node.</param>
    /// <returns>UnitSystem.</returns>
    private UnitSystem getUnitSystem(XmlNode nd)
    {
      // Any element name other than Metric or Imperial is logged and treated as Metric.
      switch (nd.Name) {
        case c_MetricTag :
          return UnitSystem.Metric;
        case c_ImperialTag :
          return UnitSystem.Imperial;
      }
      BrareRio.Application.Instance.logWarning("Undefined unit System: " + nd.Name);
      return UnitSystem.Metric;
    }

    /// <summary>
    /// Convert the Xml unit type formatted for length values.
    /// </summary>
    /// <param name="nd">The Xml node.</param>
    /// <returns>DisplayUnitType.</returns>
    private DisplayUnitType getLinearUnits(XmlNode nd)
    {
      var attrs = nd.Attributes;
      var att   = attrs.GetNamedItem(c_linearUnitTag);
      // Without linearUnit the length unit follows the system: decimal feet for anything not
      // Metric, meters otherwise.
      if(att == null) {
        BrareRio.Application.Instance.logWarning("Linear Units are not defined");
        return m_unitSystem != UnitSystem.Metric ? DisplayUnitType.DUT_DECIMAL_FEET 
                                                 : DisplayUnitType.DUT_METERS;
      }
      switch (att.Value) {
        case c_meterTag :
          return DisplayUnitType.DUT_METERS;
        case c_centimeterTag :
          return DisplayUnitType.DUT_CENTIMETERS;
        case c_millimeterTag :
          return DisplayUnitType.DUT_MILLIMETERS;
        case c_footTag:
        // US survey feet and international feet both map to decimal feet.
        case c_USSurveyFootTag :
          return DisplayUnitType.DUT_DECIMAL_FEET;
        case c_inchTag :
          return DisplayUnitType.DUT_DECIMAL_INCHES;
        // For mile or kilometer the flag is set and the unit comes from the system; Imperial with
        // mile, for example, yields DUT_DECIMAL_FEET with m_isKilometer true.
        case c_mileTag :
        case c_kilometerTag :
          m_isKilometer = true;
          return m_unitSystem != UnitSystem.Metric ? DisplayUnitType.DUT_DECIMAL_FEET 
                                                   : DisplayUnitType.DUT_METERS;
      }
      BrareRio.Application.Instance.logWarning("Undefined units: " + att.Value);
      // Unrecognised values are logged and returned as UNDEFINED.
      return DisplayUnitType.UNDEFINED;
    }

    /// <summary>
    /// Convert the Xml unit type formatted for angle measures.
    /// </summary>
    /// <param name="nd">The Xml node.</param>
    /// <returns>DisplayUnitType.</returns>
    private DisplayUnitType getAnglularUnits(XmlNode nd)
    {
      var attrs = nd.Attributes;
      var att = attrs.GetNamedItem(c_angularUnitTag);
      // Without angularUnit angles are taken as radians.
      if (att == null) {
        BrareRio.Application.Instance.logWarning("Anglular Units are not defined");
        return DisplayUnitType.DUT_RADIANS;
      }
      switch (att.Value) {
        case c_radiansTag:
          return DisplayUnitType.DUT_RADIANS;
        case c_gradsTag:
          return DisplayUnitType.DUT_GRADS;
        case c_decimaldegreesTag:
          return DisplayUnitType.DUT_DECIMAL_DEGREES;
        // The dd.mm.ss form maps to DUT_DEGREES_AND_MINUTES.
        case c_decimalddmmssTag:
          return DisplayUnitType.DUT_DEGREES_AND_MINUTES;
      }
      BrareRio.Application.Instance.logWarning("Undefined units: " + att.Value);
      return DisplayUnitType.UNDEFINED;
    }

    /// <summary>
    /// Convert the Xml unit type formatted for direction measures.
    /// </summary>
    /// <param name="nd">The Xml node.</param>
    /// <returns>DisplayUnitType.</returns>
    private DisplayUnitType getDirectionUnits(XmlNode nd)
    {
      var attrs = nd.Attributes;
      // Same value mapping as getAnglularUnits but read from directionUnit; the result feeds
      // getDirection through m_directionUnit.
      var att = attrs.GetNamedItem(c_directionUnitTag);
      if (att == null) {
        BrareRio.Application.Instance.logWarning("Direction Units are not defined");
        return DisplayUnitType.DUT_RADIANS;
      }
      switch (att.Value) {
        case c_radiansTag:
          return DisplayUnitType.DUT_RADIANS;
        case c_gradsTag:
          return DisplayUnitType.DUT_GRADS;
        case c_decimaldegreesTag:
          return DisplayUnitType.DUT_DECIMAL_DEGREES;
        case c_decimalddmmssTag:
          return DisplayUnitType.DUT_DEGREES_AND_MINUTES;
      }
      BrareRio.Application.Instance.logWarning("Undefined units: " + att.Value);
      return DisplayUnitType.UNDEFINED;
    }

    /// <summary>
    /// Create the <see cref="Axis"/> object from the LandXML alignments.
    /// </summary>
    /// <param name="data">The data provided by import process.</param>
    public override (Axis, SupplementaryAxisDefinition) CreateAxis(ExternalAxisImportData data)
    {
      // Import data of any other type produces no axis.
      if (!(data is LandXmlImportData pcData))
        return (null, null);

      // The dialog selection wins; m_node, set by SetupAlignment, is the fallback.
      var selectedNode = pcData.SelectedAlignment ?? m_node;
      var nd = selectedNode.Node;
      var position = pcData.SelectedPosition;

      if (!m_isValid || nd == null)
        return (null, null);

      // Reusing the uid of ExistingAxis makes the result replace that axis rather than appear as a
      // new one.
      var axis = new Axis()
      {
        uid = ExistingAxis == null ? Guid.NewGuid().ToString() : ExistingAxis.uid
      };

      axis.geometry.geometry_type = GeometryType.Plan_view;

      // nodeMapping maps each plan curve index to the index of the CoordGeom child it came from,
      // needed because getArc may split one Curve element into several curves.
      PlanView planData = getHorizontalAlignmentAndNodeMapping(nd, out var nodeMapping);
      if (planData == null) {
        BrareRio.Application.Instance.logWarning("No horizontal Alignment found in LandXml file: " + m_xml.Name);
        return (null, null);
      }
      // Origin and direction come from the first CoordGeom element; when they cannot be read a
      // default PlanViewOrigin is used.
      planData.origin = getOrigin(nd, position) ?? new PlanViewOrigin();

      // Station range of the whole plan: staStart 100 with element lengths 50 and 30 gives [100,
      // 180].
      var horixontalRange = Interval.create(planData.station, planData.station + planData.curves.Sum(cv => cv.length));
      // Intersection of the requested range with the plan range; requesting [120, 200] on [100,
      // 180] gives [120, 180].
      var domain          = Interval.create(Math.Max(pcData.StationStartValue, horixontalRange.I0), Math.Min(pcData.StationEndValue, horixontalRange.I1));
      // A range no longer than the short-curve tolerance is rejected.
      if (domain.length().isEqual(0d, GeomFunc.ShortCurveTolerance + c_tol)) {
        BrareRio.Application.Instance.logError("Invalid domain: st=" + pcData.StationStart + ", end=" + pcData.StationEnd);
        return (null, null);
      }
      
      // True only when the request covers the whole plan within c_tol; then no trimming is done.
      var isValidDomain = horixontalRange.I0.isEqual(domain.I0, c_tol) && horixontalRange.I1.isEqual(domain.I1, c_tol);

      var idx = (-1, -1);
      // EntireEntities trims by whole elements; the untrimmed curve is built first so the origin
      // can be taken from the kept part afterwards.
      if (!isValidDomain && pcData.EntireEntities) {
        var planCurve = InfraCurveFactory.computeSofGeoCurve(planData, null);
        // trimAlignment changes planData in place and returns it, with idx holding the first and
        // last kept curve indexes.
        planData      = trimAlignment(planData, pcData.StationStartValue, pcData.StationEndValue, out idx);

        // Curve indexes are turned into CoordGeom child indexes because checkAccuracy indexes XML
        // children; an index with no entry is kept as it is.
        if (nodeMapping.TryGetValue(idx.Item1, out int ns))
          idx.Item1 = ns;
        if (nodeMapping.TryGetValue(idx.Item2, out int ne))
          idx.Item2 = ne;

        // Cut the full curve to the stations of the kept elements so the origin below is the start
        // point and direction of the first kept element.
        planCurve = planCurve.trim(new BrareRio.Geometry.Interval(planData.station, planData.station + planData.curves.Sum(cv => cv.length)));
        var tempCurve = InfraCurveFactory.toGeoCurve(planCurve, true, c_tol, 0.0005, false);
        planData.origin = getOrigin(tempCurve, position, false) ?? new PlanViewOrigin();
      }

      // The start station is split by defineStationMembers into kmBase and stBase; the plan is
      // restated from stBase, and kmBase later becomes StationingBeginning.
      var (kmBase, stBase) = InfraExtension.defineStationMembers(0, planData.station, Units);
      var stationStart = stBase;
      planData.station = stationStart;
      // Length of the kept curves; the end placement sits this far after the start.
      var domainLength = planData.curves.Sum(cv => cv.length);

      // Add geometry plan
      axis.geometry.plan_view = planData;

      // A null profile name selects the first ProfAlign of the alignment.
      var elevData = getVerticalAlignment(nd, selectedNode.ProfileName);
      if (elevData != null )
      {
        var offset = InfraExtension.toStationingBase(kmBase, Units);
        // Profile stations are shifted by the same base as the plan so both use one station
        // reference.
        elevData.points.ForEach(pt => pt.station -= offset);
        elevData.start_elevation = GetStartElevation(position);
        axis.geometry.elevation_view = elevData;
      }

      // idx stays (-1, -1) unless whole-element trimming happened, in which case checkAccuracy
      // uses the last and first CoordGeom children.
      checkAccuracy(nd, planData, position, idx);

      // Exact trimming: stations are made relative to the kilometer base, e.g. a base of 1000 and
      // a request of 1120 to 1180 give st = 120 and end = 180.
      if (!isValidDomain && !pcData.EntireEntities) {
        double kmst = InfraExtension.toStationingBase(kmBase, Units);
        var st  = pcData.StationStartValue - kmst;
        var end = pcData.StationEndValue   - kmst;

        // The plan and profile are combined so the trim cuts both at the same stations.
        var sofCurve = InfraCurveFactory.computeSofGeoCurve(planData, elevData);
        sofCurve = sofCurve.trim(new BrareRio.Geometry.Interval(st, end));
        // In AlignmentLocation mode the trimmed curve is moved so that it starts at the origin.
        if (position == AlignmentPosition.AlignmentLocation) {
          var xform = BrareRio.Geometry.Xform.translation(sofCurve.startPoint().asVector().reverse());
          sofCurve.transform(xform);
        }
        // From here the axis is described by the explicit curve; plan curves and profile points
        // are cleared and only the origin and station of the plan view are refreshed.
        axis.geometry.curve = InfraCurveFactory.ToCurveDefinition(sofCurve);

        planData.curves.Clear();
        elevData?.points.Clear();
        // recompute curve
        var tempCurve = InfraCurveFactory.toGeoCurve(sofCurve, true, c_tol, 0.0005, false);
        planData.origin = getOrigin(tempCurve, position, false) ?? new PlanViewOrigin();
        planData.station   = st;
        // The placements below use the trimmed range.
        stationStart = st;
        domainLength = end - st;
      }

      // A new axis gets two placements, id 0 at the start and id 1 at the end of the range, and a
      // freshly generated axis name.
      if (ExistingAxis == null) {
        axis.placements.Add(new Placement()
        {
          id = "0",
          station = stationStart,
          type = brarerio.model.bridge.Type.Standard,
          uid = Guid.NewGuid().ToString(),
          default_orientation = PlacementOrientation.Increasing
        });
        axis.placements.Add(new Placement()
        {
          id = "1",
          station = stationStart + domainLength,
          type = brarerio.model.bridge.Type.Standard,
          uid = Guid.NewGuid().ToString(),
          default_orientation = PlacementOrientation.Increasing
        });
        axis.id = InfraExtension.encodeAxisId(InfraExtension.getNewAxisName(m_revitDocument));
      }
      // update existing axis
      else {
        // Updating keeps the existing placements, id and variables; only stations outside the new
        // interval are moved.
        axis.placements = ExistingAxis.placements;
        axis.id         = ExistingAxis.id;
        axis.variables  = ExistingAxis.variables;

        // variables and placements
        var exSofCurve = InfraCurveFactory.computeSofGeoCurve(ExistingAxis.geometry);
        var exSofIntrvl = Interval.create(exSofCurve.domain().minVal(), exSofCurve.domain().maxVal());
        var intrvl= Interval.create(stationStart, stationStart + domainLength);
        // Linear map from the old curve domain onto the new interval: old [0, 100] and new [50,
        // 250] send station 25 to 50 + 200 × 0.25 = 100.
        double mapStation(double s) { return intrvl.I0 + intrvl.length() * (s - exSofIntrvl.I0) / exSofIntrvl.length(); };
        // placements
        foreach (var pl in axis.placements) {
          // Placements already inside the new interval keep their station.
          if (!intrvl.contains(pl.station))
            pl.station = mapStation(pl.station);
        }
        // variables
        foreach (var vr in axis.variables) {
          // A variable is remapped only when none of its points lies in the new interval; if any
          // point lies inside, every point of it stays.
          if (vr.points.Any(pt => intrvl.contains(pt.station))) {
            continue;
          }
          vr.points.ForEach(pt => pt.station = mapStation(pt.station));
        }
      }

      // The coordinate system follows the chosen position, and kmBase is passed on as the
      // stationing beginning.
      var supplementaryData = new SupplementaryAxisDefinition()
      {
        AxisUid = axis.uid,
        CoordinateSystem = toCoordinateSystemType(position),
        CreatePlacementRepresentation = true,
        StationingBeginning = kmBase
      };
      return (axis, supplementaryData);
    }

    /// <summary>
    /// Trim the given horizontal curve to domain defined by given ranges.
    /// </summary>
    /// <param name="hdata">The horizontal curve to trim.</param>
    /// <param name="st">Start station parameter.</param>
    /// <param name="end">End station parameter.</param>
    /// <param name="idx">The computed index</param>
    /// <returns></returns>
    private PlanView trimAlignment(PlanView hdata, double st, double end, out (int, int) idx)
    {
      // compute stations
      var stList = InfraCurveFactory.getStastions(hdata);
      // s is one before the first station strictly greater than st; with stations [0, 50, 80, 120]
      // and st = 60 the first greater is 80 at index 2, so s = 1.
      var s = stList.FindIndex(sta => sta.isGreater(st)) - 1;
      // e is one before the first station that reaches end within c_tol; with end = 100 the first
      // such station is 120 at index 3, so e = 2 and elements 1 and 2 are kept.
      var e = stList.FindIndex(sta => (sta + c_tol).isGreaterOrEqual(end)) - 1;
      // s is negative both when st lies before the first station and when no station is greater;
      // either way trimming starts at the first element.
      if(s < 0) {
        BrareRio.Application.Instance.logWarning($"Cannot find curves on domanin: st={st}, end={end}");
        s = 0;
      }
      // When no station reaches end, the last element is kept as the end.
      if(e < 0) {
        BrareRio.Application.Instance.logWarning($"Cannot find curves on domanin: st={st}, end={end}");
        e = hdata.curves.Count - 1;
      }
      // The start station moves forward by the lengths of the dropped leading elements.
      hdata.station += hdata.curves.Take(s).Sum(cv => cv.length);
      hdata.curves = hdata.curves.Skip(s).Take(e - s + 1).ToList();
      idx.Item1 = s;
      idx.Item2 = e;
      return hdata;
    }

    /// <summary>
    /// The location and direction of the alignment isn't defined by LandXML.
    /// The location is usually the coordinates of the start curve. However
    /// alignment data can be re-located in order to fit generic spatial rules.
    /// </summary>
    /// <param name="source">The Xml source node.</param>
    /// <param name="baseSystem">The base system the source data is coresponding to.</param>
    /// <returns>PlanViewOrigin.</returns>
    private PlanViewOrigin getOrigin(XmlNode source, AlignmentPosition baseSystem)
    {
      // Origin and direction are read from the first child of the first CoordGeom element only.
      var child = source.ChildNodes.ToList();
      if (!child.Any())
        return null;
      var coord = child.FirstOrDefault(nd => nd.Name == c_hGeometryTag);
      if (coord == null) {
        return null;
      }

      var start = coord.ChildNodes.ToList().FirstOrDefault();
      if (start == null)
        return null;

      // Alignment position
      string dirTxt = start.Attributes.GetNamedItem(c_directionTag)?.Value;
      if (string.IsNullOrEmpty(dirTxt))
        dirTxt = start.Attributes.GetNamedItem(c_directionStartTag)?.Value;

      XYZ pt = XYZ.Zero;
      var (s, e, c, i) = getCurvePoints(start);
      // AlignmentLocation keeps the point at zero so the alignment starts at the local origin;
      // other positions use the Start point from the file.
      if (s != null && baseSystem != AlignmentPosition.AlignmentLocation) {
        pt = new XYZ(s.X, s.Y, s.Z);
      }

      // Direction
      XYZ dir = null;
      if (s != null) {
        // With a PI point the start tangent points from Start toward PI.
        if (i != null) {
          dir = (i - s).Normalize();
        }
        else if(c != null) {
          // With a Center point an arc is built around the origin with p0 as its x axis; the
          // tangent at the start parameter is the start direction, and only that tangent is used,
          // so the arc's position does not matter.
          Arc arc = null;
          try {
            var radius = s.DistanceTo(c);
            var p0 = (s - c).Normalize();
            var p1 = (e - c).Normalize();
            // Using p0 × p1 as the normal makes the measured angle run from p0 to p1 the short way
            // round.
            var center = p0.CrossProduct(p1).Normalize();
            var angle = p0.AngleOnPlaneTo(p1, center);
            var x = center.CrossProduct(p0);
            arc = Arc.Create(XYZ.Zero, radius, 0, angle, p0, x);
          }
          catch(Exception ex) { BrareRio.Application.Instance.logWarning("Cannot coumpute arc from points: " + ex.Message); }
          if(arc != null) {
            dir = arc.ComputeDerivatives(arc.GetEndParameter(0), false).BasisX.Normalize();
          }
        }
        else {
          // Without Center or PI the element is treated as straight from Start to End.
          dir = (e - s).Normalize();
        }
      }

      // Fallback: the angle is measured from the X axis, so a direction of π/2 radians gives (0,
      // 1, 0); without any text the direction is the zero vector.
      if(dir == null) {
        if (!string.IsNullOrEmpty(dirTxt)) {
          var angle = getDirection(dirTxt);
          dir = new XYZ(Math.Cos(angle), Math.Sin(angle), 0);
        }
        else {
          dir = XYZ.Zero;
        }
      }

      // Point and direction are moved into the coordinate system chosen by the position.
      pt  = FromSystemCoordinates(pt, baseSystem);
      dir = FromSystemDirection(dir, baseSystem);

      // Only X and Y are kept; the Z of the start point is dropped.
      var origin = new PlanViewOrigin()
      {
        point =  new brarerio.model.geometry.Point2()
        {
          x = pt.X,
          y = pt.Y
        },
        direction = new brarerio.model.geometry.Vector2()
        {
          x = dir.X,
          y = dir.Y
        }
      };
      return origin;
    }

    /// <summary>
    /// Convert XML horizontal curve into internal format used for further usage.
    /// </summary>
    /// <param name="source">The Xml node.</param>
    /// <returns></returns>
    private PlanView getHorizontalAlignment(XmlNode source)
    {
      // Same as getHorizontalAlignmentAndNodeMapping with the mapping discarded.
      return getHorizontalAlignmentAndNodeMapping(source, out _);
    }
    /// <summary>
    /// Converts each CoordGeom child into plan curves and records, for each resulting curve, the
    /// index of the child it came from.
    /// </summary>
    private PlanView getHorizontalAlignmentAndNodeMapping(XmlNode source, out Dictionary<int, int> mapping)
    {
      PlanView planData = new PlanView();
      mapping = new Dictionary<int, int>();

      var sData = source.Attributes.GetNamedItem(c_stationTag)?.Value;
      // Station is set before the child checks, but a null return below discards it.
      double station = getLength(sData);
      planData.station = station;

      var child = source.ChildNodes.ToList();
      if (!child.Any())
        return null;
      var coord = child.FirstOrDefault(nd => nd.Name == c_hGeometryTag);
      if (coord == null) {
        return null;
      }

      var list = coord.ChildNodes.ToList();
      int count = 0;
      // Any child that getCurves cannot convert aborts the whole plan with a logged error and
      // null.
      foreach(var it in list) {
        var cv = getCurves(it);
        if(cv == null) {
          BrareRio.Application.Instance.logError("Cannot generate curve from " + it.Name + ", " + it.OuterXml);
          return null;
        }
        // Example: Line, a Curve split into three parts, then a Spiral give the mapping {0:0, 1:1,
        // 2:1, 3:1, 4:2}.
        var idx = list.IndexOf(it);
        foreach (var c in cv)
          mapping[count++] = idx;
        planData.curves.AddRange(cv);
      }
      // An alignment whose CoordGeom has no children yields null rather than an empty plan.
      if (!planData.curves.Any()) {
        return null;
      }
      return planData;
    }

    /// <summary>
    /// Check accuracy and performance parameters. If current form of 
    /// the curve deviates from them a warning message is displayed.
    /// </summary>
    /// <param name="source"></param>
    /// <param name="hdata"></param>
    /// <param name="baseSystem"></param>
    /// <param name="range"></param>
    private void checkAccuracy(XmlNode source, PlanView hdata, AlignmentPosition baseSystem, (int, int) range)
    {
      var child = source.ChildNodes.ToList();
      if (!child.Any())
        return;
      var coord = child.FirstOrDefault(nd => nd.Name == c_hGeometryTag);
      if (coord == null) {
        return;
      }

      var list = coord.ChildNodes.ToList();
      XYZ pt = XYZ.Zero;
      // With no trim range the last CoordGeom child supplies the reference end point; otherwise
      // the mapped child index is used.
      var it0 = range.Item2 < 0 ? list.Last() : list[range.Item2];
      var (s, e, c, i) = getCurvePoints(it0);
      // If the End point cannot be read the reference stays at zero.
      if (e != null) {
        pt = new XYZ(e.X, e.Y, e.Z);
      }
      pt = FromSystemCoordinates(pt, baseSystem);
      // In AlignmentLocation mode the built curve starts at zero, so the file end point is made
      // relative to the Start of the first kept element before comparing.
      if (baseSystem == AlignmentPosition.AlignmentLocation) {
        XYZ pt0 = XYZ.Zero;
        var it = range.Item1 < 0 ? list.First() : list[range.Item1];
        var (ss, ee, cc, ii) = getCurvePoints(it);
        if (ss != null) {
          pt0 = new XYZ(ss.X, ss.Y, ss.Z);
        }
        pt0 = FromSystemCoordinates(pt0, baseSystem);
        pt -= pt0;
      }

      // The plan alone is rebuilt, without profile, and its end point is compared to the file end
      // point in X and Y within InterpolationTolerance.
      var curve = InfraCurveFactory.computeCurve(hdata, null);
      if (curve == null)
        return;
      var endPt = curve.getEndPoint(1);
      if (!pt.X.isEqual(endPt.X, InterpolationTolerance) || !pt.Y.isEqual(endPt.Y, InterpolationTolerance)) {
        // A mismatch only queues a warning message; the import continues.
        InfraFailureHandler.Instance.AddMessage(InfraFailureHandler.FailureCode.LandXmlAccuracyMessage);
      }
    }

    /// <summary>
    /// Gets the station domain of the Xml horizontal curve.
    /// </summary>
    /// <param name="source">The Xml node.</param>
    /// <returns>Computed domain.</returns>
    public Interval GetDomain(XmlNode source)
    {
      // Used by the dialog through GetAlingmentRange; it returns null when the plan cannot be
      // built, otherwise staStart to staStart plus the summed curve lengths.
      var curve = getHorizontalAlignment(source);
      if (curve == null)
        return null;

      // compute domain
      return Interval.create(curve.station, curve.station + curve.curves.Sum(cv => cv.length));
    }

    /// <summary>
    /// Convert xml string type into internal curve type.
    /// </summary>
    /// <param name="it"></param>
    /// <returns></returns>
    private PlanViewCurveKind getCurveType(XmlNode it)
    {
      // Unsupported element names return -1 cast to the enum, a value outside its named members.
      switch (it.Name) {
        case c_LineTag:
          return PlanViewCurveKind.Line;
        case c_CurveTag:
          return PlanViewCurveKind.Arc;
        case c_SpiralTag:
          return PlanViewCurveKind.Clothoid;
      }

      return (PlanViewCurveKind)(-1);
    }

    /// <summary>
    /// Convert the given curve type into spatial curve representation.
    /// </summary>
    /// <param name="it">The Xml node.</param>
    /// <returns>The curve data.</returns>
    private List<PlanViewCurve> getCurves(XmlNode it)
    {
      // Dispatches on the element name; any other name, including non-element nodes, returns null
      // and aborts the plan.
      switch (it.Name) {
        case c_LineTag :
          return getLine(it);
        case c_CurveTag:
          return getArc(it);
        case c_SpiralTag :
          return getSpiral(it);
      }
      return null;
    }

    /// <summary>
    /// Convert the given line type into spatial curve representation.
    /// </summary>
    /// <param name="nd">The Xml node.</param>
    /// <returns>The curve data.</returns>
    private List<PlanViewCurve> getLine(XmlNode nd)
    {
      // A missing or zero length returns null, which aborts the plan in the caller.
      double len = getLength(nd.Attributes.GetNamedItem(c_lengthTag)?.Value);
      if (len.isEqual(0d, c_tol))
        return null;

      var curve = new PlanViewCurve() {
        kind     = PlanViewCurveKind.Line,
        length = len
      };
      return new List<PlanViewCurve>(1) {curve};
    }

    /// <summary>
    /// Convert the given arc type into spatial curve representation.
    /// </summary>
    /// <param name="nd">The Xml node.</param>
    /// <returns>The curve data.</returns>
    private List<PlanViewCurve> getArc(XmlNode nd)
    {
      // length
      double len = getLength(nd.Attributes.GetNamedItem(c_lengthTag)?.Value), radius = 0;
      Arc arc = null;
      if (len.isEqual(0d, c_tol)) {
        var (s, e, c, i) = getCurvePoints(nd);
        if (s == null)
          return null;
        // compute from points
        try {
          var r = s.DistanceTo(c);
          var p0 = (s - c).Normalize();
          var p1 = (e - c).Normalize();
          var center = p0.CrossProduct(p1).Normalize();
          var angle = p0.AngleOnPlaneTo(p1, center);
          var x = center.CrossProduct(p0);
          arc = Arc.Create(c, r, 0, angle, p0, x);
        }
        catch(Exception ex) {
          BrareRio.Application.Instance.logWarning("Cannot coumpute arc from points: " + ex.Message);
          return null;
        }
        len = arc.Length;
      }

      // radius
      radius = getLength(nd.Attributes.GetNamedItem(c_radiusTag)?.Value);
      // A zero radius is taken from the arc built above, or from a new one built from the points
      // when the length was given.
      if(radius.isEqual(0d, c_tol)) {
        if(arc == null) {
          var (s, e, c, i) = getCurvePoints(nd);
          if (s == null)
            return null;
          // compute from points
          try {
            var r = s.DistanceTo(c);
            var p0 = (s - c).Normalize();
            var p1 = (e - c).Normalize();
            var center = p0.CrossProduct(p1).Normalize();
            var angle = p0.AngleOnPlaneTo(p1, center);
            var x = center.CrossProduct(p0);
            arc = Arc.Create(c, r, 0, angle, p0, x);
          }
          catch(Exception ex) {
            BrareRio.Application.Instance.logWarning("Cannot coumpute arc from points: " + ex.Message);
            return null;
          }
        }
        radius = arc.Radius;
      }

      // rotation?
      var rot = nd.Attributes.GetNamedItem(c_rotTag)?.Value;
      // A non-cw rotation flips the sign of the radius so the turning side is carried by the sign.
      if(!string.IsNullOrEmpty(rot) && rot != c_clockwiseTag) {
        radius *= -1;
      }

      var curves = new List<PlanViewCurve>();
      // The arc is cut into pieces of at most a quarter circumference, cmax × 0.25.
      var cmax = 2d * (Math.Abs(radius)) * Math.PI;
      var chunk = cmax * 0.25;
      // Example with radius 100: cmax ≈ 628.32 and chunk ≈ 157.08; a length of 400 gives 400 /
      // 628.32 ≈ 0.64 > 0.25 and ceil(2.5465) = 3 pieces of 157.08, 157.08 and 85.84. Rounding to
      // four places keeps a ratio like 2.00001 from becoming three pieces.
      int cnt = (len / cmax) > 0.25 ? (int)Math.Ceiling(Math.Round(len / chunk, 4)) : 1;
      var del = len;
      for (int q = 0; q < cnt && del.isGreater(0d); ++q) {
        var val = chunk;
        // The last piece takes whatever length remains; a length of 100 on the same radius gives
        // one piece of 100.
        if((del - val).isLessOrEqual(0d)) {
          val = del;
        }
        var cs = new PlanViewCurve() {
          kind = PlanViewCurveKind.Arc,
          start_radius = radius,
          length = val
        };
        curves.Add(cs);
        del -= chunk;
      }
      return curves;
    }

    /// <summary>
    /// Convert the given transistion curve type into spatial curve representation.
    /// </summary>
    /// <param name="nd">The Xml node.</param>
    /// <returns>The curve data.</returns>
    private List<PlanViewCurve> getSpiral(XmlNode nd)
    {
      // Without spiType no curve is produced, so the plan fails.
      var spi = nd.Attributes.GetNamedItem(c_SpiralTypeTag)?.Value;
      if (string.IsNullOrEmpty(spi))
        return null;

      switch (spi) {
        case c_ClothoidTag :
          return getClothoid(nd);
        case c_BlossTag :
          return getBloss(nd);
        case c_SinusoidTag :
          return getSinusoidal(nd);
        case c_CosineTag :
          return getCosinusoidal(nd);
      }

      return null;
    }
    /// <summary>
    /// Convert the given transistion curve type into internal format.
    /// </summary>
    /// <param name="nd">The Xml node.</param>
    /// <param name="kind"></param>
    /// <returns>The curve data.</returns>
    private List<PlanViewCurve> getTransitionCurve(XmlNode nd, PlanViewCurveKind kind)
    {
      // length
      var len = getLength(nd.Attributes.GetNamedItem(c_lengthTag)?.Value);
      // A missing or zero length returns null, aborting the plan.
      if (len.isEqual(0d, c_tol))
        return null;

      // radii
      double startRadius = getLength(nd.Attributes.GetNamedItem(c_radiusStartTag)?.Value),
             endRadius   = getLength(nd.Attributes.GetNamedItem(c_radiusEndTag)?.Value);
      var rot = nd.Attributes.GetNamedItem(c_rotTag)?.Value;
      // Both radii change sign for a non-cw rotation, matching getArc.
      if (!string.IsNullOrEmpty(rot) && rot != c_clockwiseTag) {
        startRadius *= -1;
        endRadius *= -1;
      }

      var curve = new PlanViewCurve()
      {
        kind = kind,
        length = len,
        start_radius = !double.IsInfinity(startRadius) ? startRadius : (double?)null,
        end_radius = !double.IsInfinity(endRadius) ? endRadius : (double?)null,
      };
      return new List<PlanViewCurve>() { curve };
    }
    /// <summary>
    /// Convert the given clothoid type into spatial curve representation.
    /// </summary>
    /// <param name="nd">The Xml node.</param>
    /// <returns>The curve data.</returns>
    private List<PlanViewCurve> getClothoid(XmlNode nd)
    {
      return getTransitionCurve(nd, PlanViewCurveKind.Clothoid);
    }

    /// <summary>
    /// Convert the given transistion curve type into spatial curve representation.
    /// </summary>
    /// <param name="nd">The Xml node.</param>
    /// <returns>The curve data.</returns>
    private List<PlanViewCurve> getBloss(XmlNode nd)
    {
      return getTransitionCurve(nd, PlanViewCurveKind.Bloss);
    }

    /// <summary>
    /// Convert the given transistion curve type into spatial curve representation.
    /// </summary>
    /// <param name="nd">The Xml node.</param>
    /// <returns>The curve data.</returns>
    private List<PlanViewCurve> getSinusoidal(XmlNode nd)
    {
      return getTransitionCurve(nd, PlanViewCurveKind.Sinusoid);
    }

    /// <summary>
    /// Convert the given transistion curve type into spatial curve representation.
    /// </summary>
    /// <param name="nd">The Xml node.</param>
    /// <returns>The curve data.</returns>
    private List<PlanViewCurve> getCosinusoidal(XmlNode nd)
    {
      return getTransitionCurve(nd, PlanViewCurveKind.Cosine);
    }

    /// <summary>
    /// Coordinate text is split on single spaces only; empty entries from repeated spaces are
    /// dropped.
    /// </summary>
    private static readonly char[] s_separator = new char[] { ' ' };

    /// <summary>
    /// Parse LandXml formatted points and create internal format values.
    /// Supports only planar representation.
    /// </summary>
    /// <param name="txt">The formatted string.</param>
    /// <returns>Converted point.</returns>
    private XYZ parsePoint(string txt)
    {
      if (string.IsNullOrEmpty(txt))
        return null;
      // Fewer than two numbers give null.
      var nums = txt.Trim().Split(s_separator, StringSplitOptions.RemoveEmptyEntries);
      if (nums.Length < 2)
        return null;
      var y = getLength(nums[1]);
      var x = getLength(nums[0]);
      var z = nums.Length > 2 ? getLength(nums[2]) : 0;
      // The first number becomes Y and the second X: "5000 2000" gives X from 2000 and Y from
      // 5000, each passed through getLength; a third number gives Z, otherwise Z is 0.
      return new XYZ(y, x, z);
    }

    /// <summary>
    /// Read the points coresponding to the given curve type.
    /// </summary>
    /// <param name="nd">The Xml node.</param>
    /// <returns></returns>
    private (XYZ, XYZ, XYZ, XYZ) getCurvePoints(XmlNode nd)
    {
      // Start and End are required and missing either makes all four results null; Center and PI
      // are optional and may be null on their own.
      var list = nd.ChildNodes.ToList();
      if (!list.Any())
        return (null, null, null, null);

      // The coordinate text is the value of the first child node of the point element.
      var tmp  = list.FirstOrDefault(it => it.Name == c_StartTag)?.FirstChild?.Value;
      var s    = parsePoint(tmp);
      if (s == null)
        return (null, null, null, null);

      tmp  = list.FirstOrDefault(it => it.Name == c_EndTag)?.FirstChild?.Value;
      var e    = parsePoint(tmp);
      if (e == null)
        return (null, null, null, null);

      tmp  = list.FirstOrDefault(it => it.Name == c_CenterTag)?.FirstChild?.Value;
      var c    = parsePoint(tmp);

      tmp = list.FirstOrDefault(it => it.Name == c_IntersectionTag)?.FirstChild?.Value;
      var i = parsePoint(tmp);

      return (s, e, c, i);
    }

    /// <summary>
    /// Parse LandXml formatted station and elevation values.
    /// </summary>
    /// <param name="txt">The formatted string.</param>
    /// <returns></returns>
    private UV parseElevation(string txt)
    {
      if (string.IsNullOrEmpty(txt))
        return null;
      // Expects "station elevation"; the first value becomes U (station) and the second V
      // (height), both through getLength.
      var nums = txt.Trim().Split(s_separator, StringSplitOptions.RemoveEmptyEntries);
      if (nums.Length < 2)
        return null;
      var x = getLength(nums[0]);
      var y = getLength(nums[1]);
      return new UV(x, y);
    }

    /// <summary>
    /// Read the station and elevation of element from the Xml source.
    /// </summary>
    /// <param name="nd">The Xml node.</param>
    /// <returns></returns>
    private UV getElevation(XmlNode nd)
    {
      var pts = nd.ChildNodes.ToList();
      if (!pts.Any())
        return null;

      // The text of the first child node holds the station and elevation pair.
      var elevation = parseElevation(nd.ChildNodes.ToList().FirstOrDefault()?.Value);
      return elevation;
    }

    /// <summary>
    /// Get the Elevaiton data from the Xml source node.
    /// </summary>
    /// <param name="source">The Xml node.</param>
    /// <param name="profile">Profile name, optional.</param>
    /// <returns></returns>
    private ElevationView getVerticalAlignment(XmlNode source, string profile = null)
    {
      // The returned view always starts at elevation 0 here; CreateAxis replaces it with
      // GetStartElevation.
      var elvData = new ElevationView() { start_elevation = 0 };
      var child = source.ChildNodes.ToList();
      if (!child.Any())
        return null;

      // Only the first Profile child of the alignment is read.
      var profileNode = child.FirstOrDefault(nd => nd.Name == c_ProfileTag);
      if (profileNode == null) {
        return null;
      }

      var list = profileNode.ChildNodes.ToList();
      // With a profile name the ProfAlign whose name attribute matches is used; without one the
      // first ProfAlign is taken.
      var profAlign = string.IsNullOrEmpty(profile) ? list.FirstOrDefault(nd => nd.Name == c_ProfAlignTag)
                                                    : list.FirstOrDefault(nd => nd.Name == c_ProfAlignTag &&
                                                                                nd.Attributes.GetNamedItem("name")?.Value == profile);
      if (profAlign == null) {
        return null;
      }

      var points = new List<ExtendedElevationViewPoint>();
      foreach (var it in profAlign.ChildNodes.ToList()) {
        var pt = getElevationPoint(it);
        // Unlike the plan, an unconvertible profile child is skipped with a warning and does not
        // abort.
        if (pt == null) {
          BrareRio.Application.Instance.logWarning("Cannot generate Elevation point from " + it.Name + ", " + it.OuterXml);
        }
        else {
          points.Add(pt);
        }
      }

      elvData.points = computeCrests(points);
      if(elvData.points == null) {
        // A null crest list is reported as an unsupported vertical curve and no profile is
        // attached.
        InfraFailureHandler.Instance.AddMessage(InfraFailureHandler.FailureCode.LandXmlUnsupportedVerticalCurve);
        return null;
      }
      return elvData;
    }

    /// <summary>
    /// Xml formatted data is in the form of PVI points and supplementary data connecting them with
    /// predefined curve types. It's necessary to compute the crests.
    /// </summary>
    /// <param name="pts">Extended data typically defined as PVI (points of vertical intersection).</param>
    /// <returns>Computed crests.</returns>
    private List<ElevationViewPoint> computeCrests(List<ExtendedElevationViewPoint> pts)
    {
      // Two or fewer points have no interior vertex, so they are returned unchanged.
      if (pts.Count <= 2)
        return pts.Select(it => (ElevationViewPoint)it).ToList();
      List<ElevationViewPoint> crstPts = new List<ElevationViewPoint>();
      // First and last points are copied as read; only interior points are turned into crests.
      crstPts.Add(pts.First());
      for(int q = 1; q < pts.Count - 1; ++q) {
        var pt = pts[q];
        if(pt.CurveType == VerticalCurveType.None) {
          crstPts.Add(pt);
          continue;
        }
        switch (pt.CurveType) {
          case VerticalCurveType.Parabolic: {
            // Parabolic radius from the grades on each side: points (0, 100), (100, 102), (200,
            // 99) with L = 80 give g1 = 0.02, g2 = −0.03 and r = 80 / −0.05 = −1600, stored as
            // 1600.
            var g1 = (pt.height - pts[q - 1].height) / (pt.station - pts[q - 1].station);
            var g2 = (pts[q + 1].height - pt.height) / (pts[q + 1].station - pt.station);
            var r = pt.L / (g2 - g1);
            var cPt = new ElevationViewPoint() {
              station = pt.station,
              height = pt.height,
              radius = Math.Abs(r),
              type = pt.type
            };
            crstPts.Add(cPt);
            break;
          }
          // Circular curves carry their radius directly; the length is not used here.
          case VerticalCurveType.Circular: {
            var cPt = new ElevationViewPoint() {
              station = pt.station,
              height = pt.height,
              radius = Math.Abs(pt.R),
              type = pt.type
            };
            crstPts.Add(cPt);
            break;
          }
          // Asymmetrical curves keep their two secant lengths and no radius.
          case VerticalCurveType.Asymmetrical: {
            var cPt = new ElevationViewPoint() {
              station = pt.station,
              height = pt.height,
              secant_length_to_left = pt.secant_length_to_left,
              secant_length_to_right = pt.secant_length_to_right,
              type = pt.type
            };
            crstPts.Add(cPt);
            break;
          }
          default: {
            crstPts.Add(pt);
            break;
          }
        }
      }
      crstPts.Add(pts.Last());
      return crstPts;
    }

    /// <summary>
    /// Convert xml string type into internal elevation type.
    /// </summary>
    /// <param name="nd"></param>
    /// <returns></returns>
    private ExtendedElevationViewPoint getElevationPoint(XmlNode nd)
    {
      // Any other element name returns null and the caller skips it.
      switch (nd.Name)
      {
        case c_PviTag:
          return getVerticalPoint(nd);
        case c_ParaCurveTag:
          return getProfileCurvePoint(nd);
        case c_CircCurveTag:
          return getProfileCircularCurvePoint(nd);
        case c_UnsymParaCurveTag:
          return getProfileAsymetricCurvePoint(nd);
      }

      return null;
    }

    /// <summary>
    /// The point of vertical intersection without curvature defined. 
    /// </summary>
    /// <param name="nd"></param>
    /// <returns></returns>
    private ExtendedElevationViewPoint getVerticalPoint(XmlNode nd)
    {
      // A plain PVI has no curve, so CurveType stays None and the point passes through
      // computeCrests unchanged.
      var elevation = getElevation(nd);
      if (elevation == null)
        return null;

      return new ExtendedElevationViewPoint()
      {
        station = elevation.U,
        height = elevation.V
      };
    }

    /// <summary>
    /// Read type of curvature defined in parabolic form.
    /// </summary>
    /// <param name="nd"></param>
    /// <returns></returns>
    private ExtendedElevationViewPoint getProfileCurvePoint(XmlNode nd)
    {
      var elevation = getElevation(nd);
      if (elevation == null)
        return null;
      // The length is the curve length that computeCrests divides by the grade change.
      var len = getLength(nd.Attributes.GetNamedItem(c_lengthTag)?.Value);
      return new ExtendedElevationViewPoint()
      {
        type = brarerio.model.bridge.VerticalCurveType.Parabolic,
        station = elevation.U,
        height = elevation.V,
        L = len,
        CurveType = VerticalCurveType.Parabolic
      };
    }

    /// <summary>
    /// Read type of curvature defined by circular arc.
    /// </summary>
    /// <param name="nd"></param>
    /// <returns></returns>
    private ExtendedElevationViewPoint getProfileCircularCurvePoint(XmlNode nd)
    {
      var elevation = getElevation(nd);
      if (elevation == null)
        return null;
      var len = getLength(nd.Attributes.GetNamedItem(c_lengthTag)?.Value);
      var radius = getLength(nd.Attributes.GetNamedItem(c_radiusTag)?.Value);
      return new ExtendedElevationViewPoint()
      {
        type = brarerio.model.bridge.VerticalCurveType.Circular,
        station = elevation.U,
        height = elevation.V,
        L = len,
        R = radius,
        CurveType = VerticalCurveType.Circular
      };
    }

    /// <summary>
    /// Read type of curvature defined by unsymetrical function. 
    /// </summary>
    /// <param name="nd"></param>
    /// <returns></returns>
    private ExtendedElevationViewPoint getProfileAsymetricCurvePoint(XmlNode nd)
    {
      var elevation = getElevation(nd);
      if (elevation == null)
        return null;

      // L is the sum of the in and out lengths; computeCrests uses only the two separate values.
      var lengthIn = getLength(nd.Attributes.GetNamedItem(c_lengthInTag)?.Value);
      var lengthOut = getLength(nd.Attributes.GetNamedItem(c_lengthOutTag)?.Value);
      return new ExtendedElevationViewPoint()
      {
        type = brarerio.model.bridge.VerticalCurveType.Asymmetrical,
        station = elevation.U,
        height = elevation.V,
        secant_length_to_left = lengthIn,
        secant_length_to_right = lengthOut,
        L = lengthIn + lengthOut,
        CurveType = VerticalCurveType.Asymmetrical
      };
    }
    /// <summary>
    /// Define the Xml node containing the applicable alignment. Get the desired range of the imported data.
    /// </summary>
    /// <param name="rvtDoc">The Revit user interface.</param>
    /// <returns>The import setup.</returns>
    public override (ExternalAxisImportData, Element) SetupAlignment(UIDocument rvtDoc, ref string message)
    {
      // Every Alignment in the document is offered, each expanded into one entry per profile.
      var alignments = m_xml.GetElementsByTagName(c_AlignmentTag).ToList();
      var profileSet = defineProfileSet(alignments);
      var axisSet = AxisFactory.CollectAxes(rvtDoc.Document);

      // Update is offered only when the Revit document already holds axes; station values start at
      // 0 and are filled in by the dialog.
      var data = new LandXmlImportData()
      {
        Alignments = new System.Collections.ObjectModel.ObservableCollection<LandXmlAlignmentNode>(profileSet),
        CanUpdate = axisSet.Any(),
        UpdateExisting = false,
        Units = m_lengthUnit,
        SelectedPosition = AlignmentPosition.AlignmentLocation,
        StationStartValue = 0,
        StationEndValue = 0,
        EntireEntities = true,
        GetAlingmentRange = node => GetDomain(node)
      };

      var win = new LandXmlImportWindow(data);
      WindowHandle.setRevitAsOwner(win);
      // Any result other than true, including a closed window, cancels the import.
      var result = win.ShowDialog();
      if (result != true) {
        return (null, null);
      }
      var landMetaData = win.getData().LandXmlData;
      Element existingAxis = null;
      // When updating, the user must pick an axis; cancelling the pick cancels the import, and the
      // picked axis is read into ExistingAxis for CreateAxis.
      if (landMetaData.UpdateExisting) {
        existingAxis = AxisModeler.selectModelAxis(rvtDoc, null);
        if (existingAxis == null) {
          return (null, null);
        }
        ExistingAxis = AxisModeler.readAxisData(existingAxis);
      }
      // Stored so CreateAxis has an alignment even if the import data carries none.
      m_node = landMetaData.SelectedAlignment;
      // The end station must exceed the start by more than the short-curve tolerance.
      if (landMetaData.StationEndValue.isLessOrEqual(landMetaData.StationStartValue + GeomFunc.ShortCurveTolerance)) {
        message += InfraResources.Instance.Provider.GetString("SIX_ERROR_LANDXML_IMPORT_DOMAIN");
        return (null, null);
      }

      return (landMetaData, existingAxis);
    }

    /// <summary>
    /// Scan all axes in Xml alignment and create specialized version at each profile the aligment contains.
    /// </summary>
    /// <param name="algnmts">The Xml node.</param>
    /// <returns>List of alignents coresponding to the specializations within the current Xml node.</returns>
    private List<LandXmlAlignmentNode> defineProfileSet(List<XmlNode> algnmts)
    {
      // Example: one alignment with two ProfAlign children and one without a profile give three
      // entries, two sharing the first node.
      var list = new List<LandXmlAlignmentNode>();
      foreach (var alignment in algnmts) {
        List<XmlNode> profNodes = null;
        var child = alignment.ChildNodes.ToList();
        if (child.Any()) {
          var profNode = child.FirstOrDefault(nd => nd.Name == c_ProfileTag);
          if (profNode != null) {
            var toFind = profNode.ChildNodes.ToList();
            profNodes = toFind.Where(nd => nd.Name == c_ProfAlignTag).ToList();
          }
        }

        // create only one alignment item
        if (profNodes == null || !profNodes.Any()) {
          list.Add(new LandXmlAlignmentNode()
          {
            Node = alignment,
            ProfileName = null
          });
        }
        // create compound of horizontal and vertical aligments
        else {
          foreach (var prof in profNodes) {
            list.Add(new LandXmlAlignmentNode()
            {
              Node = alignment,
              ProfileName = prof.Attributes.GetNamedItem("name")?.Value
            });
          }
        }
      }
      return list;
    }

    /// <summary>
    /// Parse a numeric value, supporting the LandXml infinity tag.
    /// </summary>
    /// <param name="txt"></param>
    /// <returns></returns>
    protected override double parse(string txt)
    {
      // Only the exact token INF is treated as infinity; everything else goes to the base parser.
      if (txt == c_INFTag) {
        return double.PositiveInfinity;
      }
      return base.parse(txt);
    }

    /// <summary>
    /// Get angular value from string value.
    /// </summary>
    /// <param name="txt">Formatted angular expression.</param>
    /// <returns>Angle in radians.</returns>
    private double getDirection(string txt)
    {
      var d = parse(txt);
      // Converted from the unit read in ParseSource into Revit internal angle units, which are
      // radians.
      return UnitUtils.ConvertToInternalUnits(d, m_directionUnit);
    }

    /// <summary>
    /// Carries curve kind, length and radius only while computeCrests turns PVI data into crests;
    /// the list it returns holds base ElevationViewPoint values for the curved interior points.
    /// </summary>
    private class ExtendedElevationViewPoint : ElevationViewPoint
    {
      public VerticalCurveType CurveType { get; set; }
      public double L { get; set; }
      public double R { get; set; }
    }
  }
}
