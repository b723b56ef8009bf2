using System;
using System.Collections.Generic;
using System.Linq;
using BrareRio.DBUtils;
using BrareRio.Geometry;
using BrareRio.Revit.Geometry;
using Autodesk.Revit.DB;
using brarerio.model.bridge;
using brarerio.model.geometry;
using BrareRio.Revit;
using System.Xml.Serialization;
using static BrareRio.Utils.Math;
using Point3d = BrareRio.Geometry.Point3d;

namespace BrareRio.Revit.Infra
{
   public static partial class InfraCurveFactory
   {
      #region ctiitcal point strategy
      public static List<Tuple<double, XYZ, XYZ>> defineCriticalPoints(ComposedVariable vardata, BrareRio.Geometry.Interval intrvl, double tol = c_eps,
                                                        double maxDist = 0.1, int minSeg = c_npoints_approx)
      {
         // define equidistant divisions
         var smin = intrvl.minVal();
         var diff0 = intrvl.length();
         // Step count is the larger of minSeg and the count needed to keep steps within maxDist,
         // so a short interval still gets minSeg samples. Example: length 1.0, maxDist 0.1, minSeg
         // 20 gives n = 20 and diff = 0.05.
         var n = Math.Max(minSeg, (int) Math.Ceiling(diff0 / maxDist));
         var diff = diff0 / n;

         var stations = new List<double>();
         // Only n stations are generated, from smin up to smax - diff; smax itself is added
         // separately after the loop as the end point.
         for (int i = 0; i < n; ++i)
            stations.Add(smin + diff * i);

         var crit = new List<Tuple<double, XYZ, XYZ>>();
         Func<double, XYZ> funcpt = (x) =>
         {
            var y = vardata.Evaluate(x);
            return new XYZ(x, y, 0);
         };
         Func<double, double> funcy = x =>
         {
            return vardata.Evaluate(x);
         };
         Func<double, XYZ> funcd = (x) =>
         {
            // Directions are built from the step diff and the difference quotient, so the X
            // component is always positive and only the sign of Y can flip between neighbours.
            var der = derivateForward(funcy, x, diff);
            return new XYZ(diff, der, 0).Normalize();
         };
         Func<double, XYZ> funcd2 = (x) =>
         {
            // Second derivative vector is treated like a direction so that a change in its sign,
            // meaning a change of concavity, also marks a critical point.
            var der2 = secondDerivative(funcy, x, diff);
            return new XYZ(diff, der2, 0).Normalize();
         };
         var xyz = funcd(smin);
         // start is always a critical point
         crit.Add(Tuple.Create(smin, funcpt(smin), xyz));
         // Each station is compared with the previous one; a critical point is kept at the later
         // station of the pair where a sign changes.
         for (int i = 1; i < stations.Count; ++i)
         {
            var s = stations[i];
            var s2 = stations[i -1];
            var d = funcd(s);
            var d2 = funcd(s2);
            var dd = funcd2(s);
            var dd2 = funcd2(s2);

            // if any direction change we have a critical point
            if (!((double)Math.Sign(d.X)).isEqual(Math.Sign(d2.X)) || !((double)Math.Sign(d.Y)).isEqual(Math.Sign(d2.Y)) ||
                !((double)Math.Sign(dd.X)).isEqual(Math.Sign(dd2.X)) || !((double)Math.Sign(dd.Y)).isEqual(Math.Sign(dd2.Y)))
               crit.Add(Tuple.Create(s, funcpt(s), d));
         }
         // end is always a critical point
         var smax = intrvl.maxVal();
         // A backward difference is used at smax so the evaluation stays inside the interval
         // instead of stepping past its end.
         var endderivation = new XYZ(diff, derivateBackward(funcy, smax, diff), 0).Normalize();
         crit.Add(Tuple.Create(smax, funcpt(smax), endderivation));
         return crit;
      }
      #endregion

