using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using BrareRio.DBUtils;
using BrareRio.Revit.Geometry;
using BrareRio.Utils;

using GeomFunc = BrareRio.Revit.Geometry.GeomFunc;
using MathUtils = BrareRio.Utils.Math;

namespace BrareRio.Revit.Reinforcement
{
  /// <summary>
  /// This class is used to interpolate a set of rebar between two others following a given path.
  /// <para></para>
  /// Data defined by user:
  /// Two RebarBar objects. 
  /// Object of class RebarDistributionRules. 
  /// An optional curve defining the interpolation path. If this curve does not exist,
  /// by default, the interpolation path will be defined by the prfiles of the Rebar objects.
  /// <para></para>
  /// Data defined by the class:
  /// Host element of the first Rebar object
  /// The two curves defining the interpolation domain. If no interpolation curve is defined,
  /// this curve will be extracted from the two Rebar bars.
  /// The BarType of the rebar produced. Taken from the first rebar bar.
  /// The Rebar Shape of the rebar. Taken from the first rebar bar.
  /// </summary>
  public class RebarInterpolator : RebarInterpolatorBase
  {
    #region DATA

    /// <summary>
    /// defines spatial interpolation path for the new rebar
    /// </summary>
    protected Curve m_dCurve;

    /// <summary>
    /// number of auxiliary curves added to close the profiles
    /// </summary>
    int m_nAuxiliaryCurves;

    /// <summary>
    /// host solid that will contain the interpolation curves and new set of rebar
    /// </summary>
    protected Solid m_tSolid;

    /// <summary>
    /// the initial development curve
    /// </summary>
    protected Curve m_stCurve;

    /// <summary>
    /// object to define the intersection locations of a curve within a face
    /// </summary>
    protected RebarCurveInFace m_extCurve;

    /// <summary>
    /// true if the rebar must be kept orthogonal to the path
    /// </summary>
    protected bool m_ortho2path;

    /// <summary>
    /// transform applied to the profiles after reorientation of the first rebar set
    /// </summary>
    protected Transform m_extxForm;

    #endregion


    #region PROPERTIES

    /// <summary>
    /// true if base data is valid and both generating rebar are defined
    /// </summary>
    public override bool IsValid
    {
      get { return base.IsValid && m_rebar_0 != null && m_rebar_1 != null; }
    }

    #endregion


    #region CONSTRUCTORS

    /// <summary>
    /// constructor of curve interpolator
    /// </summary>
    public RebarInterpolator(Document revitDoc, Rebar barA, Rebar barB, Curve distributionCurve, RebarDistributionRule rule,
      bool ortho) :
      base(revitDoc, barA, rule)
    {
      m_dCurve = distributionCurve.Clone();
      m_rebar_1 = barB;
      m_nAuxiliaryCurves = 0;
      m_Xform = Transform.Identity;
      m_ortho2path = ortho;
      m_extxForm = Transform.Identity;
      extractRebarData();
    }

    /// <summary>
    /// constructor of Interpolator that select the curve for the distribution path.\
    /// </summary>
    public RebarInterpolator(Document revitDoc, Rebar barA, Rebar barB, RebarDistributionRule rule) :
      base(revitDoc, barA, rule)
    {
      m_rebar_1 = barB;
      m_nAuxiliaryCurves = 0;
      m_Xform = Transform.Identity;
      m_extxForm = Transform.Identity;
      extractRebarData();
    }

    /// <summary>
    /// interpolator constructor for background calculations
    /// </summary>
    /// <param name="revitDoc"></param>
    /// <param name="barA"></param>
    /// <param name="barB"></param>
    /// <param name="maxSpacing"></param>
    public RebarInterpolator(Document revitDoc, Rebar barA, Rebar barB, Curve distributionCurve, double maxSpacing) :
       base(revitDoc, barA, null)
    {
      m_dCurve = distributionCurve.Clone();
      m_rebar_1 = barB;
      m_Xform = Transform.Identity;
      m_extxForm = Transform.Identity;
      m_nAuxiliaryCurves = 0;
      m_layout = new RebarDistributionRule();
      m_layout.LayoutRule = SpacingRuleLayout.MaximumSpacing;
      m_layout.Spacing = maxSpacing;
      m_layout.NumberOfItems = 0;
      m_layout.Rotation = 0.0;
      // The layout is checked later, and only once the path has been validated.
      IsGeometryValid = false; // validate distribution path
      extractRebarData();
    }
    #endregion


    #region METHODS

    /// <summary>
    /// initializes the class data managed by Revit
    /// </summary>
    private void extractRebarData()
    {
      m_host = DBUtils.DocumentHelper.getElement(m_revitDocument, m_rebar_0.GetHostId());
      var barType0 = m_rebar_0.GetTypeId();
      // When the two bars have different bar types, the bar type, shape, hooks and validation are
      // not set up here.
      if (barType0.IntegerValue != m_rebar_1.GetTypeId().IntegerValue)
        return;
      m_layout.BarType = DBUtils.DocumentHelper.getElement<RebarBarType>(m_revitDocument, barType0);

      ElementId sId = m_rebar_0.GetShapeId();
      m_shape = DBUtils.DocumentHelper.getElement<RebarShape>(m_revitDocument, sId);
      m_style = m_shape.RebarStyle;
      // Each interpolated profile produces its own bar, so the layout is single.
      m_layoutRule = RebarLayoutRule.Single; // this assumption is based on the nature of the interpolator 
      m_hook = new RebarHookType[2];
      ElementId hId = m_rebar_0.GetHookTypeId(0);
      m_hook[0] = (hId == ElementId.InvalidElementId) ? null : DBUtils.DocumentHelper.getElement<RebarHookType>(m_revitDocument, hId);
      hId = m_rebar_0.GetHookTypeId(1);
      m_hook[1] = (hId == ElementId.InvalidElementId) ? null : DBUtils.DocumentHelper.getElement<RebarHookType>(m_revitDocument, hId);
      m_orient = new RebarHookOrientation[2] { m_rebar_0.GetHookOrientation(0), m_rebar_0.GetHookOrientation(1) };
      m_curves_0 = m_rebar_0.GetCenterlineCurves(false, true, true, MultiplanarOption.IncludeAllMultiplanarCurves, 0);
      m_curves_1 = m_rebar_1.GetCenterlineCurves(false, true, true, MultiplanarOption.IncludeAllMultiplanarCurves, 0);
      validateDistributionPath();
      validateGeometry();
      validateLayoutRule();
    }

