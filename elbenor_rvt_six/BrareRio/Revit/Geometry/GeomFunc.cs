using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.DBUtils;
using BrareRio.Geometry;

namespace BrareRio.Revit.Geometry
{
    public static partial class GeomFunc
    {
        #region Points and curves
        /// <summary>
        /// Drops each point that lies within tol of the last point kept, so the first point always
        /// stays and the last may go.
        /// </summary>
        public static List<XYZ> preprocessAccordingRevitCurveTolerance(this List<XYZ> pts, double tol)
        {
            var res = new List<XYZ>();
            foreach (var pt in pts)
            {
                if (!res.Any() || !res.Last().IsAlmostEqualTo(pt, tol))
                {
                    res.Add(pt);
                }
            }
            return res;
        }

        /// <summary>
        /// Drops each inner point that lies within tol of the line from the last point kept to the
        /// next point; the first and last points stay.
        /// </summary>
        public static List<XYZ> removeCollinerarPoints(List<XYZ> pts, double tol)
        {
            if (pts.Count < 3)
            {
                return new List<XYZ>(pts);
            }
            var res = new List<XYZ>() { pts.First() };
            for (int i = 1; i < pts.Count - 1; ++i)
            {
                var dir = (pts[i + 1] - res.Last()).Normalize();
                if ((pts[i] - res.Last()).CrossProduct(dir).GetLength() > tol || dir.IsZeroLength())
                {
                    res.Add(pts[i]);
                }
            }
            res.Add(pts.Last());
            return res;
        }

        /// <summary>
        /// Lines from each point to the next; closed adds the line back to the first point.
        /// </summary>
        public static List<Curve> xyzSet2curveSet(IList<XYZ> pts, bool closed = false)
        {
            return CurveGeometryHelper.toCurveSet(pts, closed);
        }

        /// <summary>
        /// Every point lies within tol of the line through the first and the last point.
        /// </summary>
        public static bool isAlmostLine(this List<XYZ> pts, double tol)
        {
            if (pts.Count < 2 || pts.First().IsAlmostEqualTo(pts.Last(), tol))
            {
                return false;
            }
            var dir = (pts.Last() - pts.First()).Normalize();
            return pts.All(pt => (pt - pts.First()).CrossProduct(dir).GetLength() <= tol);
        }

        /// <summary>
        /// Every point lies within tol of the arc from the first through the middle to the last
        /// point.
        /// </summary>
        public static bool isAlmostArc(this List<XYZ> pts, double tol)
        {
            if (pts.Count < 3 || pts.isAlmostLine(tol) || pts.First().IsAlmostEqualTo(pts.Last(), tol))
            {
                return false;
            }
            var arc = Arc.Create(pts.First(), pts.Last(), pts[pts.Count / 2]);
            return pts.All(pt => arc.Distance(pt) <= tol);
        }

        /// <summary>
        /// Points closer than tol are merged. A run that is straight or circular within precision
        /// gives a line or an arc, any other a spline through the points (closed when periodic).
        /// Null for fewer than two points.
        /// </summary>
        public static Curve approximateCurve(this List<XYZ> points, double tol, bool periodic, double precision)
        {
            var pts = points.preprocessAccordingRevitCurveTolerance(tol);
            if (pts.Count < 2)
            {
                return null;
            }
            if (!periodic && (pts.Count == 2 || pts.isAlmostLine(precision)))
            {
                return Line.CreateBound(pts.First(), pts.Last());
            }
            if (!periodic && pts.isAlmostArc(precision))
            {
                return Arc.Create(pts.First(), pts.Last(), pts[pts.Count / 2]);
            }
            return HermiteSpline.Create(pts, periodic);
        }

        public static Curve toCurve(IGeoCurve curve, double tol, bool periodic, double precision)
        {
            return curve.tessellate().ToList().approximateCurve(tol, periodic, precision);
        }

        public static CurveLoop toCurveLoop(IGeoCurve curve)
        {
            return curve.toCurveLoop();
        }

