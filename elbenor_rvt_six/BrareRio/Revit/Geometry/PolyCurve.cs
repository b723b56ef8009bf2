/*
 * Treats a chain of Revit curves as one curve, with a normalized parameter running from 0 at the
 * start to 1 at the end by arc length. Three pieces of state travel together: the curve list, a
 * polyline of points along those curves, and a bounding box grown from the points. Each
 * constructor and append updates all three. Appends accept only curves that start at the current
 * last point. evaluate, computeDerivatives and createBound turn a global parameter into a segment
 * and a local parameter through getLocalParameter, and project does the reverse. Subclasses supply
 * instances through CreateNewInstance, so derived chains keep their own type.
 */
using Autodesk.Revit.DB;
using BrareRio.DBUtils;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Math = BrareRio.Utils.Math;

namespace BrareRio.Revit.Geometry
{
	public class PolyCurve: IGeoCurve
	{
		/// <summary>
		/// Segments in chain order; the normalized parameter is measured along them in this order.
		/// </summary>
		protected List<Curve> m_curves;
		/// <summary>
		/// Points along the segments from first to last; appends store a joint point only once.
		/// </summary>
		protected List<XYZ> m_points;
		/// <summary>
		/// Enlarged point by point, so it encloses the stored points rather than the exact curves.
		/// </summary>
		protected BoundingBoxXYZ m_bBox;

		protected PolyCurve()
		{
				m_curves = new List<Curve>();
				m_points = new List<XYZ>();
				m_bBox = new BoundingBoxXYZ();
		}

		protected PolyCurve(List<Curve> source)
		{
				// The caller's list object itself is stored, so later changes to that list show up
				// here.
				m_curves = source;
				m_points = CurveGeometryHelper.toPolyline(source).ToList();
				m_bBox = new BoundingBoxXYZ();
				foreach(var pnt in m_points) GeometryExtensions.insert(m_bBox, pnt, true);
		}

		protected PolyCurve(List<XYZ> source)
		{
						// Curves are rebuilt from the points, so only the point list is kept
						// exactly as given.
						m_curves = GeomFunc.xyzSet2curveSet(source, false);
						m_points = source;
						m_bBox = new BoundingBoxXYZ();
						foreach(var pnt in m_points) GeometryExtensions.insert(m_bBox, pnt, true);
		}

		public static PolyCurve create()
		{
			return new PolyCurve();
		}

		/// <summary>
		/// Creates poly curve from the curves. Returns null if this is not possible
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		public static PolyCurve create(IList<Curve> source)
		{
			// A null result from the contiguity step with tolerance 1e-09 makes this return null.
			var srcCurves = CurveGeometryHelper.makeContiguous(source, 1e-09);
			if (srcCurves == null) return null;
			var pnts = new PolyCurve(srcCurves.ToList());
			return pnts;
		}

		public static PolyCurve create(IList<XYZ> source)
		{
			var tmpLst = GeomFunc.preprocessAccordingRevitCurveTolerance(source.ToList(), 1e-08);
			if (tmpLst.Count<2) return null;
												var pnts = new PolyCurve(tmpLst);
			return pnts;
		}

		public static PolyCurve create(IList<PolyCurve> source)
		{
						// Curves from every input go through the same contiguity step, so several
						// chains that do not join can give null.
						return create(source.SelectMany(pc => pc.m_curves).ToList());
		}

		public virtual bool append(Curve cv)
		{
			// An empty chain accepts any curve; otherwise the new curve must start at the current
			// last point.
			if (m_curves.Any() && !cv.GetEndPoint(0).IsAlmostEqualTo(m_points.Last())) return false;
				m_curves.Add(cv);
				var tmpPnts = cv.Tessellate();
				// Count is checked after the add, so from the second curve on the first
				// tessellated point, which is the joint, is skipped: curves tessellating to 3 and
				// 4 points give 3 + 3 = 6 points.
				m_points.AddRange(m_curves.Count > 1 ? tmpPnts.Skip(1) : tmpPnts);
				foreach (var point in tmpPnts)
				{
						GeometryExtensions.insert(m_bBox, point, true);
				}
			return true;
		}

