/*
 * Holds the geometry and import types for an infrastructure axis. ElevationSection keeps the
 * curves of a cross-section together with the transform it was placed by, and chains those curves
 * into loops whose start points become section nodes, either in the placed frame or mapped back
 * through the inverse transform. ExternalAxisReader is an abstract base for readers of external
 * axis files: it turns text into doubles with the invariant culture, converts lengths and angles
 * to Revit internal units, and caches Revit project and shared coordinate transforms to map points
 * and directions between them. The remaining classes are plain containers that link girder
 * systems, spans, beam families and beam-in-span settings by key.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.Analysis;
using BrareRio.DB;
using BrareRio.Geometry;
using BrareRio.Revit.Geometry;
using brarerio.model;
using brarerio.model.geometry;
using brarerio.model.bridge;
using BrareRio.Utils;
using System.Xml.Serialization;
using BrareRio.Revit.Infra.Dialogs;
using BrareRio.DBUtils;
using Placement = brarerio.model.bridge.Placement;
using Units = Autodesk.Revit.DB.Units;
using PolyCurve = BrareRio.Revit.Geometry.PolyCurve;

namespace BrareRio.Revit.Infra {
  /// <summary>
  /// A section orthogonal to the infrastructure axis, offering the geometry in elevation
  /// </summary>
  public class ElevationSection : SectionLocation {

    /// <summary>
    /// Section curves in the placed frame; IsValid requires this list to be non-null and non-empty.
    /// </summary>
    protected List<Curve> m_curves;
    /// <summary>
    /// Loop limit passed to GeomFunc.defineCurveLoops by getNodesLoops only; getNodes relies on
    /// that function's defaults.
    /// </summary>
    protected const int c_maxLoops = 50;

    protected ElevationSection() {
    }

    /// <summary>
    /// Copies the list but not the curves, and stores them untransformed. The origin is taken from
    /// cSys.Origin and the normal from cSys.BasisZ. A transform with zero determinant (for example
    /// two parallel basis vectors) gives a warning and null, so callers must check the result.
    /// </summary>
    public static ElevationSection CreateSection( List<Curve> curves, Transform cSys, double station = 0, string id = "" ) {
      var nrm = cSys.BasisZ;
      var pt = cSys.Origin;
      if (BrareRio.Utils.Math.isEqual( cSys.Determinant ,0 )) {
        Application.Instance.logWarning("Cannot define Cross Section coordinate system");
        return null;
      }
      var ret = new ElevationSection {
        m_nPt = pt,
        m_xForm = cSys,
        m_curves = new List<Curve>(curves),
        m_normal = nrm,
        IsOrthogonalToAxis = true,
        m_s = station,
        Id = id,
      };
      return ret;
    }

    public override bool IsValid =>
      m_curves != null 
      &&      m_curves.Count > 0;

    public string Id { get; protected set; }

    public ElevationSection clone() {
      var ret = new ElevationSection {
        m_nPt = new XYZ( m_nPt.X, m_nPt.Y, m_nPt.Z ),
        m_xForm = new Transform( m_xForm ),
        m_curves = m_curves.Select( cv => cv.Clone() ).ToList(),
        m_normal = new XYZ( m_normal.X, m_normal.Y, m_normal.Z ),
        m_s = m_s,
      };
      return ret;
    }

    /// <summary>
    /// Composes xForm.Multiply(m_xForm), so the inverse of the new transform undoes both steps.
    /// getOriginalCurves on the result therefore gives the same curves as on this section, because
    /// the curves were moved by xForm as well.
    /// </summary>
    public ElevationSection transform( Transform xForm ) {
      var ret = new ElevationSection {
        m_nPt = xForm.OfPoint( m_nPt ),
        m_xForm = xForm.Multiply( m_xForm ),
        m_normal = xForm.OfVector( m_normal ),
        m_curves = m_curves.Select( cv => cv.CreateTransformed( xForm ) ).ToList(),
        m_s = m_s,
      };
      return ret;
    }

    /// <summary>
    /// Returns the stored list itself, so changes made by a caller alter this section.
    /// </summary>
    public List<Curve> Curves {
      get { return m_curves; }
    }

    /// <summary>
    /// Maps every stored curve by the inverse of the section transform, giving the curves in the
    /// frame they had before placement.
    /// </summary>
    public List<Curve> getOriginalCurves() {
      var xForm = m_xForm.Inverse;
      return 
        m_curves
        .Select( cv => cv.CreateTransformed( xForm ) )
        .ToList();
    }

    public List<XYZ> getOriginalNodes() {
      var nodes = getNodes();
      if (nodes == null) return null;

      var trans = m_xForm.Inverse;
      return nodes.Select( pt => trans.OfPoint( pt ) ).ToList();
    }

    /// <summary>
    /// GeomFunc.defineCurveLoops groups the curves into loops. If it fails, or if the loop sizes
    /// don't add up to the curve count, the start points of the curves are returned in stored
    /// order. Otherwise each loop is chained end to start and its start points are appended loop by
    /// loop. Example: four square edges stored out of order give one loop and the four corners in
    /// walking order.
    /// </summary>
    public List<XYZ> getNodes() {
      var loops = GeomFunc.defineCurveLoops( m_curves );
      if (loops == null || loops.Sum( lp => lp.Count ) != m_curves.Count) {
        Application.Instance.logWarning("ElevationSection: Cannot define section loops");
        return m_curves.Select( cv => cv.GetEndPoint( 0 ) ).ToList();
      }

      var ordered = 
        loops
        .Select( lp => lp.makeContiguous() )
        .ToList();

      // makeContiguous gives null for a loop it cannot chain, and one such loop is enough to drop
      // back to the stored order.
      if (ordered.Any( it => null == it )) {
        return m_curves.Select( cv => cv.GetEndPoint( 0 ) ).ToList();
      }

      var nodes = ordered.SelectMany( st => st.Select( cv => cv.GetEndPoint( 0 ) ) ).ToList();

      return nodes;
    }

    /// <summary>
    /// Unlike getNodes, this returns null when the loops cannot be defined, and it uses a tolerance
    /// of 1e-08 and at most c_maxLoops loops. The first list is the outer loop and the others are
    /// inner loops.
    /// </summary>
    public List<List<XYZ>> getNodesLoops() {
      var loops = GeomFunc.defineCurveLoops( m_curves, 1e-08, c_maxLoops );
      if (loops == null || loops.Sum( lp => lp.Count ) != m_curves.Count) {
        Application.Instance.logWarning("ElevationSection: Cannot define section loops");
        return null;
      }

      var ordered =
        loops
        .Select( lp => lp.makeContiguous()?.ToList() )
        .ToList();

      // Falls back to one flat list of curve start points, so callers cannot tell this case from a
      // single loop.
      if (ordered.Any( it => null == it )) {
        return new List<List<XYZ>>() { m_curves.Select( cv => cv.GetEndPoint( 0 ) ).ToList() };
      }

      if (ordered.Count == 1) {
        return new List<List<XYZ>>() { ordered.SelectMany( st => st.Select( cv => cv.GetEndPoint( 0 ) ) ).ToList() };
      }

      // Consider the largest loop as the outer one.

      var maxId = StructuralHelper.determineLargestAreaLoopIndex( ordered );
      // The loop with the largest area goes first, as the outer boundary.
      var pointSet = new List<List<XYZ>>() {
        ordered[maxId].Select( cv => cv.GetEndPoint( 0 ) ).ToList()
      };

      // Removing the outer loop leaves only inner loops, and maxId is no longer valid after this
      // step.
      ordered.RemoveAt( maxId );

      if (ordered.Count == 1) {
        pointSet.Add( ordered.First().Select( cv => cv.GetEndPoint( 0 ) ).ToList() );
        return pointSet;
      }

      // Inner loops are sorted by a signed key: the distance from their centroid (or from the
      // first start point if no PolyCurve can be built) to Origin, made negative when the centroid
      // is not on the BasisY side of Xform.Origin. Example: centroids 2 below and 1 above give
      // keys -2 and +1, so the lower loop comes first.
      var loopList = ordered.OrderBy( cvs => {
        var pl = PolyCurve.create( cvs );
        var ctr = (pl != null) 
          ? pl.Points.ToList().calculateCenterOfGravityOfPolygon() 
          : cvs.First().GetEndPoint(0);
        var dst = ctr.DistanceTo( Origin );
        var sgn = (Xform.BasisY.hasSameSense( ctr - Xform.Origin)) ? 1 : -1;
        return dst * sgn;
      }).ToList();

      loopList
        .ForEach( s => {
          {
            pointSet.Add( s.Select( cv => cv.GetEndPoint( 0 ) ).ToList() );
          }
        } );

      return pointSet;
    }

    /// <summary>
    /// Applies the inverse section transform to every point of every loop, and passes a null result
    /// through unchanged.
    /// </summary>
    public List<List<XYZ>> getOriginalNodesLoops() {
      var loops = getNodesLoops();
      if (loops == null) return null;

      var trans = m_xForm.Inverse;
      return loops.Select( set => set.Select( pt => trans.OfPoint( pt ) ).ToList() ).ToList();
    }
  }



  /// <summary>
  /// Base class for readers that build an Axis from an external civil or GIS file. Subclasses parse
  /// the source, set up the import data and create the axis, and this class supplies the shared
  /// text, unit and coordinate conversions.
  /// </summary>
  public abstract class ExternalAxisReader {

    #region constructor

    /// <summary>
    /// Defaults are metric, meters, radians and no kilometer scaling. getLength and getAngle use
    /// these until a subclass changes the protected fields.
    /// </summary>
    public ExternalAxisReader( string file, Document rvtDoc ) {
      m_revitDocument = rvtDoc;
      m_path = file;
      m_isValid = false;
      m_unitSystem = UnitSystem.Metric;
      m_lengthUnit = DisplayUnitType.DUT_METERS;
      m_angleUnit = DisplayUnitType.DUT_RADIANS;
      m_units = rvtDoc.GetUnits();
      m_isKilometer = false;
      m_csystems = new Dictionary<CoordinateSystemType, Transform>();
    }
    #endregion

    #region properties

    /// <summary>
    /// Fetches the units from the document again if the cached value is null.
    /// </summary>
    protected Units Units {
      get {
        if (null == this.m_units) {
          m_units = m_revitDocument.GetUnits();
        }
        return this.m_units;
      }
    }
    protected Axis ExistingAxis { get; set; }
    /// <summary>
    /// Chooses c_m2km for metric sources and c_ft2mi for all others; getLength applies it only when
    /// m_isKilometer is set.
    /// </summary>
    protected double KmFactor { get { return (m_unitSystem != UnitSystem.Metric) ? InfraExtension.c_ft2mi : InfraExtension.c_m2km; } }
    #endregion

    #region methods

    /// <summary>
    /// Parse the given data file and
    /// * stores information about the two predefined types of coordinate systems
    /// * stores information about the direction of elements
    /// * stores information about the station, type, geometry and parmeters of all alignment items
    /// </summary>
    public abstract bool ParseSource( ref string message );
    /// <summary>
    /// Create the infrastructure axis and the supplementary information
    /// </summary>
    public abstract (Axis, SupplementaryAxisDefinition) CreateAxis( ExternalAxisImportData data );
    /// <summary>
    /// Setup the data for the creation of the axis
    /// * A generic naming of the alignment cannot be derived from the source data
    /// * decisions must be taken by the user on naming, type, location and simplification
    /// </summary>
    public abstract (ExternalAxisImportData, Element) SetupAlignment( UIDocument rvtDoc, ref string message );

    /// <summary>
    /// AlignmentLocation and Internal both map to Internal, which GetCoordinateSystem resolves to
    /// the identity.
    /// </summary>
    protected CoordinateSystemType toCoordinateSystemType( AlignmentPosition sys ) {
      switch (sys) {
        case AlignmentPosition.Project: return CoordinateSystemType.Project;
        case AlignmentPosition.Shared: return CoordinateSystemType.Shared;
        default: return CoordinateSystemType.Internal;
      }
    }
    protected const double c_tol = 0.0001;

    /// <summary>
    /// Text encoding the floating point number with the usual coding in the imported CIVIL or GIS file
    /// </summary>
    protected static readonly System.Globalization.NumberStyles s_numberStyle = System.Globalization.NumberStyles.Any;
    /// <summary>
    /// Culture the locale of the imported CIVIL or GIS file
    /// </summary>
    protected static readonly System.Globalization.CultureInfo s_culturalInfo = System.Globalization.CultureInfo.InvariantCulture;

    /// <summary>
    /// Convert given string to floating point number
    /// </summary>
    protected virtual double parse( string txt ) {
      // Null or empty text yields 0 without a warning, and text that cannot be parsed yields 0
      // after a warning, so a real zero cannot be told apart from missing input. NumberStyles.Any
      // with the invariant culture reads "1,234.5" as 1234.5.
      if (string.IsNullOrEmpty( txt )) return 0.0;
      double retFloat;
      if (double.TryParse( txt, s_numberStyle, s_culturalInfo, out retFloat )) {
        return retFloat;
      } else {
        Application.Instance.logWarning( "Cannot parse given string: " + txt );
        return 0.0;
      }
    }
    /// <summary>
    /// Convert given string to floating point number, and also convert to metric system if the data source is given in kilometer
    /// </summary>
    protected double getLength( string txt ) {
      double ln = parse( txt );
      // An infinite value is returned unscaled and unconverted.
      if (double.IsInfinity( ln )) return ln;

      if (m_isKilometer) {
        ln *= KmFactor;
      }
      // Example: with m_isKilometer set and a metric source, "1.5" is multiplied by c_m2km and
      // then converted from m_lengthUnit to internal units.
      return UnitUtils.ConvertToInternalUnits( ln, m_lengthUnit );
    }
    /// <summary>
    /// Convert given string to floating point number,representing an exact angle
    /// </summary>
    protected double getAngle( string txt ) {
      double ang = parse( txt );
      return UnitUtils.ConvertToInternalUnits( ang, m_angleUnit );
    }

    protected PlanViewOrigin getOrigin( IGeoCurve curve, AlignmentPosition baseSystem, bool transform = true ) {
      if (curve is null) return null;
      // Takes the curve frame at parameter 0. Its origin is the start point and its BasisX is the
      // start direction.
      var trsf = curve.computeDerivatives( 0 );

      XYZ origin = XYZ.Zero;
      // For AlignmentLocation the start point is discarded and a zero origin is used, while the
      // direction is still taken from the curve.
      if (baseSystem != AlignmentPosition.AlignmentLocation) {
        origin = trsf.Origin;
      }
      var direction = trsf.BasisX.Normalize();
      if (transform) {
        origin = FromSystemCoordinates( origin, baseSystem );
        direction = FromSystemDirection( direction, baseSystem );
      }
      // Only X and Y are kept, so the origin lies in plan and the Z component is dropped.
      PlanViewOrigin orig = new PlanViewOrigin() {
        point = new Point2() { x = origin.X, y = origin.Y },
        direction = new Vector2() { x = direction.X, y = direction.Y },
      };
      return orig;
    }

    /// <summary>
    /// Internal, AlignmentLocation and family documents start at elevation 0. Otherwise the
    /// elevation is the Z of the inverse transform's origin.
    /// </summary>
    protected double GetStartElevation( AlignmentPosition coordinateSystem ) {
      if (AlignmentPosition.Internal == coordinateSystem
        || AlignmentPosition.AlignmentLocation == coordinateSystem
        || Application.Instance.RevitDocument.IsFamilyDocument) {
        return 0;
      }
      var crsTrans = GetCoordinateSystem( coordinateSystem );
      return crsTrans.Inverse.Origin.Z;
    }


    protected Transform GetCoordinateSystem( AlignmentPosition csys ) {
      return GetCoordinateSystem( toCoordinateSystemType( csys ) );
    }

    /// <summary>
    /// Set up the coordinate system as defined in Revit
    /// </summary>
    protected Transform GetCoordinateSystem( CoordinateSystemType csys ) {
      Transform ret = null;
      if (m_csystems.TryGetValue( csys, out ret )) {
        return ret;
      }
      switch (csys) {
        case CoordinateSystemType.Project:
          ret = m_revitDocument.getProjectCoordinatesTransformation();
          // The translation read from the document is divided by Utils.Units.FT_2_M_FAC before
          // use; the rotation is kept as read.
          ret.Origin = ret.Origin / Utils.Units.FT_2_M_FAC;
          break;
        case CoordinateSystemType.Shared:
          ret = m_revitDocument.getSharedCoordinatesTransformation();
          ret.Origin = ret.Origin / Utils.Units.FT_2_M_FAC;
          break;
        default:
          ret = Transform.Identity;
          break;
      }
      m_csystems[csys] = ret;
      return ret;
    }

    /// <summary>
    /// Applies the system transform. FromSystemCoordinates applies its inverse, and both bypass the
    /// same three cases as GetStartElevation.
    /// </summary>
    protected XYZ ToSystemCoordinates( XYZ point, AlignmentPosition coordinateSystem ) {
      if (   AlignmentPosition.Internal == coordinateSystem
        || AlignmentPosition.AlignmentLocation == coordinateSystem
        || Application.Instance.RevitDocument.IsFamilyDocument) {
        return point;
      }
      var crsTrans = GetCoordinateSystem( coordinateSystem );
      return crsTrans.OfPoint( point );
    }

    protected XYZ FromSystemCoordinates( XYZ point, AlignmentPosition coordinateSystem ) {
      if (AlignmentPosition.Internal == coordinateSystem
        || AlignmentPosition.AlignmentLocation == coordinateSystem
        || Application.Instance.RevitDocument.IsFamilyDocument) {
        return point;
      }
      var crsTrans = GetCoordinateSystem( coordinateSystem );
      return crsTrans.Inverse.OfPoint( point );
    }

    /// <summary>
    /// OfVector ignores translation, so only the rotation of the inverse acts on the direction.
    /// </summary>
    protected XYZ FromSystemDirection( XYZ vec, AlignmentPosition coordinateSystem ) {
      if (AlignmentPosition.Internal == coordinateSystem
        || AlignmentPosition.AlignmentLocation == coordinateSystem
        || Application.Instance.RevitDocument.IsFamilyDocument) {
        return vec;
      }
      var crsTrans = GetCoordinateSystem( coordinateSystem );
      return crsTrans.Inverse.OfVector( vec );
    }

    #endregion

    #region fields

    protected Document m_revitDocument;
    protected string m_path;
    protected bool m_isValid;
    protected bool m_isKilometer;

    protected UnitSystem m_unitSystem;
    protected DisplayUnitType m_lengthUnit;
    protected DisplayUnitType m_angleUnit;
    private Dictionary<CoordinateSystemType, Transform> m_csystems;
    private Units m_units;

    #endregion
  }

  /// <summary>
  /// Handles all references of all spans related to a single axis.
  /// </summary>
  public class GirderSystemReferences : Dictionary<string, GirderReferenceDefinition> {

    /// <summary>
    /// Copies every entry of source. A null source throws when the foreach begins.
    /// </summary>
    public GirderSystemReferences( Dictionary<string, GirderReferenceDefinition> source ) : base() {
      foreach (var item in source) {
        this[item.Key] = item.Value;
      }
    }
    public GirderSystemReferences( GirderSystemDefinition sys, Dictionary<string, GirderReferenceDefinition> source ) : base() {
      foreach (var item in source) {
        this[item.Key] = item.Value;
      }
      System = sys;
    }
    public GirderSystemReferences() {
    }

    public GirderSystemDefinition System { get; set; }

  }

  /// <summary>
  /// Represents the full set of span elements ordered from first to last.
  /// </summary>
  public class RelatedGirderSystem {

    /// <summary>
    /// Definition of the girder system, with its spans listed in order from first to last.
    /// </summary>
    public GirderSystemDefinition Definition;
    public List<RelatedSpanItem> Spans;

  }

  public class RelatedSpanItem {

    /// <summary>
    /// Direct shape of the span, stored alongside its definition, its beam system and the beam
    /// family used in it.
    /// </summary>
    public DirectShape Element;
    public SpanDefinition Definition;
    public BeamsSystemDefinition BeamsSystem;
    public FamilySymbol BeamFamily;

  }

  public class GirderReferenceDefinition {
    public Placement Placement;
    public Curve3d Geometry;
  }

  [Serializable]
  public class BeamInSpanDefinition {
    /// <summary>
    /// Key under which this item's data is stored.
    /// </summary>
    public static readonly string Sof_Key = "BEAM_IN_SPAN_DEFINITION_ITEM_DATA";
    /// <summary>Unique key of this item.</summary>
    public string Id;
    /// <summary>Unique index of this item within the parent list by its type, e.g. one calculation task or an axis.</summary>
    public int Index;
    /// <summary>Reference to the axis definition structure.</summary>
    public string AxisId;
    /// <summary>Reference to the span definition structure.</summary>
    public string SpanId;
    public string AxisLabel;
    public string SpanLabel;
    public bool Create;
    public LinearOffsetsData OffsetsData;

    /// <summary>
    /// Each new instance gets a fresh GUID. On XML deserialization this constructor runs first, so
    /// the stored Id then replaces it.
    /// </summary>
    public BeamInSpanDefinition() {
      Id = Guid.NewGuid().ToString();
      AxisId = AxisModeler.InvalidId;
      AxisLabel = String.Empty;
      SpanId = String.Empty;
      SpanLabel = String.Empty;
      Index = 0;
      Create = true;
      OffsetsData = new LinearOffsetsData();
    }
  }
}
