/*
 * Models one structural axis: a 3D axis curve, its horizontal projection, the structural curves
 * that sweep sections along it, and the placements that sit on it. createStructuralAxis picks one
 * of three build paths: from bridge axis data, from a point and direction list, or from the
 * structural curves alone. Each path first runs the curves through defineSectionLoops, which nests
 * smaller sections into larger ones, and then optionally through groupById or
 * preprocessStructuralElements. Stations are turned into curve parameters through the horizontal
 * projection, offset by Range.I0. The built axis then produces solids, adaptive families,
 * wireframes, direct shapes, grids and placement elements, and it serves IGeoCurve mostly by
 * handing calls to the 3D axis curve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.DBUtils;
using BrareRio.Revit;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.Infra;
using BrareRio.Utils;
using Math = System.Math;

namespace BrareRio.Analysis
{
	partial class StructuralAxis : IGeoCurve
  {
    /// <summary>
    /// Records which build path made the axis; IsAlignmentAxis and Range read it, and only
    /// AlignmentCurve gives a non-empty Range.
    /// </summary>
    private enum AxisType
    {
      Undefined,
      AlignmentCurve,
      ElementCurve
    }

    private String m_id;
    /// <summary>
    /// The 3D axis curve; IsValid requires it, and most IGeoCurve members call straight into it.
    /// </summary>
    private IGeoCurve m_axis;
    /// <summary>
    /// Horizontal projection of the axis, used to turn stations into positions; code checks it for
    /// null and, when it is null, falls back to m_axis with a logged warning.
    /// </summary>
    private IGeoCurve m_h;
    /// <summary>
    /// Set only by the bridge-axis constructor; its presence switches naming, JSON storage and the
    /// grid plane origin in createAxisCurve.
    /// </summary>
    private brarerio.model.bridge.Axis m_axisData;

    /// <summary>
    /// Station-based alignment, built only from bridge axis data; evalOnAxis and addPlacement read
    /// stations from it when it is set.
    /// </summary>
    private BrareRio.Geometry.Curve3d m_alignment;
    private BrareRio.Geometry.Curve3d m_halg;

    private List<StructuralCurve> m_scvs;
    private List<Placement> m_placements;

    private const double c_tol = 1e-8;

    /// <summary>
    /// Station interval covered by the axis; how it is computed depends on the constructor.
    /// </summary>
    private Interval m_range;

    /// <summary>
    /// Lazy per-instance caches filled from the document on first use; elements created later are
    /// not added to them.
    /// </summary>
    private List<DirectShape> m_allDirectShapes;
    private List<GraphicsStyle> m_allGraphicsStyles;

    ElementId m_graphicsStyleMainAxis;

    /// <summary>
    /// Rebuilds an axis from ready-made parts for clone, createReversed and createTransformed, with
    /// no preprocessing; the range becomes the union of the curves' ranges, and the alignment and
    /// bridge data are not carried over.
    /// </summary>
    private StructuralAxis
    (
      String                id,
      IGeoCurve             axis,
      IGeoCurve             h,
      List<StructuralCurve> scvs,
      List<Placement>       placements,
      AxisType              typ
    )
    {
      m_id         = id;
      m_scvs       = scvs;
      IsContinuous = true;
      m_placements = placements;
      m_axis       = axis;
      m_h          = h;
      Type         = typ;

      m_range = Interval.create( m_scvs.Select( cv => cv.Range ) );
    }

    /// <summary>
    /// Builds an element-curve axis from the structural curves alone: sections are nested, the
    /// curves are ordered end to end, and an axis is interpolated through every section.
    /// </summary>
    private StructuralAxis( String id, List<StructuralCurve> scvs )
    {
      m_id         = id;
      m_scvs       = preprocessStructuralElements( scvs );
      m_placements = new List<Placement>();
      Type         = AxisType.ElementCurve;

      // When the curves cannot be chained, m_axis stays null, so IsValid is false, although
      // HasGeometry can still be true and solids can still be made.
      if ( m_scvs == null || ! m_scvs.Any() || ! IsContinuous )
        return;

      // Sections are taken curve by curve in the order that preprocessing produced, so that order
      // decides how the interpolation runs.
      m_axis = StructuralHelper.createInterpolationCurve( m_scvs.SelectMany( cv => cv.Sections ).ToList() );
      var pts = m_scvs.SelectMany( cv => cv.Sections ).Select( sc => sc.Origin ).ToList();
      var dir = m_scvs.SelectMany( cv => cv.Sections ).Select( sc => sc.Normal ).ToList();
      // Pairs each section origin with its normal; both lists come from the same sequence, so Zip
      // loses nothing.
      m_h = StructuralHelper.createHorizontalProjection( m_axis, pts.Zip( dir, ( p, d ) => Tuple.Create( p, d ) ).ToList() );

      m_range = Interval.create( m_scvs.Select( cv => cv.Range ) );
    }

    /// <summary>
    /// Builds an alignment axis from point and direction pairs; the range is measured as distance
    /// along the horizontal projection, widened by the curves' own ranges.
    /// </summary>
    private StructuralAxis
    (
      String                           id,
      List<Tuple<XYZ, XYZ>>            points,
      List<StructuralCurve>            scvs,
      Boolean                          combineSlnInAxis = false
    )
    {
      m_id         = id;
      m_scvs       = defineSectionLoops( scvs );
      // Assigned after defineSectionLoops, which may clear it, so this path always ends with
      // IsContinuous true.
      IsContinuous = true;
      m_placements = new List<Placement>();
      Type         = AxisType.AlignmentCurve;
      if ( m_scvs == null || ! m_scvs.Any() )
        return;
      if ( combineSlnInAxis )
        m_scvs = groupById( m_scvs );

      // Axis and projection come from the given points, not from the sections.
      m_axis = StructuralHelper.createInterpolationCurve( points );
      m_h    = StructuralHelper.createHorizontalProjection( m_axis, points );

      // Start point of the curve whose range begins lowest and end point of the curve whose range
      // ends highest.
      XYZ  minPt      = m_scvs.MinBy( cv => cv.Range.I0 ).getEndStation( 0 );
      XYZ  maxPt      = m_scvs.MaxBy( cv => cv.Range.I1 ).getEndStation( 1 );
      var r           = Interval.create( m_scvs.Select( cv => cv.Range ) );
      // Measures along the horizontal projection when there is one, otherwise along the 3D axis.
      var drf         = m_h ?? m_axis;
      Double parFirst, parLast;
      // Each end is projected onto drf and measured from parameter 0, rounded to 4 decimals; for
      // example, distances 12.34567 and 80.0 with r = [2, 3] give the range [10.3457, 83.0]. When
      // either projection fails, the range is empty.
      if ( drf.project( minPt, out parFirst ) && drf.project( maxPt, out parLast ) )
        m_range = Interval.create(
          Math.Round( GeomFunc.computeDistanceInCurve( drf, 0, parFirst, 100 ), 4 ) - r.I0,
          Math.Round( GeomFunc.computeDistanceInCurve( drf, 0, parLast, 100 ), 4 ) + r.I1 );
      else
        m_range = Interval.empty();
    }

    /// <summary>
    /// Builds an alignment axis from bridge axis data; the id is the axis uid, and the range is the
    /// min and max of the curves' own ranges, with no projection.
    /// </summary>
    private StructuralAxis( brarerio.model.bridge.Axis axis, List<StructuralCurve> scvs, Boolean combineSlnInAxis = false )
    {
      m_id         = axis.uid;
      m_axisData   = axis;

      m_scvs       = defineSectionLoops( scvs );
      IsContinuous = true;
      m_placements = new List<Placement>();
      Type         = AxisType.AlignmentCurve;
      if ( m_scvs == null || ! m_scvs.Any() )
        return;
      if ( combineSlnInAxis )
        m_scvs = groupById( m_scvs );

      var plnView = axis.geometry.plan_view;
      m_alignment = InfraCurveFactory.computeSofGeoCurve( axis.geometry );
      // Uses the plan view alignment when it holds data, otherwise a horizontal projection of the
      // 3D curve starting at the plan view station, or 0 when there is no plan view.
      m_halg = InfraCurveFactory.hasAlignmentData( plnView )
        ? InfraCurveFactory.computeSofGeoCurve( plnView )
        : InfraCurveFactory.CreateHorizontalProjection( axis.geometry.curve, axis.geometry.plan_view?.station ?? 0 );

      m_axis = InfraCurveFactory.toGeoCurve( m_alignment );
      m_h    = InfraCurveFactory.toGeoCurve( m_halg );

      var minPt = m_scvs.Min( cv => cv.Range.I0 );
      var maxPt = m_scvs.Max( cv => cv.Range.I1 );
      m_range = Interval.create( minPt, maxPt );
    }

    /// <summary>
    /// Axis data wins over points, which win over the curves-only build; when axis is given, id is
    /// ignored in favour of axis.uid.
    /// </summary>
    public static StructuralAxis createStructuralAxis
    (
      String                           id,
      List<StructuralCurve>            scvs,
      List<Tuple<XYZ, XYZ>>            points = null,
      brarerio.model.bridge.Axis       axis = null,
      Boolean                          combineSlnInAxis = false
    )
    {
      if (axis != null)
        return new StructuralAxis( axis, scvs, combineSlnInAxis );
      if (points != null)
        return new StructuralAxis( id, points, scvs, combineSlnInAxis );
      return new StructuralAxis( id, scvs );
    }

    /// <summary>
    /// An axis with curves but no axis curve, such as a non-continuous element axis, has geometry
    /// but is not valid, so placement and axis-curve creation refuse it.
    /// </summary>
    public Boolean IsValid => m_axis != null && m_scvs != null && m_scvs.Any();

    public Boolean HasGeometry => m_scvs != null && m_scvs.Any();

    public String Id => m_id;

    private Boolean IsContinuous { get; set; }

    public IGeoCurve Curve => m_axis;

    private IGeoCurve AlignmentCurve => m_h;

    private AxisType Type { get; set; }

    public Boolean IsAlignmentAxis => Type == AxisType.AlignmentCurve;

    /// <summary>
    /// Station lookups add Range.I0, so element-curve axes offset their stations by the start of
    /// Interval.empty().
    /// </summary>
    public Interval Range => IsAlignmentAxis && m_range != null ? m_range : Interval.empty();

    public List<StructuralCurve> Elements => m_scvs;

    private GridType DefaultGridType { get; set; }

    private List<DirectShape> AllDirectShapes
    {
      get
      {
        if ( m_allDirectShapes == null )
          m_allDirectShapes = Common.collectElements<DirectShape>( Application.Instance.RevitDocument );
        return m_allDirectShapes;
      }
    }

    /// <summary>
    /// Finds or creates the "BrareRio-Axis-Main" subcategory, drawn in blue, and caches the id of
    /// its projection style. It returns null when the category is missing or cannot take
    /// subcategories.
    /// </summary>
    private ElementId GraphicsStyleMainAxis
    {
      get
      {
        var doc = Application.Instance.RevitDocument;
        // Once found or made, the style id is reused, and neither the list nor the document is
        // searched again.
        if ( m_graphicsStyleMainAxis != null )
          return m_graphicsStyleMainAxis;

        {
          if ( m_allGraphicsStyles == null )
            m_allGraphicsStyles = Common.collectElements<GraphicsStyle>( doc );
          var gs = m_allGraphicsStyles.FirstOrDefault( it => it.Name == "BrareRio-Axis-Main" );
          if ( gs == null )
          {
            // Family documents have no axis category of their own, so Generic Model hosts the
            // subcategory there.
            var category =
              Category.GetCategory( doc, doc.IsFamilyDocument ? BuiltInCategory.OST_GenericModel : AxisFactory.AxisCategory );
            if ( category == null || ! category.CanAddSubcategory )
              return null;
            // Adding a subcategory changes the document, so a Revit transaction must be open when
            // this first runs.
            var subcategory = doc.Settings.Categories.NewSubcategory( category, "BrareRio-Axis-Main" );
            if ( subcategory == null )
              return null;
            subcategory.LineColor = new Color( 0, 0, 255 );
            gs                    = subcategory.GetGraphicsStyle( GraphicsStyleType.Projection );
          }

          m_graphicsStyleMainAxis = gs.Id;
          return m_graphicsStyleMainAxis;
        }
      }
    }

    /// <summary>
    /// Reuses DefaultGridType only when its document hashes the same as doc; otherwise takes the
    /// first grid type found, which is null when the document has none.
    /// </summary>
    private GridType getDefaultGridType( Document doc )
    {
      if ( DefaultGridType           != null &&
           DefaultGridType.Document.GetHashCode() == doc.GetHashCode() )
        return DefaultGridType;

      var gridTypes = InfraExtension.findGridTypes( doc );

      // return first for now
      return gridTypes.FirstOrDefault();
    }

    /// <summary>
    /// Accepts a prebuilt placement only when it names this axis as host and the axis is valid; S
    /// above 1.0 is refused, so for example 1.2 is rejected while 1.0 passes.
    /// </summary>
    public Boolean addPlacement( Placement pl )
    {
      if ( pl == null || pl.HostAxisId        != m_id || ! IsValid )
        return false;
      if ( pl.S.isGreater( 1.0 ) )
        return false;
      m_placements.Add( pl );
      return true;
    }

    /// <summary>
    /// Turns a station into a parameter on the 3D axis, builds a horizontal frame there and lets
    /// Placement.createAtAxis make the placement; invalid placements are dropped.
    /// </summary>
    public Boolean addPlacement( String id, String uid, Double station, Double rot,
      Double                             rotx, Double       roty, Double rotz, Placement.Properties props,
      XYZ                                gravityDirection )
    {
      if ( ! IsValid )
        return false;

      var param   = getProjectedParameter( station );
      var xForm   = geHorizontalProjectionOfDerivatives( station, param );
      var pl      = Placement.createAtAxis( this, id, uid, param, xForm, rot, rotx, roty, rotz, props, gravityDirection );
      if ( pl == null || ! pl.IsValid )
        return false;

      m_placements.Add( pl );
      return true;
    }

    /// <summary>
    /// Takes the coordinate system directly from the station-based alignment, so no parameter
    /// lookup on m_axis is involved.
    /// </summary>
    public bool addPlacement( brarerio.model.bridge.Placement pl, XYZ gravityDirection )
    {
      if ( !IsValid )
        return false;

      // the param pl id dows not correspond to a parameter on an element (curve) so we simply copy the coordinate system 
      var cs  = InfraCurveFactory.getPlacementCoordinateSystem( m_alignment, pl );
      var placement = Placement.createFromSofPlacement( m_id, pl.id, pl.uid, pl.station, cs, (Placement.Properties)pl.type, gravityDirection );

      m_placements.Add( placement );
      return true;
    }

    /// <summary>
    /// Keeps the full normalized frame only where the tangent is vertical; elsewhere it returns a
    /// frame whose only non-zero axis is the tangent flattened onto the XY plane, so a tangent
    /// (0.6, 0, 0.8) becomes (0.6, 0, 0).
    /// </summary>
    private Transform geHorizontalProjectionOfDerivatives( Double station, Double param )
    {
      var xForm = m_axis.computeDerivatives( param );
      var tng   = xForm.BasisX.Normalize();
      if ( tng.isParallel( XYZ.BasisZ ) )
        return xForm.normalize();

      Transform res   = Transform.Identity;
      var       plane = Plane.CreateByNormalAndOrigin( XYZ.BasisZ, XYZ.Zero );
      res.BasisX = plane.orthoProjectIntoPlane( tng );
      res.BasisY = XYZ.Zero;
      res.BasisZ = XYZ.Zero;
      // The origin is taken from the horizontal projection at the station, not from the 3D axis,
      // whenever a projection exists.
      res.Origin = m_h != null ? m_h.evaluate( getNormalizedParameterOnHorizontalProjection( station )) : xForm.Origin;
      return res;
    }

    /// <summary>
    /// Without a projection, it divides the station by the axis length to get a normalized
    /// parameter, so station 25 on a 100-long axis gives 0.25, with no Range.I0 offset.
    /// </summary>
    private Transform getDerivativesAtHorizontalProjection( Double station )
    {
      if ( m_h != null )
      {
        var param = getNormalizedParameterOnHorizontalProjection( station );
        return m_h.computeDerivatives( param );
      }

      Application.Instance.logWarning( "Possible inaccuracy due to lost of data during evaluation of parameter on axis curve" );
      return m_axis.computeDerivatives( station / m_axis.length() );
    }

    /// <summary>
    /// Finds the 3D axis parameter that matches a station: it locates the station point on the
    /// horizontal projection and then maps that point onto the axis.
    /// </summary>
    private Double getProjectedParameter( Double station )
    {
      Double param;
      if ( m_h != null )
      {
        param = getNormalizedParameterOnHorizontalProjection( station );
        var pt = m_h.evaluate( param );
        var dd = Math.Abs( m_axis.distance( pt ) );
        // When the projected point already lies on the axis, or the axis is not a Revit curve, a
        // closest-point projection is enough.
        if ( dd.isLessOrEqual( GeomFunc.ShortCurveTolerance ) || !(m_axis is RvtCurve) )
        {
          if ( ! m_axis.project( pt, out param ) )
          {
            Application.Instance.logWarning( "Possible inaccuracy due to lost of data during evaluation of parameter on axis curve" );
            param = getNormalizedParameterOnAxis( station );
          }
        }
        else
        {
          // Otherwise it runs a vertical line through the point, reaching twice the point-to-axis
          // distance up and down (dd = 3 gives z from +6 to -6), and takes the first crossing with
          // the axis curve.
          var dl     = Line.CreateBound( pt + 2.0 * dd * XYZ.BasisZ, pt - 2.0 * dd * XYZ.BasisZ );
          var rvtCrv = (RvtCurve) m_axis;
          var cv0    = rvtCrv.BaseCurve;
          SetComparisonResult result = cv0.Intersect( dl, out IntersectionResultArray irs );
          if ( result == SetComparisonResult.Disjoint || irs.Size == 0 || irs[ 0 ].UVPoint == null)
          {
            Debug.rvt_assert( false );
            Application.Instance.logWarning( "Possible inaccuracy due to lost of data during evaluation of parameter on axis curve" );
            param = getNormalizedParameterOnAxis( station );
          }
          else
          {
            // The intersection gives a raw curve parameter, so it is normalized to match the other
            // branches.
            param = cv0.ComputeNormalizedParameter( irs[ 0 ].UVPoint.U );
          }
        }


      }
      else
      {
        Application.Instance.logWarning( "Possible inaccuracy due to lost of data during evaluation of parameter on axis curve" );
        param = getNormalizedParameterOnAxis( station );
      }

      return param;
    }

    /// <summary>
    /// Adds Range.I0 to the station, rounds to 4 decimals and finds the parameter at that distance
    /// along the projection, clamped to [0, 1]; for example, station 5 with Range.I0 = 10.25 looks
    /// up distance 15.25, and a distance past the end gives 1.
    /// </summary>
    private Double getNormalizedParameterOnHorizontalProjection
    (
      Double                 station
    )
    {
      var st       = station + Range.I0;
      var param    = GeomFunc.getParameterAtDistance( m_h, st.Round(4) );
      return Math.Min( Math.Max( param, 0.0 ), 1.0 );
    }

    /// <summary>
    /// Same lookup as on the horizontal projection, but measured along the 3D axis.
    /// </summary>
    private Double getNormalizedParameterOnAxis
    (
      Double                 station
    )
    {
      Double st = station + Range.I0;
      Double param = GeomFunc.getParameterAtDistance( m_axis, st.Round( 4 ) );
      return Math.Min( Math.Max( param, 0.0 ), 1.0 );
    }

    /// <summary>
    /// Nests sections and then orders and orients the curves end to end; if they cannot be chained,
    /// IsContinuous is cleared and the curves are returned unordered.
    /// </summary>
    private List<StructuralCurve> preprocessStructuralElements( List<StructuralCurve> axisSet )
    {
      IsContinuous = true;
      
      var scvs = defineSectionLoops( axisSet );
      if ( scvs.Count <= 1 || !IsContinuous )
        return scvs;

      IList<Curve> curves = scvs.Select( cv => cv.getBasisCurve().toCurve() ).ToList();
      // makeContiguous returns null when the basis curves do not form one chain.
      curves = curves.makeContiguous();
      if ( curves == null )
      {
        IsContinuous = false;
        return scvs;
      }
      
      List<StructuralCurve> res = new List<StructuralCurve>();
      foreach ( Curve c in curves )
      {
        XYZ pt0 = c.GetEndPoint( 0 );
        XYZ pt1 = c.GetEndPoint( 1 );
        // Matches each chained curve back to a structural curve by its end points, in either
        // direction.
        StructuralCurve scv = scvs.FirstOrDefault( cv =>
        {
          XYZ cPt0 = cv.getEndPoint( 0 );
          XYZ cPt1 = cv.getEndPoint( 1 );
          return ( cPt0.IsEqual( pt0 ) && cPt1.IsEqual( pt1 ) ) || ( cPt0.IsEqual( pt1 ) && cPt1.IsEqual( pt0 ) );
        } );
        // If any chained curve has no match, the whole unordered list is returned.
        if ( scv == null )
          return scvs;
        if ( ! scv.getEndPoint( 0 ).IsEqual( pt0 ) )
          scv = scv.createReversed() as StructuralCurve;
        res.Add( scv );
      }

      return res;
    }

    /// <summary>
    /// Curves at the same location are nested: the one whose first section has the largest area
    /// becomes the outer curve, and the others become its interior loops where they fit. For
    /// example, start areas 10, 4 and 12 make the 12 curve outer, and 10 and 4 are then tested
    /// against it.
    /// </summary>
    private List<StructuralCurve> defineSectionLoops( List<StructuralCurve> axisSet )
    {
      if ( axisSet.Count <= 1 )
        return axisSet;
      var comparer = new AxisCurvecomparer();
      // With a constant hash, GroupBy compares each curve with the first curve of every group so
      // far.
      var cgs      = axisSet.GroupBy( it => it, comparer ).Select( it => it.ToList() );
      if ( cgs.All( gp => gp.Count <= 1 ) )
        return axisSet;

      List<StructuralCurve> res = new List<StructuralCurve>();
      foreach ( var gp in cgs )
      {
        if ( gp.Count == 1 )
        {
          res.Add( gp.First() );
          continue;
        }

        var sortedGp = gp.OrderByDescending( ax => ax.getSectionAt( 0 ).area() );
        StructuralCurve axis = sortedGp.First();
        foreach ( var it in sortedGp.Skip( 1 ) )
        {
          if ( axis.definesInteriorLoop( it ) )
          {
            axis.setAsInteriorLoop( it );
          }
          else
          {
            // A curve at the same location that does not fit inside stays separate, and the axis
            // is marked not continuous.
            res.Add( it );
            IsContinuous = false;
          }
        }

        // The outer curve is added after its rejected siblings, so group order can differ from
        // input order.
        res.Add( axis );
      }

      return res;
    }


    /// <summary>
    /// Merges curves that share a SlnId into one curve built from all their sections in list order,
    /// with id, type, material and axis taken from the first; inner loops are appended.
    /// </summary>
    private List<StructuralCurve> groupById( List<StructuralCurve> set )
    {
      var cgs = set.GroupBy( it => it.SlnId ).Select( it => it.ToList() );
      if ( cgs.All( gp => gp.Count <= 1 ) )
        return set;

      var res = new List<StructuralCurve>();
      foreach ( var gp in cgs )
      {
        if ( gp.Count == 1 )
        {
          res.Add( gp.First() );
          continue;
        }

        var axis = new StructuralCurve
        (
          gp.SelectMany(c => c.Sections).ToList(),
          gp.First().SlnId,
          (Int32) gp.First().ElmentType,
          gp.First().MaterialId,
          gp.First().AxisId
        );

        var scvs = gp.Where( c => c.InnerLoops.Any() );
        foreach ( StructuralCurve scv in scvs )
        {
          foreach ( var innerLoop in scv.InnerLoops )
            axis.appendToInteriorLoop( innerLoop );
        }

        // If the merged curve is invalid, the group's original curves are kept instead.
        if ( axis.IsValid() )
          res.Add( axis );
        else
          res.AddRange( gp );
      }

      return res;
    }

    /// <summary>
    /// Needs exactly one option per curve and returns null otherwise; joinElements builds one solid
    /// for the whole axis, and without it each curve gets its own.
    /// </summary>
    public List<Tuple<StructuralCurve, List<GeometryObject>>> createSolidGeometry( List<SolidOptions> op, bool joinElements = false )
    {
      if ( ! HasGeometry || op.Count != m_scvs.Count )
        return null;

      if ( joinElements )
        return createAxisGeometry( op );

      return createStructuralElementsGeometry( op );
    }

      /// <summary>
      /// Builds each curve's solid, and where that throws, tries in turn: segmented geometry, a
      /// clone with reduced cross sections, that clone reversed, and finally the original reversed
      /// by segments. Only exceptions move on to the next step; a null result just leaves the curve
      /// out. Every result is keyed to the original curve, and the method returns null when no
      /// curve produced anything.
      /// </summary>
      private List<Tuple<StructuralCurve, List<GeometryObject>>> createStructuralElementsGeometry( List<SolidOptions> options )
    {
      var res = new List<Tuple<StructuralCurve, List<GeometryObject>>>();

      var zip = m_scvs.Zip( options, ( scv, op ) => new { scv, op } );
      foreach ( var it in zip )
      {
        try
        {
          var cv = it.scv.createSolidGeometry( it.op );
          if ( cv != null )
          {
            res.Add( Tuple.Create( it.scv, new List<GeometryObject> { cv } ) );
          }
        }
        catch ( Exception ex )
        {
          Application.Instance.logWarning(
            "Cannot generate geometry for axis " + m_id + " - " + it.scv.Id + ". " + ex.Message + $" \n {ex.StackTrace}" );
          // The flag is set on the original curve, so callers can see it after the call.
          it.scv.HasDegeneracies = true;
          try
          {
            var csg_cv = it.scv.createSolidGeometryBySegments( it.op );
            if ( csg_cv != null )
            {
              res.Add( Tuple.Create( it.scv, csg_cv.Select( g => (GeometryObject) g ).ToList() ) );
            }
          }
          catch ( Exception exSegment )
          {
            Application.Instance.logError("Cannot generate segmented geometry for axis " + m_id + " - " + it.scv.Id + ". " + exSegment.Message + $" \n {exSegment.StackTrace}");

            // Reduction runs on a clone so that the original curve's sections stay as they were.
            var cloned_scv = it.scv.clone() as StructuralCurve;

            try
            {
              cloned_scv.reduceCrossSectionGeometry(2);
              GeometryObject reducedgeom = cloned_scv.createSolidGeometry( it.op );
              if ( reducedgeom != null)
                res.Add( Tuple.Create( it.scv, new List<GeometryObject> { reducedgeom } ) );
            }
            catch (Exception exReduced)
            {
              Application.Instance.logError("Cannot generate reduced geometry for axis " + m_id + " - " + it.scv.Id + ". " + exReduced.Message + $" \n {exReduced.StackTrace}");
              try
              {
                StructuralCurve reverse = cloned_scv.createReversed() as StructuralCurve;
                GeometryObject reducedreverse = reverse.createSolidGeometry(it.op);
                if (reducedreverse != null)
                  res.Add(Tuple.Create(it.scv, new List<GeometryObject> { reducedreverse }));
              }
              catch (Exception exReducedReverse)
              {
                Application.Instance.logError("Cannot generate reversed reduced geometry for axis " + m_id + " - " + it.scv.Id + ". " + exReducedReverse.Message + $" \n {exReducedReverse.StackTrace}");
                try
                {
                  StructuralCurve modscv = it.scv.createReversed() as StructuralCurve;
                  var          res_scv   = modscv.createSolidGeometryBySegments(it.op);
                  if (res_scv != null)
                  {
                    res.Add(Tuple.Create(it.scv, res_scv.Select(g => (GeometryObject) g).ToList()));
                  }
                }
                catch (Exception exReverseSegments)
                {
                  Application.Instance.logError("Cannot generate reversed segmented geometry for axis " + m_id + " - " + it.scv.Id + ". " + exReverseSegments.Message + $" \n {exReverseSegments.StackTrace}");
                }
              }
            }
          }
        }
      }

      return res.Any() ? res : null;
    }

    /// <summary>
    /// Unions the solids one at a time, starting from the first, so it needs a non-empty list; a
    /// null union result or an exception returns the input list unchanged.
    /// </summary>
    private List<GeometryObject> mergeSolids( List<GeometryObject> geom )
    {
      Solid res = geom.First() as Solid;
      foreach ( Solid sol in geom.Skip( 1 ) )
      {
        try
        {
          res = BooleanOperationsUtils.ExecuteBooleanOperation( res, sol, BooleanOperationsType.Union );
          if ( res == null )
            return geom;
        }
        catch ( Exception ex )
        {
          Application.Instance.logError( "Cannot Execute Boolean Union on Solids. " + ex.Message );
          res = null;
          break;
        }
      }

      return res == null ? geom : new List<GeometryObject> { res };
    }

    /// <summary>
    /// Sweeps one solid through every section of all curves using the first option, then subtracts
    /// a solid made from all interior loops. The difference is kept only when it has positive
    /// volume; any failure falls back to per-curve solids.
    /// </summary>
    private List<Tuple<StructuralCurve, List<GeometryObject>>> createAxisGeometry( List<SolidOptions> options )
    {
      Solid solid = null;

      try
      {
        var structCurve = new StructuralCurve( m_scvs.SelectMany( cv => cv.Sections ).ToList() );
        solid          = structCurve.createSolidGeometry( options.FirstOrDefault() );
        if ( solid != null )
        {
          var interiorCv = new StructuralCurve( m_scvs.SelectMany( cv => cv.InnerLoops.SelectMany( it => it ) ).ToList() );
          if ( interiorCv.IsValid() )
          {
            var interiorSolid =  interiorCv.createSolidGeometry( options.FirstOrDefault() );
            var resSolid =  BooleanOperationsUtils.ExecuteBooleanOperation( solid, interiorSolid, BooleanOperationsType.Difference );
            if ( resSolid != null && resSolid.Volume.isGreater( 0) )
              solid = resSolid;
          }
        }


      }
      catch ( Exception ex )
      {
        Application.Instance.logError( "Error combining axis geometry: " + ex.Message );
        solid = null;
      }

      if ( solid == null )
      {
        Application.Instance.logError( "Cannot create combined Axis geometry" );
        return createStructuralElementsGeometry( options );
      }

      // The single solid is keyed to the first curve.
      return new List<Tuple<StructuralCurve, List<GeometryObject>>>
      {
        Tuple.Create( m_scvs.First(), new List<GeometryObject> { solid } )
      };
    }

    /// <summary>
    /// Writes adaptive families and returns their paths: one family per curve, closed after each,
    /// or, with CombineElements, one family for the whole axis. Names are made unique unless
    /// elements are being updated. Both flags are read from the first option only.
    /// </summary>
    public List<string> createAdaptiveGeometry(
      Autodesk.Revit.ApplicationServices.Application app,
      List<BrareRio.Analysis.Import.CabdModel.ParametricModelImportOptions> options,
      Action<string, double> progress = null,
      Func<bool> abort = null )
    {
      List<string> res = new List<string>();

      bool combineElements = options.FirstOrDefault().CombineElements;
      bool updateElements = options.FirstOrDefault().UpdateElements;


      Document doc = null;
      int progressCounter = 0;
      // The abort callback is checked before each curve, and the progress fraction is curves done
      // over the total, so the third of four reports 0.75.
      foreach ( var it in Enumerable.Zip( m_scvs, options, ( scv, op ) => new { scv, op } ) )
      {
        if (abort != null && abort())
          break;

        try
        {
          // doc is null on the first pass and, in per-curve mode, after each family is closed.
          if ( doc == null )
          {
            string famName = combineElements ? $"{StructuralHelper.s_AppID}_{( IsAlignmentAxis ? "Axis" : "SLN" )}_{Id}" : $"{StructuralHelper.s_AppID}_{( IsAlignmentAxis ? "Axis" : "SLN" )}_{Id}-{it.scv.Id}";
            if ( ! updateElements && it.op.Material != null )
              famName = it.op.Material.Document.makeUniqueFamilyName( famName );

            doc = app.createAdaptiveFamily( famName, InfraExtension.getFamilyTemplateName() );

            // A family that could not be created skips the curve without reporting progress.
            if ( doc == null )
              continue;
          }

          Form form = it.scv.createAdaptiveGeometry( app, it.op, ref doc );

          if ( ! combineElements )
          {
            if ( form != null )
              res.Add( doc.PathName );
            // Each per-curve family is saved on close only when a form was made, and its path is
            // listed only then.
            doc.Close( form != null );
            doc = null;
          }

          progress?.Invoke( it.scv.Id, ( (double)++progressCounter ) / m_scvs.Count );
        }
        catch ( Exception ex )
        {
          Application.Instance.logWarning(
            $"Cannot generate Adaptive geometry for Structural Curve {m_id} - {it.scv.Id}. {ex.Message} \n {ex.StackTrace}" );
          if ( ! combineElements && doc != null )
          {
            if ( doc.IsValidObject )
              doc.Close( false );
            doc = null;
          }
        }
      }


      // In per-curve mode doc is null by now, so this only saves and lists the combined family.
      if ( doc != null && doc.IsValidObject )
      {
        res.Add( doc.PathName );
        doc.Close( true );
      }
      else if ( ! res.Any() )
      {
        return null;
      }
      
      return res;
    }

    /// <summary>
    /// For each curve, gathers an approximating polyline and the section outlines as lines; curves
    /// with neither are skipped, so list positions need not match Elements.
    /// </summary>
    public List<List<GeometryObject>> createWireFrameGeometry()
    {
      if ( ! HasGeometry )
        return null;

      List<List<GeometryObject>> geometryPerCurve = new List<List<GeometryObject>>();

      foreach ( StructuralCurve sCurve in m_scvs )
      {
        List<GeometryObject> curveGeometry = new List<GeometryObject>();

        Curve cpolyLine = sCurve.approximateCurve();
        if ( cpolyLine != null )
          curveGeometry.Add( cpolyLine );

        var xsecLines = sCurve
          .createSectionGeometry( true )
          .SelectMany( pl => pl.approximateLines() ).ToList();
        if ( xsecLines.Any() )
          curveGeometry.AddRange( xsecLines );

        if ( curveGeometry.Any() )
          geometryPerCurve.Add( curveGeometry );
      }

      return geometryPerCurve.Any() ? geometryPerCurve : null;
    }

    /// <summary>
    /// With alignment data, s is a station on the alignment; otherwise it is a parameter on m_axis.
    /// evaluate goes through here as well.
    /// </summary>
    XYZ evalOnAxis(Double s)
    {
      if (m_alignment == null)
        return m_axis.evaluate(s);
      var der = InfraCurveFactory.getDerivativesAtStation( m_alignment, s );
      return der.Origin;
    }

    XYZ evalOnHorizontalProjection(Double s)
    {
      if (m_halg == null)
        return m_h.evaluate(s);
      var der = InfraCurveFactory.getDerivativesAtStation(m_halg, s);
      return der.Origin;
    }

    /// <summary>
    /// Makes up to one surface, one grid and one section element per placement, at the axis point
    /// for its S; importItems, when given, limits the placements by id.
    /// </summary>
    public List<ElementId> createPlacements
    (
      Document                 revitDoc,
      Boolean                  asGrid = true,
      Boolean                  asSurface = true,
      BuiltInCategory          catPlacement = BuiltInCategory.OST_Site,
      Boolean                  asSection = false,
      List<String>             importItems = null
    )
    {
      List<ElementId> res = new List<ElementId>();

      foreach ( Placement pl in m_placements )
      {
        if ( importItems != null && ! importItems.Contains( pl.Id ) )
          continue;
        var pt = evalOnAxis( pl.S );
        if ( asSurface )
        {
          var surf = pl.createAsSurface( revitDoc, pt, 10.0, catPlacement );
          if (surf != null)
            res.Add( surf.Id );
        }

        if ( asGrid )
        {
          var grid = pl.createAsGrid( revitDoc, pt, 20.0 );
          if ( grid != null )
            res.Add( grid.Id );
        }

        if ( asSection )
        {
          var section = pl.createAsSection( revitDoc, pt, 10.0, 0.03048 );
          if ( section != null )
            res.Add( section.Id );
        }
      }

      return res;
    }

    /// <summary>
    /// Creates the axis as a direct shape drawn with the main-axis style and, when a horizontal
    /// projection exists, as a multi-segment grid labelled with the axis id. For bridge axes, the
    /// axis JSON and a supplementary axis definition are stored in the shape's dictionary.
    /// </summary>
    public List<ElementId> createAxisCurve
    (
      Document                 revitDoc,
      Boolean                  asGrid = true,
      Boolean                  asDirectShape = true,
      BuiltInCategory          cat = AxisFactory.AxisCategory,
      String                   geoId = AxisFactory.GeoID
    )
    {
      if ( ! IsValid )
        return null;
      List<ElementId> eIds = new List<ElementId>();

      if ( asDirectShape )
      {
        string tName = generateAxisElementName();
        m_axis.setGraphicsStyle( GraphicsStyleMainAxis );
        var ds = m_axis.createModelAsDirectShape( revitDoc, AxisFactory.AxisCategory, StructuralHelper.s_AppID, AxisFactory.GeoID, tName );
        if ( ds != null )
          eIds.Add( ds.Id );
        if (m_axisData != null)
        {
          var json = AxisModeler.serializeToJson( m_axisData );
          if (!string.IsNullOrEmpty( json ))
          {
            var access = new InfraElementDictionaryAccess( ds );
            access.serializeToDictionary( "BRARERIO_SIX_AXIS_GEOMETRY_DATA", json );
            
            var axisDef = new SupplementaryAxisDefinition
            { 
              AxisUid = m_axisData.uid,
              CoordinateSystem = DB.CoordinateSystemType.Global,
              StationingBeginning = 0,
              CreatePlacementRepresentation = false
            };

            access.serializeToDictionary( SupplementaryAxisDefinition.Sof_Key, axisDef );
            
          }
        }
      }

      if ( asGrid && m_h != null )
      {
        var       gtype = getDefaultGridType( revitDoc );
        // The projection is broken into basic curves at tolerance 0.01 so that a CurveLoop and a
        // multi-segment grid can take them.
        var       curveLoopList = m_h.toCurve().toBasicCurves(0.01, false);
        CurveLoop curveLoop = CurveLoop.Create( curveLoopList );
        // A straight projection does not define a plane, so then a horizontal plane through the
        // projection's start is used; for bridge axes that start is evaluated at m_range.I0 as a
        // station.
        var       gridPlane = curveLoop.HasPlane() ? curveLoop.GetPlane() : Plane.CreateByNormalAndOrigin( XYZ.BasisZ, evalOnHorizontalProjection(m_axisData == null ? 0.0 : m_range.I0));
        SketchPlane gridSkPlane = SketchPlane.Create( revitDoc, gridPlane );
        var         id       = MultiSegmentGrid.Create( revitDoc, gtype.Id, curveLoop, gridSkPlane.Id );
        if ( id != ElementId.InvalidElementId )
        {
          eIds.Add( id );
          MultiSegmentGrid grid = revitDoc.getElement<MultiSegmentGrid>(id);
          grid.Text = m_id;
        }
      }

      return eIds;
    }
      
    /// <summary>
    /// Non-bridge axes get the prefix plus a new GUID. Bridge axes use the prefix plus the uid,
    /// adding a GUID only when a direct shape with the same application ids and name exists.
    /// </summary>
    private string generateAxisElementName()
    {
      if ( m_axisData == null )
        return InfraResources.Instance.Provider.GetString( "SIX_AXIS_PREFIX" ) + Guid.NewGuid().ToString();
      var tName = InfraResources.Instance.Provider.GetString( "SIX_AXIS_PREFIX" ) + m_axisData.uid;
      if ( ! isUnique( StructuralHelper.s_AppID, AxisFactory.GeoID, tName ) )
        tName += "-" + Guid.NewGuid().ToString();
      return tName;

    }
    /// <summary>
    /// Checks against the cached AllDirectShapes, so shapes created after the cache was filled are
    /// not seen.
    /// </summary>
    private Boolean isUnique
    (
      String                   appID,
      String                   geoID,
      String                   tName
    )
    {
            
      return !AllDirectShapes.Any( ds => ds.ApplicationId == appID && 
                                         ds.ApplicationDataId == geoID &&
                                         ds.Name == tName); 
    }

    public Boolean IsBound => m_axis.IsBound;

    public Double length() => m_axis.length();

    public Double distance(XYZ pt) => m_axis.distance(pt);

    /// <summary>
    /// Deep-copies the axis, projection, curves and placements; the copy evaluates on m_axis
    /// because the alignment data is not passed on.
    /// </summary>
    public IGeoCurve clone()
    {
      StructuralAxis cl = new StructuralAxis
      (
        m_id,
        m_axis.clone(),
        m_h.clone(),
        m_scvs.Select(cv => cv.clone() as StructuralCurve).ToList(),
        m_placements.Select(pl => pl.clone()).ToList(),
        Type
      );
      return cl;
    }

    public IGeoCurve createReversed()
    {
      // Reverses each curve and also their order, so the first curve of the copy is the reversed
      // last one; placements are cloned without change.
      StructuralAxis cl = new StructuralAxis
      (
        m_id,
        m_axis.createReversed(),
        m_h.createReversed(),
        m_scvs.Select(cv => cv.createReversed() as StructuralCurve).Reverse().ToList(),
        m_placements.Select(pl => pl.clone()).ToList(),
        Type
      );
      return cl;
    }
    public IGeoCurve createTransformed( Transform xForm )
    {
      // Applies the same transform to the curves, the projection, every curve and every placement.
      StructuralAxis cl = new StructuralAxis
      (
        m_id,
        m_axis.createTransformed(xForm),
        m_h.createTransformed(xForm),
        m_scvs.Select(cv => cv.createTransformed(xForm) as StructuralCurve).ToList(),
        m_placements.Select(pl => pl.transform(xForm)).ToList(),
        Type
      );
      return cl;
    }

    public XYZ evaluate( Double parameter ) => evalOnAxis(parameter);

    public XYZ getEndPoint( Int32 idx) => m_axis.getEndPoint(idx);

    public Double getEndParameter(Int32 idx) => m_axis.getEndParameter(idx);

    public Double computeNormalizedParameter(Double parameter) => m_axis.computeNormalizedParameter(parameter);

    public Transform computeDerivatives(Double parameter) => m_axis.computeDerivatives(parameter);

    public IList<XYZ> tessellate() => m_axis.tessellate();

    public Boolean project(XYZ pt, out Double parameter)
    {
      return m_axis.project(pt, out parameter);
    }

    public IGeoCurve createBound(Double p0, Double p1) => m_axis.createBound(p0, p1);


    public List<Tuple<Double, XYZ>> intersect(Curve other) => m_axis.intersect(other);

    /// <summary>
    /// Groups members by location; Equals compares the section origins.
    /// </summary>
    private class AxisCurvecomparer : IEqualityComparer<StructuralCurve>
    {
      /// <summary>
      /// Location equality as decided by hasSameLocation; it is not guaranteed to be transitive,
      /// which is why grouping compares each curve with the first curve of each group.
      /// </summary>
      public bool Equals( StructuralCurve a, StructuralCurve b ) => a.hasSameLocation( b );

      // Curves at the same location within the tolerance can have start points on both sides of
      // a grid line, so every curve hashes alike and Equals decides.
      public int GetHashCode( StructuralCurve val ) => 0;
    }
  }
}