      #region interpolation point set strategy
      public static List<Tuple<double, XYZ, XYZ>> defineInterpolationPoints(ComposedVariable vardata, BrareRio.Geometry.Interval intrvl, double tol = 0.1,
                                                                            bool considerDirections = true, int maxiter = 5)
      {
         // The sampling step scales with the interval length but is never below 0.1. The tol
         // argument is passed on, while the step and minimum segment count do not come from this
         // method's parameters.
         var crit = defineCriticalPoints(vardata, intrvl, tol, Math.Max(intrvl.length() * c_inaccuracyTolerance, 0.1), c_npoints_approx);
         if (crit == null)
            return null;

         Func<double, Point3d> toPoint = (s) => new Point3d(s, vardata.Evaluate(s), 0);
         Func<double, XYZ> toXY = (s) =>
            {
               var pt = toPoint(s);
               return new XYZ(pt.x(), pt.y(), pt.z());
            };
         Func<double, double> eval = (s) => vardata.Evaluate(s);
         // Checks the segment from crit[i-1] to crit[i] against the current fitted curve. It
         // returns false after inserting a point into crit, so the caller knows the list changed
         // and another pass is needed; it returns true when nothing was inserted.
         Func<int, double, Curve3d, bool> shiftpoint = (i, adf, curve) =>
         {
            var pt2 = toPoint(crit[i].Item1);
            var pt1 = toPoint(crit[i - 1].Item1);
            var angle1 = crit[i -1].Item3;
            var angle2 = crit[i].Item3;
            var segmentori = new XYZ(pt1.x(), pt1.y(), pt1.z());
            var segmenttar = new XYZ(pt2.x(), pt2.y(), pt2.z());
            // Only the part of the fitted curve between the two segment ends is measured, so the
            // midpoint test below works on that span alone.
            var particularcur = curve.fromToParameter(pt1.param(), pt2.param()) as BrareRio.Geometry.PolyCurve3d;
            var maxdist = 0d;
            var maxcrit = -1;
            for (int j = 0; j < crit.Count; ++j)
            {
               // Both segment ends are skipped, because their distance to their own chord is
               // always zero.
               if (j != i && j != i-1)
               {
                  var middlepoint = toPoint(crit[j].Item1);
                  var crtpt = new XYZ(middlepoint.x(), middlepoint.y(), middlepoint.z());
                  var refp = GeomFunc.project(segmentori, segmenttar, crtpt);
                  var dist = refp.DistanceTo(crtpt);
                  // try to equilibrate in the middle
                  if (dist > adf)
                  {
                     var len = particularcur.length();
                     var half = len * 0.5;
                     var hpt = particularcur.at(half);
                     var xyz = new XYZ(hpt.x(), hpt.y(), hpt.z());
                     var hpt2 = particularcur.at((half - 0.0001).abs());
                     var xyz2 = new XYZ(hpt2.x(), hpt2.y(), hpt2.z());
                     // Compares the curve midpoint with a point just before it, 0.0001 back along
                     // the curve, to judge on which side of the mid-length the deviating point
                     // lies.
                     var nextlength = ((xyz - refp).GetLength() - (crtpt - refp).GetLength()).abs();
                     var prevlength = ((xyz2 - refp).GetLength() - (crtpt -refp).GetLength()).abs();
                     var distance = xyz.DistanceTo(refp);
                     // Dividing by at least 1.0 stops short segments from inflating the normalized
                     // distances.
                     var maxdistance = Math.Max(len, 1.0);
                     var normalized = distance/maxdistance;
                     var prevnormalized = xyz2.DistanceTo(refp) / maxdistance;
                     // try to equilibrate curvature as well since distance by point is a better indicator or disposition within a rectilinear segment
                     if (normalized > prevnormalized && nextlength.normalize(-0.3, 0.3) > prevlength.normalize(-0.3, 0.3) &&
                         dist - adf > maxdist)
                     {
                        // Only the point that exceeds the allowed deviation adf by the most is
                        // kept as the candidate.
                        maxdist = dist - adf;
                        maxcrit = j;
                     }
                  }
               }
            }
            // first check for max error and try to reduce it
            if (maxcrit >= 0)
            {
               var pth = toPoint(crit[maxcrit].Item1);
               var deriv = eval(pth.param()).abs();
               // The second derivative is sampled with a step of a fifth of the excess deviation.
               var halfdst = maxdist * 0.2;
               // test that reducing the error using a mid point is actually ok
               if (!Math.Max(deriv , 0.01).isGreaterOrEqual(secondDerivative(eval, pth.param(), halfdst) / halfdst))
               {
                  // This duplicates an existing critical point at position i. The sort and group
                  // after the pass remove the duplicate, so the net change is only the reordering
                  // of the list.
                  crit.Insert(i, crit[maxcrit]);
                  return false;
               }
            }
            // A chord that needs crit[i-2] only exists from the third point on, hence i > 1.
            if (i > 1)
            {
               var from1 = toPoint(crit[i - 2].Item1);
               var segmentori2 = new XYZ(from1.x(), from1.y(), from1.z());
               var refp = GeomFunc.project(segmentori, segmenttar, segmentori2);
               var dist = refp.DistanceTo(segmentori2);
               // if first two points are both closely line aligned then allow a midpoint to improve curvature in case one of them joins a curved segment
               if (dist <= adf)
               {
                  // Three nearly collinear points get a midpoint between the first two, carrying
                  // the direction of crit[i-2], so the fit can bend where a straight run meets a
                  // curve.
                  crit.Insert(i-1,
                        Tuple.Create(crit[i - 1].Item1.avg(crit[i - 2].Item1),
                                    toXY(crit[i - 1].Item1.avg(crit[i - 2].Item1)), crit[i - 2].Item3));
                  return false;
               }
            }
            if (i + 1 < crit.Count)
            {
               var to1 = toPoint(crit[i + 1].Item1);
               var segmentori2 = new XYZ(to1.x(), to1.y(), to1.z());
               var refp = GeomFunc.project(segmentori, segmenttar, segmentori2);
               var dist = refp.DistanceTo(segmentori2);
               if (dist <= adf)
               {
                  // Same midpoint rule when crit[i+1] lines up with the current segment; the
                  // inserted point carries the direction of crit[i-1].
                  crit.Insert(i, Tuple.Create(crit[i].Item1.avg(crit[i - 1].Item1), toXY(crit[i].Item1.avg(crit[i - 1].Item1)), crit[i -1].Item3));
                  return false;
               }
            }
            return true;
         };
         // Stations that differ by less than c_rad_eps are treated as equal when duplicates are
         // merged.
         var doublecomp = new Revit.ExtensionMethods.DoubleEqualityComparer(c_rad_eps);

         // since the midpoints insertions are not final we need to iterate
         var final = false;
         // The loop stops after maxiter passes even if points are still being added, so the result
         // may not be final.
         for(int n = 0; !final && n < maxiter; ++n)
         {
            // amount of points in interpolation will only increase if final is false
            final = true;
            // The curve is refitted every pass, because the previous pass may have inserted
            // points.
            var alignment = considerDirections ?
                            Geometry.CurveFactory.createSofCurveByInterpolation(crit.Select(_ => _.Item2).ToList() ,
                                                                                crit.Select(_ => _.Item3).ToList()) :
                            Geometry.CurveFactory.createSofCurveByInterpolation(crit.Select(_ => _.Item2).ToList()) ;

            #region loop distance constraint between consecutive points
            // The size is taken once, so points inserted during this pass are not checked again
            // until the next pass. Because an insert shifts the indices, later checks in the same
            // pass see shifted neighbours.
            var size = crit.Count;
            for (int i = 1; i < size; ++i)
            {
               // a midpoint will increase size
               final &= shiftpoint(i, 0.5, alignment);
            }
            // sort them to overcome inserts and use doublecomparer to overcome epsilon precision
            // the remaining ones are fine
            crit = crit.OrderBy(_ => _.Item1).GroupBy(_ => _.Item1, doublecomp).Select(_ => _.First()).ToList();
            #endregion
         }

         return crit;
      }
      #endregion