		public virtual bool append(IList<Curve> curves, IList<XYZ> points = null)
		{
				var srcCurves = CurveGeometryHelper.makeContiguous(curves, 1e-09);

			if (srcCurves == null) return false;
				
			// After reordering, the first new curve must start at the current end point.
			if (m_curves.Any() && !srcCurves.First().GetEndPoint(0).IsAlmostEqualTo(m_points.Last())) return false;
				m_curves.AddRange(srcCurves);
				// Supplied points are used without checking that they follow the curves.
				var pnts = points ?? CurveGeometryHelper.toPolyline(srcCurves);
				// When this chain already has points, the first point repeats the current last point.
				// It is dropped here, and the list passed in is changed by this, so a caller's own
				// list loses its first entry.
				if (m_points.Any()) pnts.RemoveAt(0);
				m_points.AddRange(pnts);
				foreach (var point in pnts)
				{
						GeometryExtensions.insert(m_bBox, point, true);
				}
				return true;
		}

		public bool append(PolyCurve pCurve)
		{
			// The point list is copied so that removing its first entry inside append leaves
			// pCurve unchanged.
			return append((IList<Curve>) pCurve.m_curves, (IList<XYZ>) new List<XYZ>(pCurve.m_points));
		}

		public bool append(IGeoCurve pCurve)
		{
			var asRvt = pCurve as RvtCurve;
			if (asRvt != null) return append(asRvt.BaseCurve);

			var pPnt = pCurve as PolyCurve;
			// Any PolyCurve, subclasses included, takes this branch with copies of its curves and
			// points.
			if (pPnt != null) return append(pPnt.Curves.ToList(), pPnt.Points.ToList());

			var pCrv = pCurve as CurveByParts;
			if (pCrv != null) return append(pCrv);


			// Other curve kinds are not appended.
			return false;
		}


		public bool IsBound { get { return true; } }
		public double length()
		{
						// The total length is the divisor for every normalized parameter below.
						return m_curves.Sum(cv => cv.Length);
		}

		public int Count { get { return m_curves.Count; } }

		public IEnumerable<Curve> Curves { get { return m_curves.AsReadOnly(); } }

		public IEnumerable<XYZ> Points { get { return m_points.AsReadOnly(); } }

		public IGeoCurve clone()
		{
			var cv=new List<Curve>();
			foreach (var curve in m_curves)
			{
				cv.Add(curve.Clone());
			}


			// An empty instance of the same type is created and its fields are replaced, so
			// subclasses survive cloning.
			var newPline = CreateNewInstance();
			newPline.m_curves = cv;
			newPline.m_points = new List<XYZ>(m_points);
			newPline.m_bBox = new BoundingBoxXYZ();
			newPline.m_bBox.Max = m_bBox.Max;
			newPline.m_bBox.Min = m_bBox.Min;
			newPline.m_bBox.Transform = m_bBox.Transform;
						return newPline;

	}



	public IGeoCurve createReversed()
		{
			var cv = new List<Curve>();
			foreach (var curve in m_curves)
			{
				cv.Add(curve.CreateReversed());
			}
			// Each curve is reversed first and then the order is flipped, so the new first curve
			// starts at the old last point.
			cv.Reverse();

			var newPline = CreateNewInstance();
			newPline.m_curves = cv;
			// The point list and box are copied from this instance, and the points are reversed
			// to follow the reversed curves.
			newPline.m_points = new List<XYZ>(m_points);
			newPline.m_points.Reverse();
			newPline.m_bBox = new BoundingBoxXYZ();
			newPline.m_bBox.Max = m_bBox.Max;
			newPline.m_bBox.Min = m_bBox.Min;
			newPline.m_bBox.Transform = m_bBox.Transform;
			return newPline;
		}