    /// <summary>
    /// validates the rule for distribution
    /// </summary>
    protected override void validateLayoutRule()
    {
      IsLayoutValid = false;
      if (!IsGeometryValid || !m_layout.isValid)
        return;
      switch (m_layout.LayoutRule)
      {
        // Maximum spacing needs only a positive spacing. Fixed and minimum spacing also need the
        // path to be at least one spacing long, and a fixed number needs at least two items.
        case SpacingRuleLayout.MaximumSpacing: IsLayoutValid = MathUtils.isGreater(m_layout.Spacing, 0); break;
        case SpacingRuleLayout.FixedDistance:
        case SpacingRuleLayout.MinimumSpacing:
          IsLayoutValid = MathUtils.isGreater(m_layout.Spacing, 0) && m_dCurve.Length >= m_layout.Spacing;
          break;
        case SpacingRuleLayout.FixedNumber: IsLayoutValid = m_layout.NumberOfItems >= 2; break;
        default: IsLayoutValid = true; break;
      }
    }

    /// <summary>
    /// Creates region of interpolation for new rebar, if such curve was not defined by the client
    /// </summary>
    private void validateDistributionPath()
    {
      // A path given by the caller is kept. Otherwise one is built from the bars, and a straight
      // line between the profile centres is the last resort.
      if (m_dCurve != null) //not null if client defines it
        return;
      var r_0 = new IRebarElement(m_rebar_0); var r_1 = new IRebarElement(m_rebar_1);
      m_normal_0 = r_0.Normal; m_normal_1 = r_1.Normal;

      PolyCurve tSpline = computeDevelopmentCurve(true);
      if (tSpline != null)
      {
        var pnts = tSpline.tessellate().ToList();
        // The path is extended by one tessellation step beyond each end by point reflection: with
        // pnts[0]=(0,0,0) and pnts[1]=(1,0,0), the new first point is 2*(0,0,0)-(1,0,0)=(-1,0,0).
        // This lets the later plane intersections find the path at both bar profiles.
        var pnt0 = 2.0 * pnts.First() - pnts[1];
        var pntn = 2.0 * pnts.Last() - pnts[pnts.Count - 2];
        // the following enables to create a curve extended over the limitis defined by the rebar geometry
        pnts.Insert(0, pnt0);
        pnts.Add(pntn);
        m_dCurve = GeomFunc.approximateCurve(pnts, c_tol, false, 0.001);
      }
      if (m_dCurve == null)
      { //basic test for curve 
        m_dCurve = createLineBetweenGeneratingProfiles();
      }
    }

    /// <summary>
    /// used for cases when bars are palced along the same solid (strip)
    /// </summary>
    /// <returns></returns>
    private Curve createLineBetweenGeneratingProfiles()
    {
      //try to define development curve between  centers of rebar sets
      var pnts_0 = CurveGeometryHelper.toPolyline(m_curves_0);
      var pnts_1 = CurveGeometryHelper.toPolyline(m_curves_1);
      // Profiles with more than two polyline points use the polygon centroid, while a straight bar
      // uses its midpoint.
      var cg_0 = pnts_0.Count > 2 ?
        DBUtils.GeometryHelper.calculateCenterOfGravityOfPolygon(pnts_0) :
        m_curves_0.First().Evaluate(0.5, true); // for straight bai
      var cg_1 = pnts_1.Count > 2 ?
        DBUtils.GeometryHelper.calculateCenterOfGravityOfPolygon(pnts_1) :
        m_curves_1.First().Evaluate(0.5, true); // for straight bar
      var tLine = Line.CreateBound(cg_0, cg_1);
      return tLine;
    }