      #region stations
      public static List<double> getStastions(PlanView hdata)
      {
         var stations = new List<double>();
         // The first entry is the start station, followed by the running sum of curve lengths, so
         // n curves give n + 1 stations. Example: start 100 with lengths 20 and 30 gives 100, 120,
         // 150.
         stations.Add(hdata.station + 0);
         var current = hdata.station + 0;
         hdata.curves.ForEach((it) =>
         {
            current += it.length;
            stations.Add(current);
         });
         return stations;
      }

      /// <summary>
      /// Computes relevant points in curve (a data unit by definition)
      /// </summary>
      /// <param name="pdata"></param>
      /// <param name="geometry"></param>
      /// <param name="station"></param>
      /// <returns>points at curve (revit coordinate system)</returns>
      public static List<PointInCurve> getPointsAtStastions(List<Placement> pdata, brarerio.model.geometry.PolyCurve geometry, double station)
      {
         var curve = computeSofGeoCurve(geometry, station);
         if (curve == null)
            return null;

         // since curve is a parameter curve will belong to [0,1] so.. take into account the stations
         return getPointsAtStastions(curve, pdata.Select(_ => _.station).OrderBy(_ => _).Select(_ => _ - 0));
      }

      /// <summary>
      /// Compute relevant points given placement data and the source axis (plan and vertical) data
      /// </summary>
      /// <param name="pdata"></param>
      /// <param name="hdata"></param>
      /// <param name="vdata"></param>
      /// <param name="geometry"></param>
      /// <returns></returns>
      public static List<PointInCurve> getPointsAtStastions(List<Placement> pdata, PlanView hdata, ElevationView vdata, brarerio.model.geometry.PolyCurve geometry)
      {
         // Plan and elevation data are preferred when alignment data is present; otherwise the
         // method falls back to the stored geometry, using the plan start station or 0.
         if (hasAlignmentData(hdata))
         {
            return getPointsAtStastions(pdata, hdata, vdata);
         }
         // since curve is a parameter curve will belong to [0,1] so.. take into account the stations
         return getPointsAtStastions(pdata, geometry, hdata == null ? 0 : hdata.station);
      }

