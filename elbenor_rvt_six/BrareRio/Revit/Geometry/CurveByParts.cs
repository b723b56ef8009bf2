/*
 * Chains Revit curves the way PolyCurve does, but keeps the given curves as they are instead of
 * making them contiguous, and builds its point list by tessellating each curve in order. The curve
 * constructor passes those points through a tolerance step at 0.0001 and grows the bounding box
 * from them. Both appends skip a new first point that repeats the current last point, and accept
 * curves that do not join. The CreateNewInstance overrides make the inherited clone, reverse,
 * transform and bound operations return CurveByParts.
 */
using System;
using Autodesk.Revit.DB;
using BrareRio.DBUtils;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.Utils;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Revit.Geometry
{
	/// <summary>
	/// Polycurve that use the point value of the original curve if this is possible
	/// </summary>
	public class CurveByParts : PolyCurve
	{
		protected CurveByParts()
		{
		}

		protected CurveByParts(List<Curve> source)
		{
						m_curves = source;
						// Points of consecutive curves are joined in curve order, so a shared end
						// point of two touching curves appears once from each curve.
						m_points = source.SelectMany(cv => (cv.Tessellate())).ToList();
						m_points = GeomFunc.preprocessAccordingRevitCurveTolerance(m_points, 0.0001);
						m_bBox = new BoundingBoxXYZ();
						foreach (var pnt in m_points) GeometryExtensions.insert(m_bBox, pnt, true);
		}

		protected CurveByParts(List<XYZ> source) : base(source){}

		new public static CurveByParts create()
		{
			return new CurveByParts();
		}

		new public static CurveByParts create(IList<Curve> source)
		{
						// Unlike PolyCurve.create for curves, there is no contiguity step here, so
						// gaps between curves do not lead to null.
						var cv=new CurveByParts(source.ToList());
						return cv;        
		}

		new public static CurveByParts create(IList<XYZ> source)
		{
												var tmpLst=GeomFunc.preprocessAccordingRevitCurveTolerance(source.ToList(), 1e-08);
						// An empty or one-point list after the tolerance step gives null.
						if (tmpLst.Count<2) return null;
												var pnts = new CurveByParts(tmpLst);
						return pnts;
		}

		new public static CurveByParts create(IList<PolyCurve> source)
		{
						return create(source.SelectMany(pc => pc.Curves).ToList());
		}

		new public static CurveByParts create(IList<CurveByParts> source)
		{
						// Flattens the stored curves of every input into one list before building.
						return create(source.SelectMany(pc => pc.m_curves).ToList());
		}

		public override bool append(Curve cv)
		{
				m_curves.Add(cv);
				var tmpPnts = cv.Tessellate();
				// The first tessellated point is dropped only when it lies within GeomFunc_EPS2 of
				// the current last point, so a curve with a gap keeps all of its points.
				m_points.AddRange(m_points.Any() && tmpPnts.First().IsAlmostEqualTo(m_points.Last(), GeomFunc.GeomFunc_EPS2) ? tmpPnts.Skip(1) : tmpPnts);
				foreach (var point in tmpPnts)
				{
						GeometryExtensions.insert(m_bBox, point, true);
				}
				return true;
		}

		public override bool append(IList<Curve> curves, IList<XYZ> points)
		{
						// Curves are added unchecked, and the points are taken as given rather
						// than derived from the curves.
						m_curves.AddRange(curves);
						var newPnts = points.ToList();
						if (m_points.Any() && newPnts.Any() && newPnts.First().IsAlmostEqualTo(m_points.Last(), GeomFunc.GeomFunc_EPS2))
						{
								newPnts.RemoveAt(0);
						}
						m_points.AddRange(newPnts);
						foreach (var point in newPnts)
						{
								GeometryExtensions.insert(m_bBox, point, true);
						}
						return true;
		}

		protected override PolyCurve CreateNewInstance(List<Curve> source)
		{
			return new CurveByParts(source);
		}
		protected override PolyCurve CreateNewInstance()
		{
			return new CurveByParts();
		}
	}
}