    /// <summary>
    /// validates the geometry of rebar, including path curve
    /// </summary>
    private void validateGeometry()
    {
      IsGeometryValid = false;
      // Helical or unbound paths are rejected, since trimming by parameter needs a bound curve.
      if (m_dCurve == null || m_dCurve.GetType() == typeof(CylindricalHelix) || !m_dCurve.IsBound)
        return;
      //
      if (m_curves_0.Count != m_curves_1.Count)
        return;
      if (is3dBar(m_shape))
        return;
      //
      bool differentShapes = m_curves_0.Zip(m_curves_1, (a, b) => new Tuple<Curve, Curve>(a, b)).Any(it => it.Item1.GetType() != it.Item2.GetType());
      if (differentShapes)
        return;
      //
      var pnts_0 = CurveGeometryHelper.toPolyline(m_curves_0);
      var pnts_1 = CurveGeometryHelper.toPolyline(m_curves_1);
      //
      var iNormal0 = new IRebarElement(m_rebar_0);
      var iNormal1 = new IRebarElement(m_rebar_1);
      m_normal_0 = m_normal_0 ?? iNormal0.Normal; m_normal_1 = m_normal_1 ?? iNormal1.Normal;
      var cg_0 = pnts_0.Count > 2 ?
        DBUtils.GeometryHelper.calculateCenterOfGravityOfPolygon(pnts_0) :
        m_curves_0.First().Evaluate(0.5, true); // for straight bai
      var cg_1 = pnts_1.Count > 2 ?
        DBUtils.GeometryHelper.calculateCenterOfGravityOfPolygon(pnts_1) :
        m_curves_1.First().Evaluate(0.5, true); // for straight bar
      //
      if (pnts_0.Count == 2
        && DBUtils.GeometryHelper.isOrthogonal(m_normal_0, m_dCurve.ComputeDerivatives(0.0, true).BasisX.Normalize()))
      {
        // A straight bar whose normal is orthogonal to the path tangent would give a cutting plane
        // containing the path. Replacing the normal with bar direction × normal gives a plane the
        // path can cross.
        m_normal_0 = (pnts_0.Last() - pnts_0.First()).CrossProduct(m_normal_0).Normalize();
      }
      if (pnts_1.Count == 2
        && DBUtils.GeometryHelper.isOrthogonal(m_normal_1, m_dCurve.ComputeDerivatives(1.0, true).BasisX.Normalize()))
      {
        m_normal_1 = (pnts_1.Last() - pnts_1.First()).CrossProduct(m_normal_1).Normalize();
      }
      //
      var pl_0 = Plane.CreateByNormalAndOrigin(m_normal_0, cg_0);
      var pl_1 = Plane.CreateByNormalAndOrigin(m_normal_1, cg_1);
      //      
      var int0 = this.getNearestIntersection(m_dCurve, pl_0, cg_0, c_tol);
      var int1 = this.getNearestIntersection(m_dCurve, pl_1, cg_1, c_tol);
      bool wasAdjusted = false;
      // A null intersection means the path does not cross the plane through the profile centre.
      // The retry uses a plane whose normal is the plane's X vector, placed at a bar end point,
      // and marks both sets for reorientation.
      if (int0 == null || int1 == null)
      { // curve oriented in negative direction of normal vector
        // try again with the normal to the curve instandd of the plane normal
        pl_0 = Plane.CreateByNormalAndOrigin(pl_0.XVec.Normalize(), m_curves_0.First().GetEndPoint(0));
        int0 = getNearestIntersection(m_dCurve, pl_0, pl_0.Origin, c_tol);
        pl_1 = Plane.CreateByNormalAndOrigin(pl_1.XVec.Normalize(), m_curves_1.First().GetEndPoint(1));
        int1 = getNearestIntersection(m_dCurve, pl_1, pl_1.Origin, c_tol);
        wasAdjusted = true; // orientation will be adjusted for both sets
      }
      if (int0 == null || int1 == null)
        return;
      //
      var res_0 = m_dCurve.Project(int0);
      var res_1 = m_dCurve.Project(int1);
      if (res_0 == null || res_1 == null)
        return;
      if (res_0.Parameter > res_1.Parameter)
      {
        // When the second bar projects to an earlier parameter, the path is trimmed between the
        // two hits and then reversed, so that parameter 0 always lies at the first bar and
        // parameter 1 at the second.
        m_dCurve.MakeBound(res_1.Parameter, res_0.Parameter);
        m_dCurve = m_dCurve.CreateReversed();
      }
      else if (res_0.Parameter < res_1.Parameter)
      {
        m_dCurve.MakeBound(res_0.Parameter, res_1.Parameter);
      }
      else
      {
        // Equal parameters mean both bars project onto the same point of the path, so no interval
        // exists to interpolate over and the geometry stays invalid.
        BrareRio.Application.Instance.logError(
          "no parametrization of development curve is possible");
        return;
      }

      // Only after a retry do the profiles get rotated so that their normal matches the retry
      // plane normal. Only the first set keeps its transform in m_extxForm, and that transform is
      // later applied to every generated profile.
      if (wasAdjusted)
      {
        if (!DBUtils.GeometryHelper.isCodirectional(m_normal_0, pl_0.Normal))
        {
          int0 = DBUtils.GeometryHelper.orthoProjectIntoPlane(Plane.CreateByNormalAndOrigin(m_normal_0, cg_0), int0);
          m_curves_0 = orientCurvesTo(m_curves_0, m_normal_0, int0, pl_0.Normal, out m_extxForm);
          m_normal_0 = pl_0.Normal;
          m_Xform = Transform.Identity;
        }
        if (!DBUtils.GeometryHelper.isCodirectional(m_normal_1, pl_1.Normal))
        {
          int1 = DBUtils.GeometryHelper.orthoProjectIntoPlane(Plane.CreateByNormalAndOrigin(m_normal_1, cg_1), int1);
          m_curves_1 = orientCurvesTo(m_curves_1, m_normal_1, int1, pl_1.Normal);
          m_normal_1 = pl_1.Normal;
        }
      }
      //
      var ptrCurve_0 = m_dCurve.ComputeDerivatives(0.0, true);
      var ptrCurve_1 = m_dCurve.ComputeDerivatives(1.0, true);
      // If the profile plane is not perpendicular to the path at an end, that profile is rotated
      // onto the tangent and its normal is recomputed. A straight bar has no surface normal, so
      // the tangent itself is used for it.
      if (!DBUtils.GeometryHelper.isParallel(m_normal_0, ptrCurve_0.BasisX.Normalize()))
      {
        //bar is not orthogonal to the development curve
        BrareRio.Application.Instance.logWarning("Rebar curves are not orthogonal to path at 0");
        m_curves_0 = orientCurvesTo(m_curves_0, m_normal_0, int0, ptrCurve_0, true);
        // update normal info
        var nn_0 = pnts_0.Count > 2 ?
         DBUtils.GeometryHelper.calculateSurfaceNormal(CurveGeometryHelper.toPolyline(m_curves_0)) :
         ptrCurve_0.BasisX.Normalize(); // for straight bai
        m_normal_0 = nn_0;
      }
      if (!DBUtils.GeometryHelper.isParallel(m_normal_1, ptrCurve_1.BasisX.Normalize()))
      {
        BrareRio.Application.Instance.logWarning("Rebar curves are not orthogonal to path at 1");
        m_curves_1 = orientCurvesTo(m_curves_1, m_normal_1, int1, ptrCurve_1, true);
        var nn_1 = pnts_1.Count > 2 ?
          DBUtils.GeometryHelper.calculateSurfaceNormal(CurveGeometryHelper.toPolyline(m_curves_1)) :
          ptrCurve_1.BasisX.Normalize(); // for straight bai
        m_normal_1 = nn_1;
      }
      IsGeometryValid = true;
    }

    /// <summary>
    /// resets the class from Rebar{} information. Used when some change in rebar definition occur
    /// </summary>
    public override void reset()
    {
      m_isPreprocessed = false;
      m_nAuxiliaryCurves = 0;
      IsGeometryValid = false;
      m_normal_0 = null;
      m_normal_1 = null;
      extractRebarData();
      preprocess();
    }