      public static List<PointInCurve> getPointsAtStastions(List<Placement> pdata, Curve3d curve)
      {
         if (curve == null)
            return null;
         // since curve is a parameter curve will belong to [0,1] so.. take into account the stations
         return getPointsAtStastions(curve, pdata.Select(_ => _.station).OrderBy(_ => _).Select(_ => _ - 0));
      }



      public static List<PointInCurve> getPointsAtStastions(PlanView hdata, ElevationView vdata = null)
      {
         var curve = computeSofGeoCurve(hdata, vdata);
         if (curve == null)
            return null;
         return getPointsAtStastions(curve, getStastions(hdata));
      }
      #endregion

      #region vertical points

      public static List<PointInCurve> getPointsAtVerticalStastions(PlanView hdata, ElevationView vdata)
      {
         var curve = computeSofGeoCurve(hdata, vdata);
         if (curve == null)
            return null;
         // The vertical points give the stations at which the combined plan and elevation curve is
         // sampled.
         return getPointsAtStastions(curve, vdata.points.Select(_ => _.station).OrderBy(_ => _));
      }


      /// <summary>
      /// Compute relevant vertical points given the vertical station at start of the curve
      /// </summary>
      /// <param name="vdata"></param>
      /// <param name="stationAtStart"></param>
      /// <returns></returns>
      public static List<PointInCurve> getPointsAtStastions(ElevationView vdata, double stationAtStart = 0)
      {
         var curve = computeSofGeoCurve(vdata, stationAtStart, true);
         if (curve == null)
            return null;

         var ret = new List<PointInCurve>();
         // A station is skipped when the curve cannot be evaluated there, so the result may have
         // fewer entries than vdata.points.
         foreach (var param in vdata.points.Select(_ => _.station).OrderBy(_ => _))
         {
            var pt = new Point3d();
            var vector = new Vector3d();
            if (curve.eval(param, pt, vector))
               ret.Add(new PointInCurve()
            {
               Station = param,
               Point = new XYZ(pt.x(), pt.z(), pt.y()),
               Tangent = new XYZ(vector.x(), vector.z(), vector.y())
            });
         }
         return ret;
      }