        /// <summary>
        /// Length of the chord polyline through nSteps + 1 points evenly spaced in normalized
        /// parameter from p0 to p1.
        /// </summary>
        public static double computeDistanceInCurve(Curve cv, double p0, double p1, int nSteps)
        {
            return chordLength(p => cv.Evaluate(p, true), p0, p1, nSteps);
        }

        public static double computeDistanceInCurve(IGeoCurve cv, double p0, double p1, int nSteps)
        {
            return chordLength(cv.evaluate, p0, p1, nSteps);
        }

        private static double chordLength(Func<double, XYZ> eval, double p0, double p1, int nSteps)
        {
            double res = 0;
            var prev = eval(p0);
            for (int i = 1; i <= nSteps; ++i)
            {
                var pt = eval(p0 + (p1 - p0) * i / nSteps);
                res += prev.DistanceTo(pt);
                prev = pt;
            }
            return res;
        }

        /// <summary>
        /// The normalized parameter in [p0, p1] at which the length along the curve from p0 is
        /// dist, found by bisection to tol.
        /// </summary>
        public static double getParameterAtDistance(Curve cv, double dist, double p0, double p1, double tol)
        {
            if (dist <= 0)
            {
                return p0;
            }
            if (dist >= computeDistanceInCurve(cv, p0, p1, 100))
            {
                return p1;
            }
            double a = p0, b = p1;
            while (b - a > tol)
            {
                var m = 0.5 * (a + b);
                if (computeDistanceInCurve(cv, p0, m, 100) < dist)
                {
                    a = m;
                }
                else
                {
                    b = m;
                }
            }
            return 0.5 * (a + b);
        }

        /// <summary>
        /// Points along the curve by the rule's layout: Fixed gives both ends, FixedNumber that
        /// many points evenly spaced, FixedDistance a point every Distance from the start (the end
        /// too with BorderItems), MaximumSpacing and MinimumSpacing the fewest and the most even
        /// gaps no longer and no shorter than Distance, both ends included.
        /// </summary>
        public static List<XYZ> getCurvePoints(IGeoCurve curve, DistributionRule rule)
        {
            var len = curve.length();
            var dists = new List<double>();
            switch (rule.LayoutRule)
            {
                case SpacingRuleLayout.FixedNumber:
                    for (int i = 0; i < rule.NumberOfItems; ++i)
                    {
                        dists.Add(rule.NumberOfItems == 1 ? 0 : len * i / (rule.NumberOfItems - 1));
                    }
                    break;
                case SpacingRuleLayout.FixedDistance:
                    for (double d = 0; d <= len + GeomFunc_EPS; d += rule.Distance)
                    {
                        dists.Add(Math.Min(d, len));
                    }
                    if (rule.BorderItems && len - dists.Last() > GeomFunc_EPS)
                    {
                        dists.Add(len);
                    }
                    break;
                case SpacingRuleLayout.MaximumSpacing:
                case SpacingRuleLayout.MinimumSpacing:
                    var ratio = len / rule.Distance;
                    var n = rule.LayoutRule == SpacingRuleLayout.MaximumSpacing
                        ? Math.Ceiling(ratio - GeomFunc_EPS)
                        : Math.Floor(ratio + GeomFunc_EPS);
                    n = Math.Max(1, n);
                    for (int i = 0; i <= n; ++i)
                    {
                        dists.Add(len * i / n);
                    }
                    break;
                default:
                    dists.Add(0);
                    dists.Add(len);
                    break;
            }
            return dists.Select(d => curve.evaluate(len > 0 ? d / len : 0)).ToList();
        }

        /// <summary>
        /// Starts the closed chain at the curve whose start point is nearest pt.
        /// </summary>
        public static IEnumerable<Curve> arrangeWRTpoint(List<Curve> curves, XYZ pt)
        {
            var first = curves.FindIndex(cv => cv == curves.MinBy(c => c.GetEndPoint(0).DistanceTo(pt)));
            return curves.Skip(first).Concat(curves.Take(first));
        }
        #endregion

        #region Vectors and transforms
        /// <summary>
        /// The directions are nearer to parallel (either sense) than to perpendicular.
        /// </summary>
        public static bool hasSameOrientation(XYZ a, XYZ b)
        {
            return Math.Abs(a.Normalize().DotProduct(b.Normalize())) >= Math.Sqrt(0.5);
        }