    /// <summary>
    /// creates loops define for profiles
    /// </summary>
    /// <returns></returns>
    public override bool preprocess()
    {
      // Preprocessing must be repeated after any reset, because it reverses and closes the stored
      // curve lists in place.
      m_isPreprocessed = false;
      if (!IsGeometryValid || !IsLayoutValid)
        return false;
      //
      var ptrCurve_0 = m_dCurve.ComputeDerivatives(0.0, true);
      // Both profiles must face along the path tangent before lofting. Reversing each curve and
      // also the list order keeps the loop continuous with the opposite winding.
      if (!DBUtils.GeometryHelper.isCodirectional(m_normal_0, ptrCurve_0.BasisX.Normalize()))
      {
        m_curves_0 = m_curves_0.Select(cv => cv.CreateReversed()).Reverse().ToList();
        m_normal_0 = -m_normal_0;
        // A single-curve bar that is reversed swaps its two ends, so the hook types swap and each
        // hook orientation flips Left/Right to keep the hooks on the same physical side.
        if (m_curves_0.Count == 1)
        {
          m_hook = m_hook.Reverse().ToArray();
          m_orient = m_orient.Reverse().Select(o => o == RebarHookOrientation.Left ? RebarHookOrientation.Right : RebarHookOrientation.Left).ToArray();
        }
        completeRebarCurvesOrientation();
      }
      var ptrCurve_1 = m_dCurve.ComputeDerivatives(1.0, true);
      if (!DBUtils.GeometryHelper.isCodirectional(m_normal_1, ptrCurve_1.BasisX.Normalize()))
      {
        m_curves_1 = m_curves_1.Select(cv => cv.CreateReversed()).Reverse().ToList();
        m_normal_1 = -m_normal_1;
      }
      // remove self-intersections
      removeSelfIntersection(m_curves_0);
      removeSelfIntersection(m_curves_1);
      // take from the reordered set of curves since these could have been re-oriented
      m_stCurve = m_curves_0.First();

      Autodesk.Revit.DB.BoundingBoxXYZ bBox_0 = m_rebar_0.get_BoundingBox(null);
      Autodesk.Revit.DB.BoundingBoxXYZ bBox_1 = m_rebar_1.get_BoundingBox(null);
      organizeLoops(bBox_0, bBox_1);
      // Open bar shapes are closed with auxiliary curves so they can form a CurveLoop. Both sets
      // must gain the same number of auxiliary curves. Otherwise the loft vertices cannot pair one
      // to one, so the geometry is marked invalid.
      if (!isLoopClosed(m_curves_0))
      {
        int existingCurves = m_curves_0.Count;
        m_curves_0 = makeCloseProfile(m_curves_0, m_normal_0, bBox_0);
        if (m_curves_0 == null)
          return false;
        // This count is later used to find the solid faces swept by the auxiliary curves and to
        // strip them from every cut profile.
        m_nAuxiliaryCurves = m_curves_0.Count - existingCurves;
      }
      if (!isLoopClosed(m_curves_1))
      {
        int existingCurves = m_curves_1.Count;
        m_curves_1 = makeCloseProfile(m_curves_1, m_normal_1, bBox_1);
        if (m_curves_1 == null)
          return false;
        int newAuxCurves = m_curves_1.Count - existingCurves;
        if (newAuxCurves != m_nAuxiliaryCurves)
        {
          IsGeometryValid = false;
          return false;
        }
      }
      m_isPreprocessed = true;
      return m_isPreprocessed;
    }

    /// <summary>
    /// orders the curves of the rebar in both sets accoring to their location 
    /// wrt to global CoordinateSystem defined by the bounding boxes
    /// </summary>
    /// <param name="bBox_0"></param>
    /// <param name="bBox_1"></param>
    private void organizeLoops(Autodesk.Revit.DB.BoundingBoxXYZ bBox_0, Autodesk.Revit.DB.BoundingBoxXYZ bBox_1)
    {
      var ptrCurv_0 = m_dCurve.ComputeDerivatives(0.0, true);      
      m_curves_0 = organizeLoops(bBox_0, m_curves_0, m_dCurve.GetEndPoint(0),
        m_dCurve is Line ? (bBox_0.Max - bBox_0.Min).Normalize() : (ptrCurv_0.BasisY.Normalize() + ptrCurv_0.BasisZ.Normalize()).Normalize());
      var ptrCurv_1 = m_dCurve.ComputeDerivatives(1.0, true);
      m_curves_1 = organizeLoops(bBox_1, m_curves_1, m_dCurve.GetEndPoint(1),
        m_dCurve is Line ? (bBox_1.Max - bBox_1.Min).Normalize() : (ptrCurv_1.BasisY.Normalize() + ptrCurv_1.BasisZ.Normalize()).Normalize());
    }

    /// <summary>
    /// orients a given rebar profile to the X axis of the given Transform
    /// </summary>
    /// <param name="curves"></param>
    /// <returns></returns>

    protected IList<Curve> orientCurvesTo(IList<Curve> curves, XYZ normal, XYZ cg, Transform diff0, bool safeXform = true)
    {
      Transform xForm;
      var list = orientCurvesTo(curves, normal, cg, diff0.BasisX.Normalize(), out xForm);
      // The transform is handed to do4Xform only when profiles need not stay orthogonal to the
      // path and no transform has been recorded yet. This means the first reorientation is the one
      // kept.
      if (safeXform && !m_ortho2path && m_Xform.IsIdentity)
        do4Xform(xForm);
      return list;      
    }

    /// <summary>
    /// distribution of rebar within host with default host
    /// </summary>
    /// <returns></returns>
    public override List<Rebar> distributeRebar()
    {
      return interpolateRebar();
    }