      /// <summary>
      /// Compute relevant vertical points given placement data and vertical variable
      /// </summary>
      /// <param name="vdata"></param>
      /// <returns></returns>
      public static List<PointInCurve> getPointsAtStastions(Variable vdata, double yscale = 1)
      {
         if (vdata == null)
            return null;

         var ret = new List<PointInCurve>();
         foreach (var param in vdata.points.OrderBy(s => s.station))
         {
            var pt = new Point3d(param.station, param.value * yscale, 0);
            // Inclinations within c_eps of zero, or missing, give an empty tangent, which keeps 1 /
            // inclination from dividing by zero.
            var vector = param.inclination.HasValue && param.inclination.Value.abs().isGreater(c_eps) ?
                           new Vector3d(1.0, 1.0 / param.inclination.Value, 0) : new Vector3d();

            ret.Add(new PointInCurve()
            {
               Station = param.station,
               Point = new XYZ(pt.x(), pt.y(), pt.z()),
               Tangent = new XYZ(vector.x(), vector.y(), vector.z())
            });
         }
         return ret;
      }
      #endregion


      /// <summary>
      /// Compute relevant points in plan including/excluding vertical alignment data
      /// </summary>
      /// <param name="pdata"></param>
      /// <param name="hdata"></param>
      /// <param name="vdata"></param>
      /// <returns></returns>
      public static List<PointInCurve> getPointsAtStastions(List<Placement> pdata, PlanView hdata, ElevationView vdata = null)
      {
         var curve = computeSofGeoCurve(hdata, vdata);
         if (curve == null)
            return null;
         return getPointsAtStastions(curve, pdata.Select(_ => _.station).OrderBy(_ => _));
      }

      /// <summary>
      /// Computes relevant points in plan curve given its offset V and U data points and structural plan and elevation data
      /// </summary>
      /// <param name="offsetU"></param>
      /// <param name="offsetV"></param>
      /// <param name="hdata"></param>
      /// <param name="vdata"></param>
      /// <returns></returns>
      public static List<PointInCurve> getPointsAtStastions(Variable offsetU, Variable offsetV, PlanView hdata, ElevationView vdata = null)
      {
         var curve = computeSofDependentCurve(hdata, vdata, offsetU, offsetV);
         if (curve == null)
            return null;
         // Sampling follows the stations of offsetU only; the stations of offsetV are not used as
         // sample points.
         return getPointsAtStastions(curve, offsetU.points.Select(_ => _.station).OrderBy(_ => _));
      }

      /// <summary>
      /// Computes relevant points in plan curve given variable data points and structural plan and elevation data
      /// </summary>
      /// <param name="variable"></param>
      /// <param name="hdata"></param>
      /// <param name="vdata"></param>
      /// <returns></returns>
      public static List<PointInCurve> getPointsAtStastions(Variable variable, PlanView hdata, ElevationView vdata = null)
      {
         var curve = computeSofGeoCurve(hdata, vdata);
         if (curve == null)
            return null;
         return getPointsAtStastions(curve, variable.points.Select(_ => _.station).OrderBy(_ => _));
      }