        /// <summary>
        /// The directions make an acute angle.
        /// </summary>
        public static bool hasSameSense(XYZ a, XYZ b)
        {
            return a.DotProduct(b) > 0;
        }

        public static bool IsSameDirection(UV a, UV b)
        {
            return !a.IsZeroLength() && !b.IsZeroLength() && a.Normalize().DotProduct(b.Normalize()) > 1 - 1e-6;
        }

        /// <summary>
        /// The rotation about origin that turns from onto to; opposite directions give a half turn
        /// about an axis normal to from.
        /// </summary>
        public static Transform matchTransformation(XYZ from, XYZ to, XYZ origin)
        {
            var f = from.Normalize();
            var t = to.Normalize();
            var axis = f.CrossProduct(t);
            if (axis.IsZeroLength())
            {
                if (hasSameSense(f, t))
                {
                    return Transform.Identity;
                }
                axis = (Math.Abs(f.Z) < 0.9 ? XYZ.BasisZ : XYZ.BasisX).CrossProduct(f);
                return Transform.CreateRotationAtPoint(axis, Math.PI, origin);
            }
            return Transform.CreateRotationAtPoint(axis, f.AngleTo(t), origin);
        }

        /// <summary>
        /// Hash of the point snapped to a grid of size tol.
        /// </summary>
        public static int generateHashCode(XYZ pt, double tol)
        {
            unchecked
            {
                var x = (long)Math.Round(pt.X / tol);
                var y = (long)Math.Round(pt.Y / tol);
                var z = (long)Math.Round(pt.Z / tol);
                return (int)((x * 397 ^ y) * 397 ^ z);
            }
        }
        #endregion

        #region Plane geometry
        /// <summary>
        /// The curves' polyline in the coordinates of its own plane; tr maps the world into them
        /// (its inverse maps them back).
        /// </summary>
        public static List<UV> projectCurves2Plane(List<Curve> curves, out Transform tr)
        {
            var pts = curves.toPolyline();
            var plane = Plane.CreateByNormalAndOrigin(GeometryHelper.calculateSurfaceNormal(pts), pts.First());
            var local = Transform.Identity;
            local.Origin = plane.Origin;
            local.BasisX = plane.XVec;
            local.BasisY = plane.YVec;
            local.BasisZ = plane.Normal;
            tr = local.Inverse;
            var toLocal = tr;
            return pts.Select(pt => toLocal.OfPoint(pt)).Select(pt => new UV(pt.X, pt.Y)).ToList();
        }

        /// <summary>
        /// Area centroid of the polygon; the mean of its points when it has no area.
        /// </summary>
        public static UV calculateCenterOfGravityOf2DPolygon(List<UV> pts)
        {
            double area = 0, u = 0, v = 0;
            for (int i = 0; i < pts.Count; ++i)
            {
                var p = pts[i];
                var q = pts[(i + 1) % pts.Count];
                var cross = p.U * q.V - q.U * p.V;
                area += 0.5 * cross;
                u += (p.U + q.U) * cross;
                v += (p.V + q.V) * cross;
            }
            if (Math.Abs(area) <= GeomFunc_EPS)
            {
                return new UV(pts.Average(p => p.U), pts.Average(p => p.V));
            }
            return new UV(u / (6 * area), v / (6 * area));
        }
        #endregion

