using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Geometry;
using BrareRio.Revit.Geometry;
using BrareRio.Utils;

namespace BrareRio.Revit.Infra {
	/// <summary>
	/// math utilities with revit objects
	/// </summary>
	public static partial class InfraMath {

		/// <summary>
		/// Simplifies a list of points, keeping those that deviate more than the tolerance
		/// </summary>
		public static IList<XYZ> SimplifyInterpolation(IList<XYZ> points, double tol)
		{
			return SimplifyInterpolation(points, (items, i) => items[i], tol);
		}

		/// <summary>
		/// Simplifies a list of points, keeping those that deviate more than the tolerance
		/// </summary>
		public static IList<T> SimplifyInterpolation<T>(IList<T> items, Func<IList<T>, int, XYZ> Get, double tol)
		{
			if(items == null || items.Count < 3)
				return items;

			// Index 0 and the original last index are always kept, even if the trailing points are
			// dropped below.
			var lastPoint = items.Count - 1;
			var pointIndexsToKeep = new List<int>() { 0, lastPoint };

			// Skips trailing points that coincide with the first, so a closed loop does not give a
			// zero-length base segment.
			while(lastPoint > 0 && Get(items, 0).IsAlmostEqualTo(Get(items, lastPoint), tol)) { lastPoint--; }
			if(!pointIndexsToKeep.Contains(lastPoint)) { pointIndexsToKeep.Add(lastPoint); }
			Reduct(items, Get, 0, lastPoint, tol, ref pointIndexsToKeep);

			var points = new List<T>();
			pointIndexsToKeep.Sort();
			foreach(int item in pointIndexsToKeep) {
				points.Add(items[item]);
			}

			return points;
		}

		private static void Reduct<T>(IList<T> items, Func<IList<T>, int, XYZ> Get, int firstPoint, int lastPoint, double tol, ref List<int> pointIndexsToKeep)
		{
			while(true) {
				double maxDistance = 0;
				int indexFarthest = 0;

				// lastPoint itself is excluded; firstPoint is included but lies at distance 0.
				for(int index = firstPoint; index < lastPoint; index++) {
					double distance = DistanceToLine(Get(items, firstPoint), Get(items, lastPoint), Get(items, index));
					if(distance > maxDistance) {
						indexFarthest = index;
						maxDistance = distance;
					}
				}

				// Index 0 can never be a split point, so a farthest point found there ends the
				// search.
				if(maxDistance > tol && indexFarthest != 0) {
					//Add the largest point that exceeds the tolerance
					pointIndexsToKeep.Add(indexFarthest);

					// Left half is handled recursively, right half by the loop, keeping recursion
					// depth to one side only.
					Reduct(items, Get, firstPoint, indexFarthest, tol, ref pointIndexsToKeep);
					firstPoint = indexFarthest;
					continue;
				} else {
					return;
				}
			}
		}

		/// <summary>
		/// Distance to the segment, not the infinite line: projections beyond either end measure to
		/// that end point.
		/// </summary>
		private static double DistanceToLine(XYZ pt0, XYZ pt1, XYZ pt)
		{
			var v = pt1 - pt0;
			var length = v.GetLength();
			var interval = Interval.create(0, length);
			v = v.Normalize();

			var val = (pt - pt0).DotProduct(v);
			var ptLn = val * v + pt0;
			// check if intersection point is on the start or end point of the line
			if(interval.contains(val))
				return pt.DistanceTo(ptLn);
			else if(BrareRio.Utils.Math.isLess(val, 0))
				return pt.DistanceTo(pt0);
			else
				return pt.DistanceTo(pt1);
		}
	}
}