		public IGeoCurve createTransformed(Transform xForm)
		{
						var cv=new List<Curve>();
						foreach (var curve in m_curves)
						{
								cv.Add(curve.CreateTransformed(xForm));
						}

						// Points and box are rebuilt from the transformed curves through the
						// constructor, not transformed from the old ones.
						var newPoly = CreateNewInstance(cv);

						return newPoly;
		}

		public void removeCollinerarSegments()
		{
			var newPnt=GeomFunc.removeCollinerarPoints(m_points, 1e-08);
			// For a closed chain the seam point is never an inner point, so the list is rotated
			// and tried again: [A,B,C,D,A] gets D inserted at the front and its last A removed,
			// giving [D,A,B,C,D], in which A can now be tested.
			if (newPnt.Count == m_points.Count)
			{
				if (!m_points.First().IsAlmostEqualTo(m_points.Last())) return;

				newPnt.Insert(0, newPnt[newPnt.Count - 2]);
				newPnt.RemoveAt(newPnt.Count - 1);
				var newPnt1=GeomFunc.removeCollinerarPoints(newPnt, 1e-08);
				// If nothing is removed after the rotation, the chain is left unchanged.
				if (newPnt1.Count == newPnt.Count) return;
				newPnt = newPnt1;
			}
			m_points = newPnt;
			// The original curves are replaced by curves rebuilt from the reduced points.
			m_curves = GeomFunc.xyzSet2curveSet(m_points, false);
		}


		public List<Curve> approximateLines()
		{
						var lines =  GeomFunc.xyzSet2curveSet(m_points, false);
						return lines;
		}

		public void drawApproximation(Document revitDoc)
		{
			var lines = approximateLines();

			GeomFunc.createModelCurves(lines, revitDoc);
		}


		public void drawCurves(Document revitDoc)
		{
						GeomFunc.createModelCurvesAsDirectShape(m_curves, revitDoc, 
								BuiltInCategory.OST_Lines, "ApplicationId", "Id_");
		}

		public bool project(XYZ pt, out double param)
		{
			param = -1;
			// End points are matched first so that the exact values 0 and 1 are returned there.
			if (pt.IsAlmostEqualTo(m_points.First()))
			{
				param = 0;
				return true;
			}
			if (pt.IsAlmostEqualTo(m_points.Last()))
			{
				param = 1;
				return true;
			}

			// Takes the first segment at zero distance; if there is none, a warning is logged and
			// the nearest segment is used.
			var idx=m_curves.FindIndex(cv => Math.isZero(cv.Distance(pt)));
			if (idx < 0)
			{
				Application.Instance.logWarning("point is not located on the curve");
				double minDist = double.PositiveInfinity;
				for(int ic=0; ic<m_curves.Count; ++ic)
				{
					double dist = m_curves[ic].Distance(pt);
					if(dist<minDist)
					{
						minDist = dist;
						idx = ic;
					}
				}

				// Still negative only when the chain has no curves.
				if (idx < 0)
					return false;
			}

			var crv = m_curves[idx];

			var res = crv.Project(pt);
			if (res == null)
			{
				return false;
			}

			var nParam = crv.ComputeNormalizedParameter(res.Parameter);
			// Distance from the start of the segment to the projected point, plus the lengths of
			// earlier segments, over the total: with segments of length 4 and 6 and a point 3
			// along the second, (3 + 4) / 10 = 0.7.
			var paramPart = Math.isZero(nParam) ? 0 : GeomFunc.computeDistanceInCurve(crv, 0, nParam, 100);

			if (idx > 0) 
				paramPart += m_curves.Take(idx).Sum(cv => cv.Length);

			param = paramPart/length();

			return true;
		}

		public Transform computeDerivativesAtPoint(XYZ pt)
		{
			// The segment is chosen by the same rule as in project.
			var idx = m_curves.FindIndex(cv => Math.isZero(cv.Distance(pt)));
			if (idx < 0)
			{
				Application.Instance.logWarning("point is not located on the curve");
				double minDist = double.PositiveInfinity;
				for (int ic = 0; ic < m_curves.Count; ++ic)
				{
					double dist = m_curves[ic].Distance(pt);
					if (dist < minDist)
					{
						minDist = dist;
						idx = ic;
					}
				}

				if (idx < 0) return null;

			}

			var crv = m_curves[idx];

			
			var res = crv.Project(pt);
			if (res == null) return null;
			

			// Derivatives are taken at the raw projected parameter, which is why normalized is
			// false.
			var dt = crv.ComputeDerivatives(res.Parameter, false);

			return dt;
		}