    /// <summary>
    /// extracts the sets of curves to be mapped over the development curve by the definition rule for linear
    /// interpolation
    /// </summary>
    /// <returns></returns>
    protected bool defineInterpolationProfiles(Element host, bool adjust2Solid,
      out IList<IList<Curve>> profSet, out List<double> parameters, out List<XYZ> rebarNormals)
    {
      profSet = null;
      parameters = null;
      rebarNormals = null;
      //
      if (!Autodesk.Revit.DB.Structure.RebarHostData.IsValidHost(host))
      {
        Revit.Common.showErrorMsg($"Invalid Host {host.Id}", "Interpolate Rebar", string.Empty, string.Empty);
        return false;
      }
      //
      if (!IsValid)
      {
        Revit.Common.showErrorMsg($"Input data is not valid", "Interpolate Rebar", string.Empty, string.Empty);
        return false;
      }
      if (!m_isPreprocessed && !preprocess())
      {
        Revit.Common.showErrorMsg("Cannot preprocess rebar geometry", "Interpolate Rebar", string.Empty, string.Empty);
        return false;
      }

      // If sweeping fails along a non-line path, a straight line between the profile centres
      // replaces it and the whole setup is rebuilt through reset(). This is attempted at most
      // once, because the fallback path is a Line.
      m_tSolid = createSolidFromProfiles(m_curves_0, m_curves_1, m_dCurve);
      if (m_tSolid == null)
      {
        if (!(m_dCurve is Line))
        { // curve did not define any valid solid. Try a straight line between both profiles
          m_dCurve = createLineBetweenGeneratingProfiles();
          reset();
          if (m_isPreprocessed && IsGeometryValid)
            m_tSolid = createSolidFromProfiles(m_curves_0, m_curves_1, m_dCurve);
        }
        if (m_tSolid == null)
        {
          Revit.Common.showErrorMsg("Cannot process rebar geometry and distribution curve", "Interpolate Rebar", string.Empty, string.Empty);
          return false;
        }
      }

      // adjust the rebar geometry (solid) to the geometry of the host.
      // if host is Great, i.e. volume of solid is smaller, and they are not intersection-free, the addition will try to create
      // the host as the rebar will end. This will probably cause the fail of the operation or others might come from this too...
      // BE CAREFUL WITH ADJUSTMENT
      if (adjust2Solid)
      {
        m_tSolid = adjustRebarSolid2HostGeometry(host, m_tSolid);
        if (m_tSolid == null)
        {
          Revit.Common.showErrorMsg("Cannot process rebar and host element geometry", "Interpolate Rebar", string.Empty, string.Empty);
          return false;
        }
      }
      //
      if (!findIniFaceDependencies())
      {
        Revit.Common.showErrorMsg("Cannot create reference for interpolation curves", "Interpolate Rebar", string.Empty, string.Empty);
        return false;
      }
      //
      profSet = createProfilesAlongSolid(m_tSolid, m_dCurve, m_layout, out parameters, out rebarNormals);
      removeAuxiliaryCurvesFromProfiles(m_tSolid, profSet, rebarNormals);

      // close Profiles not laying at the interpolation domain boundaris.

      // first curve of mother rebar
      if (!parameters.Any() || !MathUtils.isAlmostEqualTo(parameters.First(), m_dCurve.ComputeRawParameter(0.0), c_tol))
      {
        var thisProfile = m_rebar_0.GetCenterlineCurves(false, true, true, MultiplanarOption.IncludeAllMultiplanarCurves, 0);
        removeSelfIntersection(thisProfile);
        var pnts = CurveGeometryHelper.toPolyline(thisProfile);
        var motherRebarNormal = pnts.Count > 2 ?
          DBUtils.GeometryHelper.calculateSurfaceNormal(CurveGeometryHelper.toPolyline(thisProfile)) :
          m_normal_0;
        // A straight bar has no surface normal. Its direction is instead judged by comparing the
        // end points of the neighbouring cut profile with the bar's first point, which requires at
        // least two profiles.
        var isOrthogonalToEndPoints = pnts.Count <= 2 &&
          profSet.Count >= 2 && // this condition is needed to make this work at least with geometries containing 2 bards laying 
          profSet.First().First().GetEndPoint(0).DistanceTo(pnts.First()) >
          profSet.First().First().GetEndPoint(1).DistanceTo(pnts.First());

        if (isOrthogonalToEndPoints || !DBUtils.GeometryHelper.isCodirectional(xFormRebarNormal(motherRebarNormal), m_dCurve.ComputeDerivatives(0.0, true).BasisX.Normalize()))
        {
          thisProfile = thisProfile.Select(cv => cv.CreateReversed()).Reverse().ToList();
          if (thisProfile.Count == 1) // line or arc
          {
            m_hook = m_hook.Reverse().ToArray();
            m_orient = m_orient.Reverse().Select(o => o == RebarHookOrientation.Left ? RebarHookOrientation.Right : RebarHookOrientation.Left).ToArray();
          }
          else
            motherRebarNormal = -motherRebarNormal;
        }
        parameters.Insert(0, m_dCurve.ComputeRawParameter(0.0));
        rebarNormals.Insert(0, motherRebarNormal);
        profSet.Insert(0, thisProfile);
      }
      // last curve of child rebar
      if (!MathUtils.isAlmostEqualTo(parameters.Last(), m_dCurve.ComputeRawParameter(1.0), c_tol))
      {
        var thisProfile = m_rebar_1.GetCenterlineCurves(false, true, true, MultiplanarOption.IncludeAllMultiplanarCurves, 0);
        removeSelfIntersection(thisProfile);
        var pnts = CurveGeometryHelper.toPolyline(thisProfile);
        var childRebarNormal = pnts.Count > 2 ?
          DBUtils.GeometryHelper.calculateSurfaceNormal(CurveGeometryHelper.toPolyline(thisProfile)) :
          m_normal_1;
        var isOrthogonalToEndPoints = pnts.Count <= 2 &&
          profSet.Count >= 2 && // this condition is needed to make this work at least with geometries containing 2 bards laying 
          profSet.Last().First().GetEndPoint(0).DistanceTo(pnts.First()) >
          profSet.Last().First().GetEndPoint(1).DistanceTo(pnts.First());
        if (isOrthogonalToEndPoints || !GeomFunc.hasSameSense(childRebarNormal, m_dCurve.ComputeDerivatives(1.0, true).BasisX.Normalize()))
        {
          thisProfile = thisProfile.Select(cv => cv.CreateReversed()).Reverse().ToList();
          // Only a multi-curve profile negates its normal on reversal. A single curve keeps it,
          // and hooks are not swapped here because hook data comes from the first bar.
          if (thisProfile.Count > 1)
            childRebarNormal = -childRebarNormal;
        }
        parameters.Add(m_dCurve.ComputeRawParameter(1.0));
        rebarNormals.Add(childRebarNormal);
        profSet.Add(thisProfile);
      }
      //
      if (!m_extxForm.IsIdentity)
      {
        for (int i = 0; i < parameters.Count; i++)
        {
          // m_extxForm is applied about each profile's first point rather than about its own
          // origin. It is conjugated by the translation between the two points, so every profile
          // keeps its location while taking the first set's rotation.
          var vOrig = m_extxForm.Origin - profSet[i].First().GetEndPoint(0);
          var finalXForm = Transform.CreateTranslation(-vOrig).Multiply(m_extxForm.Multiply(Transform.CreateTranslation(vOrig)));
          profSet[i] = profSet[i].Select(cv => cv.CreateTransformed(finalXForm)).ToList();
          rebarNormals[i] = m_extxForm.OfVector(rebarNormals[i]);
        }
      }
      return true;
    }

