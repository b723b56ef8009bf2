/*
 * Fits a straight line to a curve over an interval by least squares. It samples stations along the
 * interval, evaluates the curve point at each, and fits x, y and z separately as linear functions
 * of station. It builds a line from the fitted start and end points, then rebuilds it from the
 * interval ends mapped onto that line. Both lines get the local Z axis of the shared coordinate
 * system.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Geometry;
using BrareRio.Revit.Geometry;
using BrareRio.Utils;
using Units = BrareRio.Utils.Units;

namespace BrareRio.Revit.Infra {
	public static partial class InfraMath {
		/// <summary>
		/// Pairs a station value S with the curve point evaluated there; it is the sample type the
		/// regression consumes.
		/// </summary>
		class StationPoint {
			public double S;
			public Point3d Pt;
		}

		/// <summary>
		/// Index 0, 1 and 2 select x, y and z; any other index yields 0.
		/// </summary>
		static double valueAt(this Point3d pt, int idx) {
			switch(idx) {
			case 0:
				return pt.x();
			case 1:
				return pt.y();
			case 2:
				return pt.z();
			}
			return 0;
		}

		public static Line3d LeastSquaresRegresion(Curve3d curve, BrareRio.Geometry.Interval intrvl = null, double tol = 1e-4) {
			var polygon = intrvl == null ? curve.getPolygonalApproximation(tol).ToList() : curve.getPolygonalApproximation(intrvl, tol).ToList();

			intrvl = intrvl ?? curve.domain();

			var revitInterval = Interval.create(intrvl);
			// Intervals of at least 100 m, converted to feet, are sampled at most 1 m apart;
			// shorter intervals get a fixed count of 100 stations.
			var stations = intrvl.length() >= Units.m2ft(100)
				? revitInterval.subdivide(new DistributionRule {
					Distance = Units.m2ft(1),
					LayoutRule = SpacingRuleLayout.MaximumSpacing,
					JustificationRule = SpacingRuleJustification.End,
					BorderItems = true
				})
				: revitInterval.subdivide(new DistributionRule {
					Distance = 1,
					NumberOfItems = 100,
					LayoutRule = SpacingRuleLayout.FixedNumber,
					JustificationRule = SpacingRuleJustification.End,
				});

			var points = stations.Select(evalStation);
			var ptList = points.OrderBy(it => it.S).ToList();

			var eqX = LinearLeastSquaresRegresion(ptList, 0);
			var eqY = LinearLeastSquaresRegresion(ptList, 1);
			var eqZ = LinearLeastSquaresRegresion(ptList, 2);

			// A null from any component means its determinant was zero, so no line can be built.
			if(eqX == null || eqY == null || eqZ == null)
				return null;

			var start = intrvl.start();
			var end = intrvl.end();
			var line = Line3d.create(new Point3d(evalLinear(eqX, start), evalLinear(eqY, start), evalLinear(eqZ, start)), new Point3d(evalLinear(eqX, end), evalLinear(eqY, end), evalLinear(eqZ, end)));

			// define local coordinates
			var axis = InfraCurveFactory.SofGeoCoordinateSystem;
			line.setLocalZ(new Vector3d(axis.BasisZ.X, axis.BasisZ.Y, axis.BasisZ.Z));

			// project start and end to curve
			line = Line3d.create(projectToCurve(start), projectToCurve(end));
			line.setLocalZ(new Vector3d(axis.BasisZ.X, axis.BasisZ.Y, axis.BasisZ.Z));

			return line;


			StationPoint evalStation(double st) {
				var pt = new Xform();
				curve.eval(st, pt);
				return new StationPoint {
					S = st,
					Pt = pt.origin()
				};
			}


			// Uses the curve tangent at the station as the reference axis for mapping onto the
			// line; it logs a warning and returns null when the mapping fails.
			Point3d projectToCurve(double s) {
				var trf = InfraCurveFactory.getDerivativesAtStation(curve, s, false);
				var refAxis = trf?.BasisX.Normalize();
				var refAxisDir = refAxis == null ? null : new Vector3d(refAxis.X, refAxis.Y, refAxis.Z);
				var eval = Curve3d.EvaluationMode.eNormalized;
				var pt = InfraCurveFactory.mapToReferenceAxis(line, curve, s, refAxisDir, eval);
				if(pt == null) {
					Application.Instance.logWarning($"Cannot map station to refeence axis {s}");
					return null;
				}

				var x = new Xform();
				line.eval((double)pt, x, eval);
				return x.origin();
			}

		}


		/// <summary>
		/// Builds the normal equations for value = c0 + c1 * s with every sum doubled; the doubling
		/// cancels in the ratios. It then solves them by Cramer's rule.
		/// </summary>
		static double[] LinearLeastSquaresRegresion(List<StationPoint> points, int idx)
		{
			double fa0(StationPoint pt)
			{
				return 2.0;
			}
			double fa1(StationPoint pt)
			{
				return 2.0 * pt.S;
			}

			double fb0(StationPoint pt)
			{
				return 2.0 * pt.S;
			}
			double fb1(StationPoint pt)
			{
				return 2.0 * pt.S * pt.S;
			}


			double fc0(StationPoint pt)
			{
				return 2.0 * valueAt(pt.Pt, idx);
			}
			double fc1(StationPoint pt)
			{
				return 2.0 * pt.S * valueAt(pt.Pt, idx);
			}


			var l_a0a0 = 0.0;
			var l_a0a1 = 0.0;
			var l_a1a0 = 0.0;
			var l_a1a1 = 0.0;
			var l_y0 = 0.0;
			var l_y1 = 0.0;

			foreach(var pt in points) {
				l_a0a0 += fa0(pt);
				l_a0a1 += fa1(pt);

				l_a1a0 += fb0(pt);
				l_a1a1 += fb1(pt);

				l_y0 += fc0(pt);
				l_y1 += fc1(pt);
			}

			var d = l_a0a0 * l_a1a1 - l_a1a0 * l_a0a1;
			var d0 = l_y0 * l_a1a1 - l_a1a0 * l_y1;
			var d1 = l_a0a0 * l_y1 - l_y0 * l_a0a1;

			// The determinant is zero when fewer than two distinct stations exist. Example: (s=0,
			// v=1) and (s=1, v=3) give d=4, d0=4, d1=8, which yields c0=1 and c1=2.
			if(Math.isEqual(d, 0, 1e-08)) {
				Application.Instance.logError($"Least squares Refresion: Detertminant of parametric equation is 0 for component {idx}");
				return null;
			}

			var x = d0 / d;
			var y = d1 / d;
			return new double[]{ x, y };
		}

		/// <summary>
		/// eq(0) => c0
		/// eq(1) => c1
		/// returns: c0 + c1 * s
		/// </summary>
		internal static double evalLinear(double[] eq, double s)
		{
			// With eq {1, 2} and s=3 this returns 1 + 2*3 = 7.
			return eq[0] + eq[1] * s;
		}
	}
}
