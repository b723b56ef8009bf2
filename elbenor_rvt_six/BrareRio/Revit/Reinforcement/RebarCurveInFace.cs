/*
 * Records a rebar line or arc relative to the corners and edge points of a base face, so that it
 * can be rebuilt at the matching place on another face. At construction, each reference point of
 * the curve (the ends, plus the middle for an arc) is tied to its nearest face control point. The
 * offset to it is stored both as a UV difference and as a transformed 3D vector. project2Face then
 * looks on the target face for the control point with the same parameter that lies on the same
 * neighbouring faces, adds the rotated offset, and builds the new curve. Points that fall outside
 * the face are pushed back in by the host cover first. isCodependent and isCoplanar test other
 * curves against the same matched control points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.ExtensionMethods;

using sfRvt = BrareRio.Revit;
using sfDBu = BrareRio.DBUtils;
using sfUtl = BrareRio.Utils;
using BrareRio;

namespace BrareRio.Revit.Reinforcement
{
  public class RebarCurveInFace
  {
    /// <summary>
    /// Links one curve reference point to its nearest face control point. m_vec is the 3D offset in
    /// the space given by m_xForm; m_uv is the UV offset on the base face, or null when the
    /// reference point did not project onto the face.
    /// </summary>
    private struct ControlPointInFace
    {
      public PointInFace m_pt;
      public XYZ m_vec;
      public UV m_uv;
    }
    /// <summary>
    /// A point on a face together with its UV. For control points, m_fc0 and m_fc1 are the faces
    /// across the adjacent edges, and they are the same face for points inside an edge. Parameter
    /// is the normalized position along the edge or curve.
    /// </summary>
    private struct PointInFace
    {
      public double Parameter;
      public XYZ m_pt;
      public UV m_uv;
      public Face m_fc0;
      public Face m_fc1;
    }
    private enum CurveType
    {
      Line,
      Arc,
      Invalid = 240
    }

    private Document m_revitDocument;
    private Sof_Face<Face> m_bFace;
    private Transform m_xForm;
    /// <summary>
    /// Keyed by normalized curve parameter (0, 0.5, 1) with a comparer tolerant to 1e-4. m_matchSet
    /// is filled by walking m_refPoints, so it gets the same keys.
    /// </summary>
    private Dictionary<double, PointInFace> m_refPoints;
    private Dictionary<double, ControlPointInFace> m_matchSet;

    private int m_bFaceRep;

    private Curve m_curve;
    private CurveType m_type;

    private bool m_isInit;

    private const bool c_useMultitaget = true;

    public Curve Curve
    {
      get { return m_curve; }
    }

    /// <summary>
    /// True only after every reference point got a control point. A curve that is neither Line nor
    /// Arc, or a face that yields no control points, leaves m_isInit false.
    /// </summary>
    public bool IsValid
    {
      get
      {
        return m_isInit
            && m_bFace != null
            && m_curve != null
            && m_type != CurveType.Invalid
            && m_refPoints.Count == m_matchSet.Count;
      }
    }

    public RebarCurveInFace(Face baseFace, Curve curve, Document revitDoc, Transform xForm)
    {
      Sof_Face<Face> f = new Sof_Face<Face>(baseFace);
      initRebarCurveInFace(f, curve, revitDoc, xForm);
    }

    public RebarCurveInFace(Sof_Face<Face> baseFace, Curve curve, Document revitDoc, Transform xForm)
    {
      initRebarCurveInFace(baseFace, curve, revitDoc, xForm);
    }

    private void initRebarCurveInFace(Sof_Face<Face> baseFace, Curve curve, Document revitDoc, Transform xForm = null)
    {
      m_isInit = false;
      m_revitDocument = revitDoc;
      m_bFace = baseFace;
      // A null transform falls back to identity, so m_xForm.OfVector can be called later without
      // checks.
      m_xForm = xForm ?? Transform.Identity;
      
      m_bFaceRep = baseFace.BaseFace.GetHashCode();

      m_curve = curve;

      DoubleEqualityComparer cmp = new DoubleEqualityComparer(1e-4);
      m_refPoints = new Dictionary<double, PointInFace>(cmp);
      m_matchSet = new Dictionary<double, ControlPointInFace>(cmp);

      // Only exact Line and Arc types pass; any other curve leaves the object invalid without
      // throwing.
      m_type = getInternalCurveType(m_curve);
      if (m_type != CurveType.Invalid)
      {
        defineCurveConstraints();
      }
    }

    private CurveType getInternalCurveType(Curve curve)
    {
      if (curve.GetType() == typeof(Line)) return CurveType.Line;
      else if (curve.GetType() == typeof(Arc)) return CurveType.Arc;
      else return CurveType.Invalid;
    }

    private void defineCurveConstraints()
    {
      switch (m_type)
      {
        case CurveType.Line:
          defineLineReferencePoints();
          break;
        case CurveType.Arc:
          defineArcReferencePoints();
          break;
        default:
          throw new NotSupportedException();
      }
      // Edge quarter points are included so that the arc middle, key 0.5, can later be matched to
      // a point inside an edge.
      var controlPoints = defineFaceControlPoints(m_bFace, includeArcMid: true);
      if (!controlPoints.Any()) return;
      foreach (var it in m_refPoints)
      {
        // Nearest control point by 3D distance. For example, a line end at UV (0.3, 0.2) whose
        // nearest corner is at UV (0, 0) stores m_uv (0.3, 0.2) plus the 3D vector from that
        // corner to the end.
        PointInFace pInFace = controlPoints.MinBy(pt => pt.m_pt.DistanceTo(it.Value.m_pt));
        ControlPointInFace controlPtInFace = new ControlPointInFace() {
          m_pt = pInFace,
          m_vec = m_xForm.OfVector(it.Value.m_pt - pInFace.m_pt),
          m_uv = it.Value.m_uv != null ? it.Value.m_uv - pInFace.m_uv : null
        };
        m_matchSet[it.Key] = controlPtInFace;
      }
      m_isInit = true;
    }

    private void defineArcReferencePoints()
    {
      PointInFace pInFace;
      pInFace = new PointInFace();
      pInFace.m_pt = m_curve.GetEndPoint(0);
      pInFace.m_uv = m_bFace.project2Face(pInFace.m_pt);
      pInFace.m_fc0 = null;
      pInFace.m_fc1 = null;
      pInFace.Parameter = 0;

      PointInFace pInFace1;
      pInFace1 = new PointInFace();
      pInFace1.m_pt = m_curve.GetEndPoint(1);
      pInFace1.m_uv = m_bFace.project2Face(pInFace1.m_pt);
      pInFace1.m_fc0 = null;
      pInFace1.m_fc1 = null;
      pInFace1.Parameter = 1;

      // The start is added before the middle and the end after it, because createArc reads the
      // matched points by position as start, middle, end.
      m_refPoints[0] = pInFace;

      double [] parameters = { 0.5 };
      foreach (var par in parameters)
      {
        PointInFace pInFace2;
        pInFace2 = new PointInFace() { };
        // Evaluated with normalized set to true, so 0.5 is the middle of the arc's parameter
        // range.
        pInFace2.m_pt = m_curve.Evaluate(par, true);
        pInFace2.m_uv = m_bFace.project2Face(pInFace2.m_pt);
        pInFace2.m_fc0 = null;
        pInFace2.m_fc1 = null;
        pInFace2.Parameter = par;
        m_refPoints[par] = pInFace2;
      }

      m_refPoints[1] = pInFace1;
    }

    private void defineLineReferencePoints()
    {
      PointInFace pInFace;
      pInFace = new PointInFace();
      pInFace.m_pt = m_curve.GetEndPoint(0);
      pInFace.m_uv = m_bFace.project2Face(pInFace.m_pt);
      pInFace.m_fc0 = null;
      pInFace.m_fc1 = null;
      pInFace.Parameter = 0;

      PointInFace pInFace1;
      pInFace1 = new PointInFace();
      pInFace1.m_pt = m_curve.GetEndPoint(1);
      pInFace1.m_uv = m_bFace.project2Face(pInFace1.m_pt);
      pInFace1.m_fc0 = null;
      pInFace1.m_fc1 = null;
      pInFace1.Parameter = 1;

      m_refPoints[0] = pInFace;
      m_refPoints[1] = pInFace1;
    }

    /// <summary>
    /// Returns the face on the other side of the edge from the host face, comparing faces by hash
    /// code. Gives null when the edge lacks a second face or neither side is the host.
    /// </summary>
    private Face findRelatedFace(Edge edge, Face refFace = null)
    {
      Face hostFace = refFace ?? m_bFace.BaseFace;
      int fcRep = hostFace.GetHashCode();
      Face fc0 = edge.GetFace(0);
      Face fc1 = edge.GetFace(1);
      if (fc0 == null || fc1 == null) return null;
      int fc0Rep = fc0.GetHashCode();
      int fc1Rep = fc1.GetHashCode();
      if (fcRep == fc0Rep) return fc1;
      else if (fcRep == fc1Rep) return fc0;
      else return null;
    }

    /// <summary>
    /// For every edge loop, takes the start of each edge as a corner point tagged with the faces
    /// across that edge and across the preceding one. Corners missing either neighbour are skipped.
    /// </summary>
    private List<PointInFace> defineFaceControlPoints(Sof_Face<Face> bFace, bool includeArcMid = false)
    {
      List<PointInFace> controlEdgePoints = new List<PointInFace>();
      foreach (var outer in bFace.Edges)
      {
        for (int idx = 0; idx < outer.Count; ++idx)
        {
          var edge = outer[idx];
          XYZ pt = edge.First.GetEndPoint(0);
          UV puv = edge.Second.EvaluateOnFace(0, bFace.BaseFace);
          // nxtIdx is the preceding edge, wrapping from index 0 to the last; with four edges, idx
          // 0 pairs with edge 3.
          int nxtIdx = idx <= 0 ? outer.Count - 1 : idx - 1;
          var nxtEdge = outer[nxtIdx];
          Face adjFace = findRelatedFace(edge.Second, bFace.BaseFace);
          Face prvFace = findRelatedFace(nxtEdge.Second, bFace.BaseFace);
          if (adjFace == null || prvFace == null) continue;
          var it = new PointInFace()
          {
            Parameter = 0,
            m_pt = pt,
            m_uv = puv,
            m_fc0 = adjFace,
            m_fc1 = prvFace
          };
          controlEdgePoints.Add(it);

          if (includeArcMid)
          {
            // Quarter points carry the same neighbour face in both slots, which marks them as
            // edge-interior points for the matching in project2Face.
            double[] parameters = { 0.25, 0.50, 0.75 };
            foreach (double par in parameters)
            {
              var mdpt = edge.First.Evaluate(par, true);
              var midPt = edge.Second.EvaluateOnFace(par, bFace.BaseFace);
              Face refFace = findRelatedFace(edge.Second, bFace.BaseFace);
              if (refFace == null) continue;
              it = new PointInFace()
              {
                Parameter = par,
                m_pt = mdpt,
                m_uv = midPt,
                m_fc0 = refFace,
                m_fc1 = refFace
              };
              controlEdgePoints.Add(it);
            }
          }
        }
      }
      return controlEdgePoints;
    }

    public Curve project2Face(Face tFace, Transform xForm)
    {
      Sof_Face<Face> sofFace = new Sof_Face<Face>(tFace);
      return project2Face(sofFace, xForm);
    }

    /// <summary>
    /// Returns null when any reference point cannot be placed. host enables the estimation fallback
    /// and the cover pushback, additionalOffset is added to that cover, and tol governs point
    /// matching.
    /// </summary>
    public Curve project2Face(Sof_Face<Face> tFace, Transform xForm, Element host = null, double additionalOffset = 0, double tol = 1e-8)
    {
      var targetPoints = defineFaceControlPoints(tFace, includeArcMid: true);
      // Both branches yield true, so the filtered nearest candidate is the one used below.
      bool allowAllPoints = tFace.OuterCurves.Count <= 2 ? true : true;


      // Base face U and V axes, carried into the target's space through both transforms.
      XYZ tPu = xForm.OfVector(m_xForm.OfVector(m_bFace.getBaseU()));
      XYZ tPv = xForm.OfVector(m_xForm.OfVector(m_bFace.getBaseV()));
      XformUV airtst_PseudoRotation;
      // Angle from the carried base U to the target U about the target normal, used to rotate
      // stored UV offsets into the target's UV frame.
      double fAngleRot = tPu.AngleOnPlaneTo(tFace.getBaseU(), tFace.Normal);
      airtst_PseudoRotation = XformUV.rotation(fAngleRot);
      UV uvTgtBaseV = airtst_PseudoRotation.apply(UV.BasisV);
      XYZ virV = tFace.getGlobalDirection(uvTgtBaseV);
      // If rotating by that angle makes the target V point against the carried V, the opposite
      // angle is used instead.
      if (sfDBu.GeometryHelper.isParallel(virV, tPv) && !sfDBu.GeometryHelper.isCodirectional(virV, tPv)) { airtst_PseudoRotation = XformUV.rotation(-fAngleRot); }

      List<SofPair<UV, XYZ>> bnd = new List<SofPair<UV, XYZ>>();
      foreach (var it in m_matchSet)
      {
        // A candidate matches when it has the same edge parameter as the stored control point and
        // lies on both faces next to it, i.e. at the same corner or edge point of the solid. For
        // the arc middle (a key other than 0 or 1), only edge-interior candidates are accepted.
        Func<PointInFace, double, bool> find =
            (pt, t) =>
            {
              bool isReferenceCrvArc = sfUtl.Math.isAlmostEqualTo(it.Key, 1, t);
              double paramCurrent = isReferenceCrvArc ? 0 : it.Key;
              bool res = true;
              res = res && sfUtl.Math.isAlmostEqualTo(it.Value.m_pt.Parameter, pt.Parameter, t);
              res = res && (m_type == CurveType.Line || sfUtl.Math.isAlmostEqualTo(paramCurrent, 0d, t) || pt.m_fc0.GetHashCode() == pt.m_fc1.GetHashCode());
              var resProj0 = it.Value.m_pt.m_fc0.Project(pt.m_pt);
              var resProj1 = it.Value.m_pt.m_fc1.Project(pt.m_pt);
              res = res && resProj0 != null && sfUtl.Math.isAlmostEqualTo(resProj0.Distance, 0, t);
              res = res && resProj1 != null && sfUtl.Math.isAlmostEqualTo(resProj1.Distance, 0, t);
              return res;
            };
        PointInFace bestPt = allowAllPoints
            ? targetPoints.Where( pt => find(pt, tol)).MinBy(pt => pt.m_pt.DistanceTo(it.Value.m_pt.m_pt))
            : targetPoints.FirstOrDefault(pt => find(pt, tol));
        // A default PointInFace has a null m_pt, which is how a failed search shows here.
        if (bestPt.m_pt == null)
        {
          double exTol = 1e-4;
          if (tol < exTol) // try again with a less accurat answer to find something...
          {
            Application.Instance.logWarning("project2Face: no point found, toletance will be increased");
            bestPt = targetPoints.FirstOrDefault(pt => find(pt, exTol));
            if (bestPt.m_pt == null && host != null)
            {
              Application.Instance.logWarning("project2Face: no point found, location of new point will be estimated using face orientation");
              // A point far out along the base face's U+V diagonal selects a starting control
              // point. The stored control point's index in the list rotated to start there is
              // reused on the target list rotated the same way, so the pick relies on both faces
              // listing control points in corresponding order.
              double lengthHost = host.get_BoundingBox(null).halfwidth(true).GetLength() * 2;
              XYZ interPt = m_bFace.calculateFaceCoG() + lengthHost * (m_bFace.getBaseU() + m_bFace.getBaseV()).Normalize();
              List<PointInFace> vPts_Base = arrangeWRTpoint(defineFaceControlPoints(m_bFace, includeArcMid: true).ToList(), interPt);
              int indexRef = vPts_Base.FindIndex(v => v.m_pt.IsAlmostEqualTo(it.Value.m_pt.m_pt));
              if (indexRef >= 0)
              {
                XYZ interNewPt = tFace.calculateFaceCoG() + lengthHost * tFace.getGlobalDirection(airtst_PseudoRotation.apply((UV.BasisU + UV.BasisV).Normalize()));
                var vPts_Orig = arrangeWRTpoint(targetPoints.ToList(), interNewPt);
                if (indexRef < vPts_Orig.Count) { bestPt = vPts_Orig[indexRef]; }
              }
              else
              {
                Application.Instance.logWarning("project2Face: point was not found in target face.");
              }
            }
          }

          // Leaving the loop makes bnd shorter than m_refPoints, so the method returns null below.
          if (bestPt.m_pt == null) { break; }
        }
        UV newBestPtUV;
        XYZ newBestPt;
        if (it.Value.m_uv != null)
        {
          // The UV offset is rotated into the target frame and added to the matched target control
          // point.
          newBestPtUV = bestPt.m_uv + airtst_PseudoRotation.apply(it.Value.m_uv);

          // A point outside the target face is moved onto the nearest outer curve. It is then
          // moved past that curve, away from the outside point, by the host cover plus
          // additionalOffset. The cover is taken for whichever neighbour face is nearer, or the
          // largest cover when neither face projects.
          if (!tFace.IsInside(newBestPtUV) && host != null)
          { 
            XYZ interPt = tFace.Evaluate(newBestPtUV);
            Curve cst = tFace.OuterCurves.MinBy(cv => cv.Distance(interPt));
            var iRs = cst.Project(interPt);
            XYZ eP = iRs.XYZPoint;
            var dFc0 = bestPt.m_fc0.Project(interPt);
            var dFc1 = bestPt.m_fc1.Project(interPt);
            Face rFc = dFc0 != null && dFc1 != null
              ? (dFc0.Distance < dFc1.Distance ? bestPt.m_fc0 : bestPt.m_fc1)
              : (dFc1 != null ? bestPt.m_fc1 : (dFc0 != null ? bestPt.m_fc0 : null));
            double offTst = rFc == null ? ReinforcementHelper.getMaxCover(host) : ReinforcementHelper.getRelatedCover(host, rFc);
            eP = eP + (eP - interPt).Normalize() * (offTst + additionalOffset);

            newBestPtUV = tFace.project2Face(eP);
            if (newBestPtUV == null)
            {
              Application.Instance.logWarning("project2Face: point cannot be projected in target face.");
              // Falls back to the boundary point itself, without cover.
              newBestPtUV = tFace.project2Face(iRs.XYZPoint);
            }
          }
          newBestPt = tFace.Evaluate(newBestPtUV);
        }
        else
        {
          // Without a UV offset, the stored 3D vector is carried over through xForm. The UV is
          // only a placeholder, since the curve builders read the XYZ part alone.
          newBestPt = bestPt.m_pt + xForm.OfVector(it.Value.m_vec);
          newBestPtUV = UV.Zero;
        }
        bnd.Add(new SofPair<UV, XYZ>(newBestPtUV, newBestPt));
      }

      if (bnd.Any(it => it == null) || bnd.Count != m_refPoints.Count) return null;
      Curve curve;
      switch (m_type)
      {
        case CurveType.Line:
          curve = createLine(bnd);
          break;
        case CurveType.Arc:
          curve = createArc(bnd);
          break;
        default:
          throw new NotSupportedException();
      }
      return curve;
    }

    /// <summary>
    /// Builds a line from the first to the last point. Returns null for fewer than two points or a
    /// length at or below the short-curve tolerance.
    /// </summary>
    private Curve createLine(List<SofPair<UV, XYZ>> points)
    {
      if (points.Count < 2 || points.First().Second.DistanceTo(points.Last().Second) <= GeomFunc.ShortCurveTolerance) return null;
      return Line.CreateBound(points.First().Second, points.Last().Second);
    }

    /// <summary>
    /// Arc.Create takes the two ends and then a point on the arc, so points[2] is the end and
    /// points[1] the middle.
    /// </summary>
    private Curve createArc(List<SofPair<UV, XYZ>> points)
    {
      if (points.Count < 3) return null;
      return Autodesk.Revit.DB.Arc.Create(points[0].Second, points[2].Second, points[1].Second);
    }

    /// <summary>
    /// True when, for every matched control point, at least one of the curve's test points lies
    /// within tol of both faces next to it. With checkType false, a curve of the other supported
    /// type is tested with its own points; unsupported types give false.
    /// </summary>
    public bool isCodependent(Curve curve, double tol = 1e-8, bool checkType = true)
    {
      CurveType ctype = getInternalCurveType(curve);
      if (checkType && m_type != ctype)
      { return false; }
      List<XYZ> ptsToTest = new List<XYZ>();
      switch (ctype)
      {
        case CurveType.Line:
          ptsToTest.Add(curve.GetEndPoint(0));
          ptsToTest.Add(curve.GetEndPoint(1));
          break;
        case CurveType.Arc:
          ptsToTest.Add(curve.GetEndPoint(0));
          ptsToTest.Add(curve.Evaluate(0.5, true));
          ptsToTest.Add(curve.GetEndPoint(1));
          break;
        default:
          return false;
      }
      foreach (var it in m_matchSet)
      {
        bool res = ptsToTest.Any(pt =>
        {
          var rst = it.Value.m_pt.m_fc0.Project(pt);
          var rse = it.Value.m_pt.m_fc1.Project(pt);
          return rst != null && sfUtl.Math.isAlmostEqualTo(rst.Distance, 0, tol)
              && rse != null && sfUtl.Math.isAlmostEqualTo(rse.Distance, 0, tol);
        });
        if (!res) return false;
      }
      return true;
    }

    public bool isCoplanar(Curve curve, double tol = 1e-8)
    {
      CurveType ctype = getInternalCurveType(curve);
      if (m_type != ctype) return false;
      List<XYZ> ptsToTest = new List<XYZ>();
      switch (ctype)
      {
        case CurveType.Line:
          ptsToTest.Add(curve.GetEndPoint(0));
          ptsToTest.Add(curve.GetEndPoint(1));
          break;
        case CurveType.Arc:
          ptsToTest.Add(curve.GetEndPoint(0));
          ptsToTest.Add(curve.Evaluate(0.5, true));
          ptsToTest.Add(curve.GetEndPoint(1));
          break;
        default:
          return false;
      }
      // The base control points are added so the curve must also lie in their plane.
      ptsToTest.AddRange(m_matchSet.Select(pt => pt.Value.m_pt.m_pt));
      //get matchset and test if points are coplanar
      return sfRvt.Geometry.GeomFunc.arePointsCoplanar(ptsToTest, tol);
    }

    /// <summary>
    /// Rotates the list to start at the point nearest sPt, keeping the cyclic order; with four
    /// points and the nearest at index 2, the result is 2, 3, 0, 1. An empty list leaves idx at -1,
    /// and the result is empty.
    /// </summary>
    private static List<PointInFace> arrangeWRTpoint(List<PointInFace> pts, XYZ sPt)
    {
      int lbnd = pts.Count;
      double dist = Double.PositiveInfinity;
      int idx = -1;
      for (int ctl = 0; ctl < lbnd; ++ctl)
      {
        double tst = pts[ctl].m_pt.DistanceTo(sPt);
        if (tst < dist) { idx = ctl; dist = tst; }
      }
      List<PointInFace> res = new List<PointInFace>(lbnd * 2);
      res.AddRange(pts.Skip(idx));
      res.AddRange(pts.Take(idx));
      return res;
    }
  }
}