    /// <summary>
    /// creates all generating profiles of Solid using the definition rule for Rebar distribution
    /// </summary>
    /// <param name="tSolid"></param>
    /// <param name="dCurve"></param>
    /// <returns></returns>
    protected IList<IList<Curve>> createProfilesAlongSolid(
      Solid tSolid, Curve dCurve, RebarDistributionRule spacingRule, out List<double> parameters, out List<XYZ> normals)
    {
      List<XYZ> origins = ReinforcementHelper.getCurvePoints(dCurve, spacingRule, c_tol, 1000);
      IList<IList<Curve>> profSet = new List<IList<Curve>>();
      parameters = new List<double>();
      normals = new List<XYZ>();
      // The first and last points are the ends of the path, where the generating bars already lie,
      // so only interior points are cut. With two points or fewer, nothing lies between the bars.
      if (origins.Count <= 2)
        return profSet;
      foreach (var orgn in origins.Take(origins.Count - 1).Skip(1))
      {
        IntersectionResult intRes = dCurve.Project(orgn);
        if (intRes != null)
        {
          var bases = dCurve.ComputeDerivatives(intRes.Parameter, false);
          // cutting plane can se created with default XYZ corresponding with tangent or normal to the curve
          // the Rebbar always assumes the X vector to be directed in the same sense of the development normal vector
          var xBasis = bases.BasisX.Normalize();
          // The cutting plane normal goes through the same transform as the rebar normals, so the
          // cut profiles share the orientation of the generating bars.
          xBasis = xFormRebarNormal(xBasis);
          var plane = Plane.CreateByNormalAndOrigin(xBasis, orgn);
          // create profiles locate in the full path of dev curve
          var rbrProfile = defineProfileAt(tSolid, plane);
          if (rbrProfile != null)
          {
            profSet.Add(cleanProfile(rbrProfile));
            parameters.Add(intRes.Parameter);
            normals.Add(xBasis);
          }
        }
      }
      return profSet;
    }

    /// <summary>
    /// reduces a profile to basic curves
    /// </summary>
    /// <param name="profile"></param>
    /// <returns></returns>
    private IList<Curve> cleanProfile(List<Curve> profile)
    {
      List<Curve> filteredProfile = profile.toBasicCurves(m_fittingOps.Tol, m_fittingOps.IsRelative);
      return filteredProfile;
    }

    /// <summary>
    /// orients a profile to the given normal and arranges it wrt the base curve
    /// </summary>
    /// <param name="profile"></param>
    /// <param name="cvNormal"></param>
    /// <returns></returns>
    protected List<Curve> orientProfileToBase(List<Curve> profile, XYZ cvNormal)
    {
      var pnts = CurveGeometryHelper.toPolyline(profile);
      List<Curve> profileCh;
      if (pnts.Count > 2 && !DBUtils.GeometryHelper.isCodirectional(cvNormal, DBUtils.GeometryHelper.calculateSurfaceNormal(pnts)))
        profileCh = profile.Select(cv => cv.CreateReversed()).Reverse().ToList();
      else
        profileCh = profile;
      profileCh = arrangeWRTCurve(profileCh, m_extCurve);
      return profileCh;
    }

    /// <summary>
    /// rearranges a given loop of curves making their order wrt to a given curve
    /// </summary>
    /// <param name="curves"></param>
    /// <param name="tCurve"></param>
    /// <returns></returns>
    private static List<Curve> arrangeWRTCurve(List<Curve> curves, RebarCurveInFace tCurve)
    {
      int totalCount = curves.Count;
      int iFirst = -1; // not found yet
      for (int i = 0; i < totalCount; i++)
      {
        // The loop is rotated so that it starts at the curve codependent with the first bar's
        // first curve, which gives every profile the same starting segment. A second, looser
        // search runs when the strict one finds nothing.
        bool depends = tCurve.isCodependent(curves[i], c_xtol);
        if (depends)
        {
          iFirst = i;
          break;
        }
      }
      if (iFirst < 0)
      {
        BrareRio.Application.Instance.logWarning
          ("RebarInterpolator: No dependent curve was found. Curve set will not be oriented wrt base profile.");
        for (int i = 0; i < totalCount; i++)
        {
          bool depends = tCurve.isCodependent(curves[i], c_xtol, false);
          if (depends)
          {
            iFirst = i;
            break;
          }
        }
      }
      List<Curve> smCrv = new List<Curve>(totalCount * 2);
      // If neither search matches, iFirst stays -1. In that case Skip and Take leave the list in
      // its original order.
      smCrv.AddRange(curves.Skip(iFirst)); // warning: first element might contain a ptrCurve created with a transform other than Identity
      smCrv.AddRange(curves.Take(iFirst));
      return smCrv;
    }