		public XYZ evaluate(double param)
		{
			if (!getLocalParameter(param, out Curve tCv, out double target) || tCv == null)
				return null;

			return tCv.Evaluate(target, true);
		}

		public Transform computeDerivatives(double param)
		{
			if (!getLocalParameter(param, out Curve tCv, out double target) || tCv == null)
				return null;

			return tCv.ComputeDerivatives(target, true);
		}


		private bool getLocalParameter(double param, out Curve tCv, out double target)
		{
			tCv = null;
			target = 0;

			// Parameters outside [0, 1], as judged by Math tolerances, are rejected.
			if (Math.isLess(param, 0) || Math.isGreater(param, 1))
				return false;

			var length = this.length();

			var locVal = length * param;
			if (Count == 1)
			{
				tCv = m_curves.First();
				target = GeomFunc.getParameterAtDistance(tCv, locVal, 0, 1, 1e-08);
				return true;
			}


			double currentLength = 0;
			// Finds the first segment where the running length reaches the target distance and
			// makes that distance local: for lengths 4 and 6 with param 0.7, locVal is 7, the sum
			// reaches 10 on the second segment, and the local distance is 7 - 10 + 6 = 3.
			foreach (var cv in m_curves)
			{
				currentLength += cv.Length;
				if (Math.isGreaterOrEqual(currentLength, locVal))
				{
					locVal = locVal - currentLength + cv.Length;
					tCv = cv;
					break;
				}
			}

			if (tCv == null) return false;

			// The local distance becomes the segment parameter that callers use as a normalized
			// value.
			target = GeomFunc.getParameterAtDistance(tCv, locVal, 0, 1, 1e-08);

			return true;
		}

		public double distance(XYZ pt)
		{
						// Enumerable.Min throws on an empty chain.
						return m_curves.Min(cv => cv.Distance(pt));

		}

		public XYZ getEndPoint(int idx)
		{
			switch (idx)
			{
				case 0:
					// Ends come from the point list, which throws when empty.
					return m_points.First();
				case 1:
					return m_points.Last();
				default:
					throw new ArgumentException();
			}
		}


		public double getEndParameter(int idx)
		{
			switch (idx)
			{
				case 0:
					return 0;
				case 1:
					return 1;
				default:
					throw new ArgumentException();
			}
		}

		public double computeNormalizedParameter(double parameter)
		{
			// Parameters of this chain are already normalized, so the value passes through.
			return parameter;
		}

		public IList<XYZ> tessellate()
		{
			return new List<XYZ>(m_points);
		}