      /// <summary>
      /// Computes relevant points in plan curve given variable data points and structural plan and elevation data
      /// </summary>
      /// <param name="variable"></param>
      /// <param name="hdata"></param>
      /// <param name="vdata"></param>
      /// <returns></returns>
      public static List<PointInCurve> getPointsAtStastionsVertical(Variable variable, PlanView hdata, ElevationView vdata)
      {
         var curve = computeSofGeoCurve(hdata, vdata);
         if (curve == null)
            return null;
         var pts = getPointsAtStastions(variable, hdata, vdata);
         // An empty sample list gives null rather than an empty list.
         if (!pts.Any())
            return null;
         // Each point is projected to a station and elevation profile: X becomes the station, Y
         // the height, and Z is 0.
         pts.ForEach(_ => _.Point = new XYZ(_.Station, _.Point.Z, 0));
         return pts;
      }

      #region private
      internal static List<PointInCurve> getPointsAtStastions(Curve3d curve, IEnumerable<double> parameters)
      {
         var ret = new List<PointInCurve>();
         foreach (var param in parameters)
         {
            var pt = new Point3d();
            var vector = new Vector3d();
            if (curve.eval(param, pt, vector))
               ret.Add(new PointInCurve()
                       {
                           Station = param,
                           Point = new XYZ(pt.x(), pt.y(), pt.z()),
                           Tangent = new XYZ(vector.x(), vector.y(), vector.z())
                       });
         }
         return ret;
      }
      #endregion

      #region derivatives
      /// <summary>
      /// Get transformation at stations as first derivative
      /// </summary>
      /// <param name="curve">base parameter curve</param>
      /// <param name="parameters">stations to compute transformations</param>
      /// <param name="vertical">if true 
      /// will map normal, corresponding to revit XProj, as R=cross(denormalized derivatives,XProj)</param>
      /// <returns></returns>
      public static List<Transform> getDerivativesAtStations(Curve3d curve, IEnumerable<double> parameters, bool vertical = false)
      {
         var ret = new List<Transform>();
         foreach (var param in parameters)
         {
            var frame = new Xform();
            if (curve.eval(param, frame))
            {
               var t = toRvtTransform(frame);
               var n = CoordinateSystem.BasisZ;
               // For vertical frames the local Z axis is rotated onto global Z, unless the two are
               // already parallel within c_rad_eps, so the frame stands upright.
               if(vertical && !GeometryHelper.isParallel(t.BasisZ, n, c_rad_eps))
               {
                  var rot = GeomFunc.matchTransformation(t.BasisZ, n, t.Origin);
                  t = rot.Multiply(t);
               }
               ret.Add(t);
            }
         }
         return ret;
      }

      /// <summary>
      /// Get transformation at stations as first derivative
      /// </summary>
      /// <param name="curve">base parameter curve</param>
      /// <param name="parameter">stations to compute transformation</param>
      /// <param name="vertical">if true 
      /// will map normal, corresponding to revit XProj, as R=cross(denormalized derivatives,XProj)</param>
      /// <returns></returns>
      public static Transform getDerivativesAtStation(this Curve3d curve, double parameter, bool vertical = false)
      {
         var frame = new Xform();
         
         // When the curve cannot be evaluated at the parameter the result is null.
         if (!curve.eval(parameter, frame))
            return null;
         
         var t = toRvtTransform(frame);
         var n = CoordinateSystem.BasisZ;
         if (vertical && !GeometryHelper.isParallel(t.BasisZ, n, c_rad_eps))
         {
            var rot = GeomFunc.matchTransformation(t.BasisZ, n, t.Origin);
            t = rot.Multiply(t);
         }
         return t;
      }
      #endregion