    /// <summary>
    /// generates a list of rebar using the interpolation operation
    /// </summary>
    /// <param name="elem"></param>
    /// <param name="adjust2Solid"></param>
    /// <returns></returns>
    public List<Rebar> interpolateRebar(Element elem = null, bool adjust2Solid = false)
    {
      var host = elem ?? m_host;
      //
      IList<IList<Curve>> curProfiles;
      //
      List<double> params__;
      List<XYZ> txNormals;

      if (!defineInterpolationProfiles(host, adjust2Solid, out curProfiles, out params__, out txNormals))
        return null;
      // need Xform bases to align rebar
      var cpCurv = curProfiles.Take(curProfiles.Count - 1).Skip(1).ToList();
      var prm = params__.Take(params__.Count - 1).Skip(1).ToList();
      // new rebar generation area
      List<RevitRebar> def = createRebarForCurves(cpCurv, m_dCurve, prm, txNormals);

      var revitRebar = createRebarFromdefinitions(def);
      return revitRebar;
    }

    /// <summary>
    /// adjust rebar (produced by this class) to host geometry
    /// </summary>
    /// <param name="host"></param>
    /// <param name="tSolid"></param>
    /// <returns></returns>
    private Solid adjustRebarSolid2HostGeometry(Element host, Solid tSolid)
    {
      var hostSolid = getHostSolid(host, m_curves_0.First().GetEndPoint(0));
      if (hostSolid == null)
        return tSolid;
      // Intersection with the host is done only when the interpolation solid is at least as large
      // as the host solid. A failed boolean falls back to the unadjusted solid.
      if (tSolid.Volume < hostSolid.Volume)
        return tSolid;
      Solid unitedSolid = null;
      try
      {
        unitedSolid = BooleanOperationsUtils.ExecuteBooleanOperation(hostSolid, tSolid, BooleanOperationsType.Intersect);
      }
      catch (Exception e)
      {
        BrareRio.Application.Instance.logError("Interpolate: Cannot merge Solids. \n" + e.Message);
      }
      return unitedSolid != null ? unitedSolid : tSolid;
    }

    /// <summary>
    /// creates the solid spanned by both profiles along the development curve
    /// </summary>
    /// <param name="curves_0"></param>
    /// <param name="curves_1"></param>
    /// <returns></returns>
    private Solid createSolidFromProfiles(IList<Curve> curves_0, IList<Curve> curves_1, Curve dCurve)
    {
      CurveLoop loop_0 = CurveLoop.Create(curves_0);
      CurveLoop loop_1 = CurveLoop.Create(curves_1);
      IList<CurveLoop> crvLoops = new List<CurveLoop>(2) { loop_0, loop_1 };
      // The swept blend places the two loops at the raw parameters of the path's ends. Vertex i of
      // the first loop is paired with vertex i of the second, which relies on both loops having
      // the same curve count.
      List<double> parameters = new List<double>(2) { dCurve.ComputeRawParameter(0), dCurve.ComputeRawParameter(1) };

      List<VertexPair> connections = new List<VertexPair>();
      for (int i = 0; i < loop_0.Count(); i++)
      {
        connections.Add(new VertexPair(i, i));
      }
      IList<ICollection<VertexPair>> profPairing = new List<ICollection<VertexPair>>(1) { connections };
      Solid tSolid = null;
      try
      {
        tSolid = GeometryCreationUtilities.CreateSweptBlendGeometry(dCurve, parameters, crvLoops, profPairing);
      }
      catch (Exception e)
      {
        BrareRio.Application.Instance.logError("Interpolate: Cannot create Solid with Curve/profile. \n" + e.Message);
      }

      // secodn attempt
      if (tSolid == null)
      {
        try
        {
          SolidOptions opt = new SolidOptions(ElementId.InvalidElementId, ElementId.InvalidElementId);
          // The second attempt lofts directly when the path is straight. Otherwise it interpolates
          // the two profiles linearly along the curve, each placed in a frame whose Z axis is the
          // profile normal.
          if (dCurve is Line)
            tSolid = GeometryCreationUtilities.CreateLoftGeometry(crvLoops, opt);
          else
          {
            var nrm_0 = loop_0.GetPlane().Normal;
            var nrm_1 = loop_1.GetPlane().Normal;
            SolidProfile prof_0 = new SolidProfile()
            {
              Boundary = PolyCurve.create(curves_0),
              XForm = defineSystemForProfile(dCurve.GetEndPoint(0), m_normal_0)
            };
            SolidProfile prof_1 = new SolidProfile()
            {
              Boundary = PolyCurve.create(curves_1),
              XForm = defineSystemForProfile(dCurve.GetEndPoint(1), m_normal_1)
            };
            List<SolidProfile> prfList = new List<SolidProfile>(2) { prof_0, prof_1 };
            DistributionRule pDist = ReinforcementHelper.toDistributionRule(m_layout);
            tSolid = SolidAnalyser.createSolidBylinearInterpolation(prfList, RvtCurve.create(dCurve), pDist);
          }
        }
        catch (Exception e)
        {
          BrareRio.Application.Instance.logError("Interpolate: Cannot create Solid with profile. \n" + e.Message);
        }
      }
      return tSolid;
    }

    /// <summary>
    /// defines a coordinate system for a profile with its Z axis along the given direction
    /// </summary>
    /// <returns></returns>
    private Transform defineSystemForProfile(XYZ origin, XYZ zdir)
    {
      var tf = GeomFunc.createOrthoNormalSystem(zdir);
      tf.Origin = origin;
      // The axes are rotated so that Z becomes the given direction while X and Y stay orthogonal
      // to it and to each other.
      tf.BasisX = tf.BasisY;
      tf.BasisY = tf.BasisZ;
      tf.BasisZ = zdir;
      return tf;
    }

