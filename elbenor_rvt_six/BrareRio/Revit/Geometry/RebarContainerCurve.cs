/*
 * Extends the point-based curve approximation with a placement frame taken from a rebar container,
 * so that the rebuilt curve follows the rebar when it moves. The constructor records the start and
 * end points of the first item's first centerline curve, plus that item's normal. Later, the
 * overrides look up the container again by the stored id and build a transform that maps the
 * recorded frame onto the current one. They then apply that transform to the base result. The
 * overloads that take a container only replace the stored id first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BrareRio.Revit.Geometry
{
  using BrareRio.DBUtils;

  [Serializable()]
  public class RebarContainerCurve : CurveApproximation
  {
    private static readonly string c_rebarDistribution_curve_key = "SOF_REBARDISTRIBUTION_DCURVE";

    SerializableXYZ m_basePoint_0;
    SerializableXYZ m_basePoint_1;
    SerializableXYZ m_normal;

    /// <summary>
    /// This is the integer value of the container's element id, which computeCurveXform uses to
    /// find the current container. setCurrentHost and the container overloads overwrite it.
    /// </summary>
    int m_id;

    static public string RebarCurveKey { get { return c_rebarDistribution_curve_key; } }

    //constructors
    public RebarContainerCurve(List<XYZ> source, RebarContainer rbc) : base(source)
    {
      m_id = rbc.Id.IntegerValue;
      // The frame is captured only when the container has an item with positive length. Otherwise
      // the base points and normal stay null, and both overrides return the base result
      // untransformed.
      if (rbc.Any() && rbc.GetItem(0).TotalLength > 0)
      {
        var pt0 = defineBasePoint(rbc, 0);
        m_basePoint_0 = new SerializableXYZ(pt0);
        var pt1 = defineBasePoint(rbc, 1);
        m_basePoint_1 = new SerializableXYZ(pt1);
        m_normal = new SerializableXYZ(defineBaseNormal(rbc));
      }
    }

    public void setCurrentHost(RebarContainer rbc)
    {
      m_id = rbc.Id.IntegerValue;
    }

    //methods
    private XYZ defineBasePoint(RebarContainer rbc, int idx)
    {
      // Takes the first centerline curve of the first item; idx 0 gives its start point and 1 its
      // end point.
      return rbc.GetItem(0).GetCenterlineCurves(false, true, true).First().GetEndPoint(idx);
    }

    private XYZ defineBaseNormal(RebarContainer rbc)
    {
      return rbc.GetItem(0).Normal;
    }

    public Curve asRevitCurve(RebarContainer rbc)
    {
      m_id = rbc.Id.IntegerValue;
      return asRevitCurve();
    }
    override public Curve asRevitCurve()
    {
      var curve = base.asRevitCurve();
      if (curve == null || m_basePoint_0 == null)
        return curve;
      var xForm = computeCurveXform();
      return curve.CreateTransformed(xForm);
    }
    public PolyCurve asPolyCurve(RebarContainer rbc)
    {
      m_id = rbc.Id.IntegerValue;
      return asPolyCurve();
    }
    override public PolyCurve asPolyCurve()
    {
      var pc = base.asPolyCurve();
      if (pc == null || m_basePoint_0 == null)
        return pc;
      var xForm = computeCurveXform();
      var pcXForm = pc.createTransformed(xForm);
      return pcXForm as PolyCurve;
    }

    private Transform computeCurveXform()
    {
      var doc = Application.Instance.RevitDocument;
      var rbc = DocumentHelper.getElement<RebarContainer>(doc, new ElementId(m_id));
      // When the element cannot be found, the identity is returned, so the curve stays where it
      // was stored.
      if (rbc == null)
        return Transform.Identity;
      // translate
      var rbCenterPt = defineBasePoint(rbc, 0);
      var xFormTranslate = Transform.CreateTranslation(rbCenterPt);
      var xFormCenterTranslate = Transform.CreateTranslation(-(m_basePoint_0));

      // rotate
      var xFormRotate1 = Transform.Identity;
      var xFormRotate2 = Transform.Identity;
      var pt0Rotate = defineBasePoint(rbc, 1);
      var baseLineDirDistribution = (m_basePoint_1 - m_basePoint_0).Normalize();
      var baseRotLine = (pt0Rotate - rbCenterPt).Normalize();
      var rbcRotLine = rbc.GetItem(0).Normal;
      // The first rotation turns the stored normal onto the current one. Codirectional normals
      // need no rotation. Opposite (parallel but not codirectional) normals get a half turn about
      // an axis perpendicular to the stored normal. Otherwise the angle is measured about the
      // cross product of the two normals.
      if (!((XYZ)m_normal).isCodirectional(rbc.GetItem(0).Normal))
      {
        double angle;
        XYZ rotAxis;
        if (((XYZ)m_normal).isParallel(rbc.GetItem(0).Normal))
        {
          angle = Math.PI;
          rotAxis = m_normal.CrossProduct(baseRotLine).Normalize();
        }
        else
        {
          rotAxis = m_normal.CrossProduct(rbc.GetItem(0).Normal).Normalize();
          angle = ((XYZ)m_normal).AngleOnPlaneTo(rbc.GetItem(0).Normal, rotAxis);
        }
        xFormRotate1 = Transform.CreateRotation(rotAxis, angle);
      }
      // The second rotation turns the stored base-line direction, already rotated by the first
      // step, onto the current base line. When the two are opposite, it uses a half turn about the
      // current normal.
      baseLineDirDistribution = xFormRotate1.OfVector(baseLineDirDistribution);
      if (!baseLineDirDistribution.isCodirectional(baseRotLine))
      {
        double angle;
        XYZ rotAxis;
        if (baseLineDirDistribution.isParallel(baseRotLine))
        {
          angle = Math.PI;
          rotAxis = rbcRotLine;
        }
        else
        {
          rotAxis = baseLineDirDistribution.CrossProduct(baseRotLine).Normalize();
          angle = baseLineDirDistribution.AngleOnPlaneTo(baseRotLine, rotAxis);
        }
        xFormRotate2 = Transform.CreateRotation(rotAxis, angle);
      }

      // The transforms apply right to left: move the stored start point to the origin, rotate the
      // normal, rotate the base line, then move to the current start point. A point equal to
      // m_basePoint_0 therefore lands on rbCenterPt.
      xFormTranslate = xFormTranslate.Multiply(xFormRotate2.Multiply(xFormRotate1.Multiply(xFormCenterTranslate)));
      return xFormTranslate;
    }
  }

}
