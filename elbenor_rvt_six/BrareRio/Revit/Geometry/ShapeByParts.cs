/*
 * Builds a CurveByParts from either Revit curves or a point list, filling the inherited curve
 * list, point list and bounding box. From curves, the points come from tessellating each curve.
 * From points, the curves come from GeomFunc.xyzSet2curveSet. The CreateNewInstance overrides
 * return new ShapeByParts objects, either empty or built from a curve list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

namespace BrareRio.Revit.Geometry {
  using BrareRio.DBUtils;
  using BrareRio.Revit.ExtensionMethods;

  public class ShapeByParts : CurveByParts {
    private ShapeByParts() {}

    private ShapeByParts(List<Curve> source)
    {
      m_curves = source;

      m_points = source.SelectMany(cv => cv.Tessellate()).ToList();

      m_bBox = new BoundingBoxXYZ();
      foreach(var p in m_points) {
        m_bBox.insert(p);
      }
    }

    private ShapeByParts(List<XYZ> source) {
      m_curves = GeomFunc.xyzSet2curveSet(source);
      m_points = source;

      m_bBox = new BoundingBoxXYZ();
      foreach(var p in m_points) {
        m_bBox.insert(p);
      }
    }

    public static ShapeByParts create() {
      return new ShapeByParts();
    }

    public static ShapeByParts create(IList<Curve> source) {
      var p = new ShapeByParts(source.ToList());
      return p;
    }

    public static CurveByParts create(IList<XYZ> source)
    {
      var xyzs = source.ToList().preprocessAccordingRevitCurveTolerance(0.0001);
      if (xyzs.Count < 2)
        return null;
      // If cleaning at 0.0001 removed or moved the final point, the original last point is
      // appended so the shape still ends where the input did.
      if (!xyzs.Last().IsAlmostEqualTo(source.Last(), 0.0001))
        xyzs.Add(source.Last());
      var p = new ShapeByParts(xyzs);
      return p;
    }

    protected override PolyCurve CreateNewInstance(List<Curve> source) {
      var clone = new ShapeByParts(source);
      return clone;
    }

    protected override PolyCurve CreateNewInstance() {
      var clone = new ShapeByParts();
      return clone;
    }
  }
}