      #region utils
      internal static IGeoCurve toGeoCurve(this Curve3d algnmt, bool createByInterpolation = true,
                                           double tol = c_eps, double approxTol = c_appx, bool considerStations = false)
      {
         if (algnmt == null)
            return null;

         Func<Curve3d, IGeoCurve> convert = (scurve) =>
         {
            var crvgeo = createByInterpolation ? convertByInterpolation(scurve, tol, approxTol, considerStations) : CurveFactory.toGeoCurve(scurve);
            if (crvgeo == null)
            {
               // When conversion fails, a polyline through the curve's polygonal points is used
               // instead, after Revit's tolerance preprocessing and removal of collinear points.
               Application.Instance.logWarning("Cannot Create NurbsCurve from Alignment Data");
               var pts = scurve.getPolygonalApproximation(tol).Select(pt => new XYZ(pt.x(), pt.y(), pt.z())).ToList();
               pts = GeomFunc.removeCollinerarPoints(GeomFunc.preprocessAccordingRevitCurveTolerance(pts, tol), tol);

               crvgeo = Geometry.PolyCurve.create(pts);
            }

            return crvgeo;
         };

         IGeoCurve ret;
         if (algnmt is BrareRio.Geometry.PolyCurve3d)
         {
            var crvs = Geometry.CurveByParts.create();
            var poly = (BrareRio.Geometry.PolyCurve3d)algnmt;
            for (int i = 0; i < poly.size(); ++i)
               using (var c = poly.at(i).duplicate())
               {
                  var curve = convert(c);
                  if(curve != null)
                     crvs.append(curve);
               }
            ret = crvs.Count > 0 ? crvs : null;
         }
         else
            ret = convert(algnmt);

         if (ret != null)
         {
            var rvtcrv = ret as RvtCurve;
            // A Revit curve at or above the maximum dimension is split at its parameter midpoint
            // into two bounded halves.
            if(rvtcrv != null && rvtcrv.length().isGreaterOrEqual(GeomFunc.MaxDimension))
            {
               Application.Instance.logWarning("Axis is not within Revit max dimension limit. It will be trimed.");
               var crvs = Geometry.PolyCurve.create();
               crvs.append(ret.createBound(0, 0.5));
               crvs.append(ret.createBound(0.5,1.0));
               ret = crvs;
            }
         }
         return ret;
      }

      static IGeoCurve convertByInterpolation(Curve3d algnmt, double tol = c_eps, double approxTol = c_appx, bool considerStations = false)
      {
         // we will use different strategy
         var approx = algnmt.getPolygonalApproximation(approxTol);
         var pts = approx.Select(pt => new XYZ(pt.x(), pt.y(), pt.z())).ToList();
         // Points that are too close for Revit's curve tolerance are merged first; fewer than two
         // points left means there is no curve to fit.
         pts = GeomFunc.preprocessAccordingRevitCurveTolerance(pts, tol);
         if (pts.Count < 2)
            return null;
         // Each kept point is mapped back to its parameter on the source curve so the tangents,
         // and optionally the station parameters, line up with the points.
         var dimpts = pts.Select((pt) => algnmt.getParamAtPoint(new Point3d(pt.X, pt.Y, pt.Z))).ToList();
         var derivatives = dimpts.Select(_ => algnmt.getFirstDerivAtParam(_)).Select(pt => new XYZ(pt.x(), pt.y(), pt.z())).ToList();
         var curve = CurveFactory.createByInterpolation(pts, derivatives, considerStations ? dimpts : null);
         if (curve == null)
            return null;
         return RvtCurve.create(curve);
      }

      /// <summary>
      /// Computes local coordinate system given placement data and geometry data to ensure correct parameterization
      /// </summary>
      /// <param name="placement"></param>
      /// <param name="geometry"></param>
      /// <returns>local coordinate system to embed placement in geometry coordinate system</returns>
      public static Transform getPlacementCoordinateSystem(Placement placement, AxisGeometry geometry)
      {
         var curve = computeSofGeoCurve(geometry);
         return getPlacementCoordinateSystem(curve, placement);
      }
      #endregion
   }
}