		public IGeoCurve createBound(double p0, double p1)
		{
			if (p1 < p0) return null;

			var bEval = getLocalParameter(p0, out Curve tCv0, out double target0);
			if (!bEval || tCv0 == null)
				return null;

			var eEval = getLocalParameter(p1, out Curve tCv1, out double target1);
			if (!eEval || tCv1 == null)
				return null;

			// Indices are found by matching segment midpoints within 1e-06 against the segments
			// that getLocalParameter picked.
			var minCurve = m_curves.FindIndex(cv => Math.isAlmostEqualTo(cv.Evaluate(0.5, true).DistanceTo(tCv0.Evaluate(0.5, true)),0, 1e-06));
			var maxCurve = m_curves.FindIndex(cv => Math.isAlmostEqualTo(cv.Evaluate(0.5, true).DistanceTo(tCv1.Evaluate(0.5, true)), 0, 1e-06));
			if (minCurve < 0 || maxCurve < 0) return null;

			if (minCurve == maxCurve)
			{
				var l = tCv0.Clone();
				// Both ends lie on one segment, so a single clone bounded between their raw
				// parameters is returned.
				l.MakeBound(tCv0.ComputeRawParameter(target0), tCv0.ComputeRawParameter(target1));
				return CreateNewInstance(new List<Curve>() { l });
			}
			else
			{
				Curve start = tCv0.Clone();
				// A remaining piece whose raw parameter span is not above ShortCurveTolerance is
				// left out.
				if (tCv0.ComputeRawParameter(1) - tCv0.ComputeRawParameter(target0) > GeomFunc.ShortCurveTolerance)
				{
					start.MakeBound(tCv0.ComputeRawParameter(target0), tCv0.ComputeRawParameter(1));
				}
				else
				{
					start = null;
				}


				Curve end = tCv1.Clone();
				if(tCv1.ComputeRawParameter(target1) - tCv1.ComputeRawParameter(0) > GeomFunc.ShortCurveTolerance)
				{
					end.MakeBound(tCv1.ComputeRawParameter(0), tCv1.ComputeRawParameter(target1));
				}
				else
				{
					end = null;
				}

				var shortenThis = new List<Curve>();
				if (start != null) shortenThis.Add(start);
				if ((maxCurve - minCurve) > 1)
					shortenThis.AddRange(m_curves.Skip(minCurve + 1).Take(maxCurve - minCurve - 1));
				if (end != null)
					shortenThis.Add(end);

				// Null when both end pieces were too short and no whole segment lies between them.
				if (!shortenThis.Any()) return null;

				var boundPline = CreateNewInstance(shortenThis);

				return boundPline;

			}

		}

		public bool isClosed()
		{
			// A chain with no curves is never closed; otherwise the first and last stored points
			// must coincide.
			if (!m_curves.Any()) return false;
			return m_points.First().IsAlmostEqualTo(m_points.Last());
		}

		public CurveLoop toCurveLoop()
		{
			// A CylindricalHelix anywhere in the chain gives null.
			if (m_curves.Any(cv => cv is CylindricalHelix)) return null;

						return CurveLoop.Create(m_curves);

		}
		public Curve approximateCurve()
		{
			if (m_points.Count < 2) return null;
			return GeomFunc.toCurve(this, 1e-08, false, 0.001);
		}

		public Curve asSingleCurve()
		{
			var derivs = new List<XYZ>();
			foreach (var pt in m_points)
			{
				var res = this.computeDerivativesAtPoint(pt);
				// Each point contributes a unit tangent when its derivatives can be found.
				if (res != null) derivs.Add(res.BasisX.Normalize());
			}

			if (m_points.Count < 2) return null;

			// If any point failed to give a tangent, the interpolation uses points alone, so
			// tangents and points stay paired.
			if (m_points.Count != derivs.Count)
			{
				return CurveFactory.createByInterpolation(m_points);
			}
			else
			{
				return CurveFactory.createByInterpolation(m_points, derivs);
			}
				
		}

		public List<Tuple<double, XYZ>> intersect(Curve other)
		{
			var intersectionResult = new List<Tuple<double, XYZ>>();
			foreach (var c in m_curves)
			{
				var pIntersect = c.Intersect(other, out IntersectionResultArray b);
				// Only intersections reported as Overlap are used, and each point is mapped to the
				// chain parameter through project. A point at a joint can come from both
				// neighbouring segments.
				if (pIntersect == SetComparisonResult.Overlap)
				{
					foreach (IntersectionResult ir in b)
					{
						if (project(ir.XYZPoint, out double param))
						{
							intersectionResult.Add(Tuple.Create(param, ir.XYZPoint));
						}
					}
				}
			}
			return intersectionResult;
		}

		/// <summary>
		/// Subclasses override this pair so that transform and bound operations build their own
		/// type.
		/// </summary>
		protected virtual PolyCurve CreateNewInstance(List<Curve> source)
		{
			return new PolyCurve(source);
		}
		protected virtual PolyCurve CreateNewInstance()
		{
			return new PolyCurve();
		}
	}


}
