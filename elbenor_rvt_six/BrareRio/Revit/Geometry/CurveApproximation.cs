/*
 * Keeps a point list in serializable form and turns it back into Revit geometry. create passes the
 * input through preprocessAccordingRevitCurveTolerance at 1e-08 before storing it. asRevitCurve
 * tries the simplest shape first: a bound line, then an arc, then a general approximation.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

namespace BrareRio.Revit.Geometry
{
  using BrareRio.DBUtils;

  /// <summary>
  /// Class used to approximate edited curves.
  /// </summary>
  [Serializable()]
  public class CurveApproximation
  {
    private static readonly string c_curve_approximation_key = "SOF_CURVE_APPROXIMATION";
    static public string Key { get { return c_curve_approximation_key; } }

    /// <summary>
    /// Points are stored as SerializableXYZ so the object can be serialized, and they are converted
    /// back to XYZ on each call.
    /// </summary>
    List<SerializableXYZ> m_points;

    protected CurveApproximation(List<XYZ> source)
    {
      m_points = source
        .Select(pt => new SerializableXYZ(pt.X, pt.Y, pt.Z))
        .ToList();
    }

    static public CurveApproximation create(IList<XYZ> source)
    {
      var xyzs = source.ToList().preprocessAccordingRevitCurveTolerance(1e-08);
      var p = new CurveApproximation(xyzs);
      return p;
    }

    public virtual PolyCurve asPolyCurve()
    {
      return PolyCurve.create(m_points.Select(pt => (XYZ)pt).ToList());
    }
    public virtual Curve asRevitCurve()
    {
      var xyzs = m_points.Select(pt => (XYZ)pt).ToList();
      // Fewer than two points cannot form a curve, so null is returned and callers must handle it.
      if (xyzs.Count < 2)
        return null;
      if (xyzs.isAlmostLine(1e-08))
        return Line.CreateBound(xyzs.First(), xyzs.Last());
      if (xyzs.isAlmostArc(1e-08))
        return Arc.Create(xyzs.First(), xyzs.Last(), xyzs[xyzs.Count - 2]);
      return xyzs.approximateCurve(1e-08, false, 0.001);
    }


  }
}
