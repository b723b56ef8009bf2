/*
 * Builds offset copies of a chain of Revit lines and arcs and rejoins neighbouring copies at their
 * corners. RebarPolyCurve holds the source chain and one ClippCurve per source curve.
 * preProcessCurves must run first to offset every curve by a thickness along the plane normal.
 * produceOffsetCurves then cuts each pair of neighbours at their crossing, plus the last and first
 * when the chain is closed. Each ClippCurve keeps a parameter range on a lengthened copy of its
 * offset curve, and intersect moves this curve's end and the next curve's start to the crossing
 * point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Math = BrareRio.Utils.Math;

namespace BrareRio.Revit.Geometry
{
  class RebarPolyCurve
  {
    public RebarPolyCurve(IList<Curve> curves, XYZ normal, XYZ sDir = null, XYZ tDir = null)
    {
      // Any curve that is not a Line or Arc throws; an empty list passes this check but makes
      // First() throw InvalidOperationException further on.
      if (curves.Any(cv => !(cv is Line) && !(cv is Arc))) {
        m_isValid = false;
        throw new ArgumentException("PolyCurve can be only constructed from Lines and Arcs");
      }

      m_curves = curves;
      m_normal = normal;

      // Without both directions given, s is the first curve's direction, or its tangent at
      // normalized mid-parameter for an arc. t is the in-plane perpendicular, normal × s.
      if (sDir == null || tDir == null) {
        Curve cv = m_curves.First();
        m_sVector = cv is Line ? (cv as Line).Direction : cv.ComputeDerivatives(0.5, true).BasisX;
        m_tVector = normal.CrossProduct(m_sVector).Normalize();
      } else {
        m_sVector = sDir;
        m_tVector = tDir;
      }

      m_clippCvs = new List<ClippCurve>();
      m_offset = 0.0;
      m_isValid = true;

      // The chain counts as closed when the first curve's start meets the last curve's end, which
      // adds a last-to-first join.
      m_isClosedLoop = curves.First().GetEndPoint(0).IsAlmostEqualTo(curves.Last().GetEndPoint(1));
    }

    /// <summary>
    /// Rebuilds every ClippCurve from the source curves on each call, so earlier trims are
    /// discarded; it always returns true.
    /// </summary>
    public bool preProcessCurves(double thickness, bool negate = false)
    {
      if (m_clippCvs.Count > 0) {
        m_clippCvs.Clear();
      }

      m_offset = thickness;
      // Negating the normal puts the offset on the opposite side of each curve.
      XYZ normal = negate ? m_normal.Negate() : m_normal;
      for (int i = 0; i < m_curves.Count; i++) {
        var clip = new ClippCurve(i, m_curves[i], normal, m_offset);
        m_clippCvs.Add(clip);
      }

      m_isValid = true;

      return true;
    }

    public IEnumerable<Curve> produceOffsetCurves()
    {
      if (!m_isValid) {
        return null;
      }

      // Joins run in chain order, and each sets the end of curve i and the start of curve i+1.
      for (int i = 0; i < m_clippCvs.Count - 1; i++) {
        matchCurves(m_clippCvs[i], m_clippCvs[i + 1]);
      }
      if (m_isClosedLoop) {
        matchCurves(m_clippCvs.Last(), m_clippCvs.First());
      }
      // A second call returns null until preProcessCurves runs again.
      m_isValid = false;

      // The sequence is deferred, so each enumeration clones and bounds every MatchCurve again.
      return m_clippCvs.Select(cv => cv.MatchCurve);
    }

    void matchCurves(ClippCurve clipp1, ClippCurve clipp2)
    {
      clipp1.intersect(clipp2);
    }

    IList<Curve> m_curves;

    XYZ m_sVector;
    XYZ m_normal;
    XYZ m_tVector;
    List<ClippCurve> m_clippCvs;

    bool m_isValid;
    double m_offset;

    bool m_isClosedLoop;
  }

  class ClippCurve
  {
    /// <summary>
    /// Standard and Extended exclude each other, and Positive or Negative is OR-ed onto Extended to
    /// tell which side of the range a hit lies.
    /// </summary>
    public enum IntersectionType
    {
        None     = 0,
        Standard = 1,
        Extended = 2,
        Positive = 0x10,
        Negative = 0x20
    }

    public ClippCurve(int identifier, Curve cv, XYZ normal, double thickness)
    {
      m_id = identifier;
      m_offset = thickness;
      m_normal = normal;

      m_isArc = !(cv is Line);
      m_sVector = cv is Line ? (cv as Line).Direction : cv.ComputeDerivatives(0.5, true).BasisX;
      m_tVector = normal.CrossProduct(m_sVector).Normalize();

      // The offset curve is lengthened (lines by m_sk at each end, arcs to a full circle), so
      // crossings beyond the offset ends can still be found and used.
      m_curve   = cv.CreateOffset(thickness, normal);
      m_exCurve = extendCurve(m_curve);

      IntersectionResult res;
      // The offset end points are projected onto the lengthened curve to get the working range; a
      // failed projection falls back to that curve's own end parameter.
      res = m_exCurve.Project(m_curve.GetEndPoint(0));
      m_exStr = (res != null) ? res.Parameter : m_exCurve.GetEndParameter(0);
      res = m_exCurve.Project(m_curve.GetEndPoint(1));
      m_exEnd = (res != null) ? res.Parameter : m_exCurve.GetEndParameter(1);

      // For an arc, the projected end may come out below the projected start when the extended
      // circle's parameter wraps past 2π. When the start projects onto the circle's end (2π), it
      // is moved to 0. Otherwise a full turn is added to the end so the start stays below the end.
      if (m_isArc && m_exStr > m_exEnd) 
      {
        if (Math.isAlmostEqualTo(m_exStr, m_exCurve.GetEndParameter(1), GeomFunc.GeomFunc_EPS)) 
        {
          m_exStr = 0.0;
          return;
        } 
        
        m_exEnd += 2 * System.Math.PI;
      }
    }


    public bool IsArc
    {
      get {
        return m_isArc;
      }
    }

    public int Id
    {
      get {
        return m_id;
      }
    }

    /// <summary>
    /// Returns a clone of the lengthened curve bounded to the current, possibly trimmed or
    /// extended, range.
    /// </summary>
    public Curve MatchCurve 
    {
      get {
        var match = m_exCurve.Clone();
        match.MakeBound(m_exStr, m_exEnd);
        return match;
      }
    }

    public static Curve extendCurve(Curve cv)
    {
      if (cv is Line) {
        return extendCurve(cv as Line);
      }
      if (cv is Arc) {
        return extendCurve(cv as Arc);
      }
      
      throw new NotImplementedException("ClippCurve can be only constructed from Lines and Arcs");
    }

    static Curve extendCurve(Line ln) 
    {
      // Line.Direction is a unit vector, so each end grows by exactly m_sk.
      Curve cv = Line.CreateBound(ln.GetEndPoint(0) - ln.Direction * m_sk, 
                                   ln.GetEndPoint(1) + ln.Direction * m_sk);
      
      return cv;
    }

    static Arc extendCurve(Arc arc)
    {
      Arc ex = (arc.Clone() as Arc);
      // The clone is bounded to the arc's whole circle, giving parameters from 0 to 2π.
      ex.MakeBound(0, 2 * System.Math.PI);
      return ex;
    }

    public void intersect(ClippCurve other)
    {
      if (!m_isArc && !other.m_isArc) {
        intersectLines(other);
      } else if (m_isArc && !other.m_isArc) {
        intersectLineArc(other);
      } else if (!m_isArc && other.m_isArc) {
        intersectLineArc(other);
      } else {
        intersectArcs(other);
      }
    }

    /// <summary>
    /// After a join moves an arc's start or end, start may no longer be below end, so both sides
    /// are corrected.
    /// </summary>
    void intersectLineArc(ClippCurve other)
    {
      intersectLines(other);
      purgeArcParameter();
      other.purgeArcParameter();
    }

    void intersectArcs(ClippCurve other)
    {
      intersectLines(other);
      purgeArcParameter();
      other.purgeArcParameter();
    }

    void purgeArcParameter()
    {
      // Adds a full turn when start is at or past end, for example start 5.9 and end 0.3 become
      // 5.9 and 0.3 + 2π.
      if (m_isArc && Math.isGreaterOrEqual(m_exStr, m_exEnd)) {
        m_exEnd += 2 * System.Math.PI;
      }
    }

    void intersectLines(ClippCurve other)
    {
      SetComparisonResult comp = m_exCurve.Intersect(other.m_exCurve, out IntersectionResultArray results);

      if (comp == SetComparisonResult.Disjoint)
      {
        return;
      }

      // Overlapping curves or an empty result leave both ranges unchanged.
      if (comp == SetComparisonResult.Equal || results == null)
      {
        return;
      }

      IntersectionResult result;
      if (results.Size == 1)
      {
        result = results[0];
      }
      else
      {
        Application.Instance.logWarning("intersectLines -> More than one intersection found.");
        List<IntersectionResult> intResults = new List<IntersectionResult>();
        foreach (IntersectionResult r in results)
          intResults.Add(r);

        // With several hits, as from a line cutting a full circle, the one nearest the end of this
        // offset curve is kept, since that is where this curve joins the next one.
        XYZ pt = m_curve.GetEndPoint(1);
        result = intResults.MinBy(it => it.XYZPoint.DistanceTo(pt));
      }

      // U is the hit's parameter on this curve and V its parameter on the other.
      double param0 = result.UVPoint.U;
      IntersectionType thisType = defineIntersectionType(param0);
      double param1 = result.UVPoint.V;
      IntersectionType otherType = other.defineIntersectionType(param1);

      // Both hits inside their ranges, as on the inner side of an L corner where the offsets
      // cross, trims this end and the other's start.
      if (thisType == IntersectionType.Standard && otherType == IntersectionType.Standard)
      {
        m_exEnd = param0;
        other.m_exStr = param1;
        return;
      }

      // Both hits outside, as on the outer side of an L corner where the offsets stop short,
      // extends both to meet; a mix of inside and outside changes nothing.
      if ((thisType & IntersectionType.Extended) == IntersectionType.Extended && (otherType & IntersectionType.Extended) == IntersectionType.Extended)
      {
        m_exEnd = param0;
        other.m_exStr = param1;
        return;
      }
    }

    /// <summary>
    /// With range 0 to 5, parameter 3 is Standard, 6 is Extended|Positive (0x12) and -1 is
    /// Extended|Negative (0x22).
    /// </summary>
    IntersectionType defineIntersectionType(double tParam)
    {
      IntersectionType type = IntersectionType.None;
      if (tParam >= m_exStr && tParam <= m_exEnd)
      {
        type |= IntersectionType.Standard;
      }
      else
      {
        type |= IntersectionType.Extended;
        type |= (tParam > m_exEnd ? IntersectionType.Positive : IntersectionType.Negative);
      }
      return type;
    }

    double m_exStr;
    double m_exEnd;

    XYZ m_sVector;
    XYZ m_normal;
    XYZ m_tVector;

    double m_offset;

    bool m_isArc;

    Curve m_curve;
    Curve m_exCurve;

    int m_id;

    /// <summary>
    /// Length added to each end of a lengthened line, in model units.
    /// </summary>
    const double m_sk = 2;
  }
}