    /// <summary>
    /// removes the curves lying in auxiliary faces from the profiles
    /// </summary>
    /// <param name="tSolid"></param>
    /// <param name="allProfiles"></param>
    /// <param name="rebarNormals"></param>
    private void removeAuxiliaryCurvesFromProfiles(Solid tSolid, IList<IList<Curve>> allProfiles, IList<XYZ> rebarNormals)
    {
      var auxFaces = defineAuxliaryFaces(tSolid, m_curves_0, m_nAuxiliaryCurves);
      if (!auxFaces.Any())
        return;
      foreach (var lisCur in allProfiles)
      {
        foreach (var fc in auxFaces)
          removeCurvesInFace(lisCur, fc);
      }
      //
      for (int i = 0; i < allProfiles.Count; ++i)
      {
        var profx = CurveGeometryHelper.makeContiguous(allProfiles[i]);
        if (profx != null)
        {
          var pnts = CurveGeometryHelper.toPolyline(profx);
          // With only two points, no surface normal can be computed, so the profile keeps its
          // current direction.
          if (pnts.Count > 2) // there might be only two points, buu not enough for defining a surface
          {
            var profileNormal = DBUtils.GeometryHelper.calculateSurfaceNormal(pnts);
            // we must assure that the curves are in the right 
            if (!DBUtils.GeometryHelper.isCodirectional(rebarNormals[i], profileNormal))
              profx = profx.Select(cv => cv.CreateReversed()).Reverse().ToList();
          }
          allProfiles[i] = profx;
        }
      }
    }

    /// <summary>
    /// finds the faces of the solid generated by the auxiliary curves
    /// </summary>
    /// <param name="tSolid"></param>
    /// <param name="curves"></param>
    /// <param name="nAux"></param>
    /// <returns></returns>
    private HashSet<Face> defineAuxliaryFaces(Solid tSolid, IList<Curve> curves, int nAux)
    {
      var faces = new HashSet<Face>();
      if (nAux == 0)
        return faces;
      List<XYZ> centersOfCurve = curves.Skip(curves.Count - nAux).Select(cv => cv.Evaluate(0.5, true)).ToList();
      // When the bar shape is a single curve, auxiliary faces cannot be identified from the
      // auxiliary curves. They are taken instead as the faces that do not contain the midpoint of
      // the original curve.
      if (curves.Count - nAux == 1)
      {
        centersOfCurve = curves.Take(curves.Count - nAux).Select(cv => cv.Evaluate(0.5, true)).ToList();
        // find those Faces that are not common to both profiles. Auxiliary faces will be those whose normal is different to normals of profiles
        foreach (var face in tSolid.Faces)
        {
          bool isInOuterProfile = true;
          foreach (var cp in centersOfCurve)
          {
            var tInt = face.Project(cp);
            if (tInt != null && MathUtils.isZero(tInt.Distance))
            {
              isInOuterProfile = false;
              break;
            }
          }
          if (isInOuterProfile)
            faces.Add(face);
        }
      }
      else
      {
        // Otherwise, a face counts as auxiliary when the midpoint of any auxiliary curve lies on
        // it.
        foreach (var face in tSolid.Faces)
        {
          foreach (var cp in centersOfCurve)
          {
            var tInt = face.Project(cp);
            if (tInt != null && MathUtils.isZero(tInt.Distance))
            {
              faces.Add(face);
              break;
            }
          }
        }
      }
      return faces;
    }


    /// <summary>
    /// Obtains the base face of the solid Obtains the base face of the solid, location and tranform directed to construct a plane
    /// solid is created by lofting form the two sets of rebar curves. Therefore, the base face must be a planar face.
    /// The base face will be the larger one, in case of fiat a flarge profile. It is extracted as a profile and a tranform associated to it. This is mainly
    /// for dev purposes.
    /// the Transform is calculated to create a plane with X axis equal to the normal on that point of the path curve
    /// </summary>
    /// <returns></returns>
    private bool findIniFaceDependencies()
    {
      XYZ oCenter = m_dCurve.Evaluate(0, true);
      // The start face is found at the path start facing back along the first profile normal.
      // m_stCurve ties it to the first bar's first curve for later loop ordering.
      Sof_Face<Face> cntrFaceProf = defineProfileFromFace(m_tSolid, oCenter, -m_normal_0);
      if (cntrFaceProf == null)
        return false;
      Transform xForm = defineCoordinateSystem(cntrFaceProf);
      // The inverse is used only for a conformal transform, and identity is used otherwise.
      var conformXForm = xForm.IsConformal ? xForm.Inverse : Transform.Identity;
      m_extCurve = new RebarCurveInFace(cntrFaceProf, m_stCurve, m_revitDocument, conformXForm);
      return m_extCurve.IsValid;
    }

    /// <summary>
    /// shows whether a base face is found in the solid cut at the middle of the curve and draws its outer curves
    /// </summary>
    /// <param name="dCurve"></param>
    /// <param name="tSolid"></param>
    /// <param name="spacing"></param>
    private List<List<Curve>> test_solid_profile(Solid tSolid, Curve dCurve, double spacing)
    {
      XYZ pPoint = dCurve.Evaluate(0.5, true);
      var pDer = dCurve.ComputeDerivatives(0.5, true);
      var pNormal = pDer.BasisX.Normalize();
      Plane pPlane = Plane.CreateByNormalAndOrigin(pNormal, pPoint);
      var itSolid = BooleanOperationsUtils.CutWithHalfSpace(tSolid, pPlane);     

      List<Face> vAll = GeomFunc.findALLsolidFacesWithNormal(itSolid, -pNormal);
      Face vFace = vAll.OrderBy(fc => fc.Area).FirstOrDefault();
      TaskDialog.Show("InterpolateRebar",
        vFace != null ? "Base face found" : "sorry, no base face");
      if (vFace != null)
      {
        Sof_Face<Face> cpFcOuterLoop = new Sof_Face<Face>(vFace);
        cpFcOuterLoop.OuterCurves.createModelCurves(m_revitDocument, cpFcOuterLoop.Normal);
      }
      return new List<List<Curve>>();
    }
    #endregion
  } // end of class

}