        #region Faces and solids
        /// <summary>
        /// A point inside the face: the one at fraction LoD of its UV bounding box, else the grid
        /// point nearest to it on ever finer grids; null when none is found.
        /// </summary>
        public static UV getPointUVonFace(Face face, double LoD = 0.5)
        {
            var bb = face.GetBoundingBox();
            var target = new UV(bb.Min.U + LoD * (bb.Max.U - bb.Min.U), bb.Min.V + LoD * (bb.Max.V - bb.Min.V));
            if (face.IsInside(target))
            {
                return target;
            }
            for (int n = 2; n <= 64; n *= 2)
            {
                var found = Enumerable.Range(0, n * n)
                    .Select(k => new UV(bb.Min.U + (k % n + 0.5) / n * (bb.Max.U - bb.Min.U), bb.Min.V + (k / n + 0.5) / n * (bb.Max.V - bb.Min.V)))
                    .Where(face.IsInside)
                    .OrderBy(uv => uv.DistanceTo(target))
                    .FirstOrDefault();
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// The section of the solid in the plane, as the face that closes the part in front of the
        /// plane; its normal is the plane's normal reversed. Null when the plane misses the solid.
        /// </summary>
        public static Face defineFaceAt(Solid solid, Plane plane)
        {
            var part = BooleanOperationsUtils.CutWithHalfSpace(solid, plane);
            if (part == null)
            {
                return null;
            }
            foreach (Face fc in part.Faces)
            {
                var pf = fc as PlanarFace;
                if (pf != null && pf.FaceNormal.IsAlmostEqualTo(-plane.Normal, GeomFunc_EPS) &&
                    Math.Abs((pf.Origin - plane.Origin).DotProduct(plane.Normal)) <= GeomFunc_EPS)
                {
                    return fc;
                }
            }
            return null;
        }

        /// <summary>
        /// The section of the solid in the plane taken from the part behind the plane, so its
        /// normal is the plane's normal. The solid is held in memory, so the document is not
        /// needed for the cut.
        /// </summary>
        public static Face defineSolidFaceAt(Document doc, Solid solid, Plane plane)
        {
            return defineFaceAt(solid, Plane.CreateByNormalAndOrigin(-plane.Normal, plane.Origin));
        }

        /// <summary>
        /// The faces that the point lies on within tol.
        /// </summary>
        public static List<Face> findALLsolidFacesWithPoint(Solid solid, XYZ pt, double tol)
        {
            var res = new List<Face>();
            foreach (Face fc in solid.Faces)
            {
                var ir = fc.Project(pt);
                if (ir != null && ir.Distance <= tol)
                {
                    res.Add(fc);
                }
            }
            return res;
        }

        /// <summary>
        /// The faces whose normal, at the centre of their UV box, points along normal.
        /// </summary>
        public static List<Face> findALLsolidFacesWithNormal(Solid solid, XYZ normal)
        {
            var res = new List<Face>();
            foreach (Face fc in solid.Faces)
            {
                if (fc.ComputeNormal(Sof_Face<Face>.calculateFaceCG(fc)).isCodirectional(normal))
                {
                    res.Add(fc);
                }
            }
            return res;
        }

        public static Face createFace(IList<XYZ> poly)
        {
            return createFace(xyzSet2curveSet(poly, true));
        }

        public static Face createFace(IList<Curve> curves)
        {
            return createFace(new List<IList<Curve>>() { curves });
        }

        public static Face createFace(IList<CurveLoop> loops)
        {
            return createFace(loops.Select(l => (IList<Curve>)l.ToList()).ToList());
        }

        /// <summary>
        /// A planar face bounded by the loops, in the plane of the first; null when that loop has
        /// no area.
        /// </summary>
        public static Face createFace(IList<IList<Curve>> loops)
        {
            var plane = fitPlane(loops.First());
            return plane == null ? null : firstFace(createPlanarSolid(loops, plane, ElementId.InvalidElementId));
        }

        public static Face createFaceUsingBRep(IList<Curve> curves, Plane plane)
        {
            return firstFace(createPlanarSolid(new List<IList<Curve>>() { curves }, plane, ElementId.InvalidElementId));
        }

        /// <summary>
        /// A solid of one planar face bounded by the curves, in plane or, without one, in the
        /// curves' own plane.
        /// </summary>
        public static Solid createFaceAsSolid(List<Curve> curves, Plane plane, ElementId matId)
        {
            plane = plane ?? fitPlane(curves);
            return plane == null ? null : createPlanarSolid(new List<IList<Curve>>() { curves }, plane, matId);
        }

        private static Plane fitPlane(IList<Curve> curves)
        {
            var pts = curves.toPolyline();
            var normal = GeometryHelper.calculateSurfaceNormal(pts);
            return normal.IsZeroLength() ? null : Plane.CreateByNormalAndOrigin(normal, pts.First());
        }

        private static Solid createPlanarSolid(IList<IList<Curve>> loops, Plane plane, ElementId matId)
        {
            var brepBuilder = new BRepBuilder(BRepType.OpenShell);
            var faceId = brepBuilder.AddFace(BRepBuilderSurfaceGeometry.Create(plane, null), false);
            brepBuilder.SetFaceMaterialId(faceId, matId);
            foreach (var loop in loops)
            {
                var loopId = brepBuilder.AddLoop(faceId);
                foreach (var cv in loop)
                {
                    brepBuilder.AddCoEdge(loopId, brepBuilder.AddEdge(BRepBuilderEdgeGeometry.Create(cv)), false);
                }
                brepBuilder.FinishLoop(loopId);
            }
            brepBuilder.FinishFace(faceId);
            if (brepBuilder.Finish() == BRepBuilderOutcome.Failure)
            {
                return null;
            }
            return brepBuilder.GetResult();
        }

        private static Face firstFace(Solid solid)
        {
            if (solid == null)
            {
                return null;
            }
            foreach (Face fc in solid.Faces)
            {
                return fc;
            }
            return null;
        }
        #endregion

        #region Document
        /// <summary>
        /// Shows the curves in the document as lines.
        /// </summary>
        public static void createModelCurves(List<Curve> curves, Document doc)
        {
            curves.drawCurves(doc);
        }

        public static DirectShape createModelCurvesAsDirectShape(IList<Curve> curves, Document doc, BuiltInCategory category,
            string appId, string appDataId)
        {
            var ds = DirectShape.CreateElement(doc, new ElementId(category));
            ds.ApplicationId = appId;
            ds.ApplicationDataId = appDataId;
            ds.SetShape(curves.Cast<GeometryObject>().ToList());
            return ds;
        }
        #endregion

        #region The geometry kernel's values
        // Conversions between Revit values and the kernel's, and the out-parameter forms of the
        // kernel's curve queries.

        public static Point3d ToPoint(this XYZ pt)
        {
            return new Point3d(pt.X, pt.Y, pt.Z);
        }

        public static Vector3d ToVector(this XYZ v)
        {
            return new Vector3d(v.X, v.Y, v.Z);
        }

        public static XYZ ToXYZ(this Point3d pt)
        {
            return new XYZ(pt.x(), pt.y(), pt.z());
        }

        public static XYZ ToXYZ(this Vector3d v)
        {
            return new XYZ(v.x(), v.y(), v.z());
        }

        /// <summary>
        /// The station of the curve point nearest pt and its distance; false when there is none.
        /// </summary>
        public static bool nearest(this Curve3d curve, Point3d pt, out double station, out double dist)
        {
            station = 0;
            dist = 0;
            return curve.nearest(pt, ref station, ref dist);
        }

        /// <summary>
        /// The station where the curve crosses the plane and the distance left to it there;
        /// false when it does not reach the plane.
        /// </summary>
        public static bool intersectWith(this Curve3d curve, InfinitePlane plane, out double station, out double other)
        {
            station = 0;
            other = 0;
            return curve.intersectWith(plane, ref station, ref other);
        }

        /// <summary>
        /// The frame of the curve at the station as a Revit transform: the tangent as BasisX, the
        /// frame's y and z axes reversed as BasisY and BasisZ (so a frame whose z points down has
        /// BasisZ up). vertical turns it about its origin until BasisZ is the global Z. Null
        /// when the station lies outside the curve.
        /// </summary>
        public static Transform getDerivativesAtStation(this Curve3d curve, double station, bool vertical)
        {
            var frame = new Xform();
            if (!curve.eval(station, frame))
            {
                return null;
            }
            var res = Transform.Identity;
            res.Origin = frame.origin().ToXYZ();
            res.BasisX = frame.x_axis().ToXYZ();
            res.BasisY = -frame.y_axis().ToXYZ();
            res.BasisZ = -frame.z_axis().ToXYZ();
            if (vertical)
            {
                res = GeomFunc.matchTransformation(res.BasisZ, XYZ.BasisZ, res.Origin).Multiply(res);
            }
            return res;
        }
        #endregion
    }
}
