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
        public static List<XYZ> preprocessAccordingRevitCurveTolerance(this List<XYZ> pts, double tol = 2.5602645572916664E-03)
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
        /// The points of the curves in turn (see toPolyline).
        /// </summary>
        public static List<XYZ> curveSet2xyzSet(this IList<Curve> curves)
        {
            return curves.toPolyline();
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

        public static Curve toCurve(this IGeoCurve curve, double tol = 1e-08, bool periodic = false, double precision = 0.001)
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

        public static double computeDistanceInCurve(IGeoCurve cv, double p0, double p1, int nSteps = 100)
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
            return getParameterAtDistance(RvtCurve.create(cv), dist, p0, p1, tol);
        }

        /// <summary>
        /// Points along the curve by the rule's layout: Fixed gives both ends, FixedNumber that
        /// many points evenly spaced, FixedDistance a point every Distance from the start (the end
        /// too with BorderItems), MaximumSpacing and MinimumSpacing the fewest and the most even
        /// gaps no longer and no shorter than Distance, both ends included. Distances are measured
        /// along the curve on nSeg chords, and compared within tol.
        /// </summary>
        public static List<XYZ> getCurvePoints(IGeoCurve curve, DistributionRule rule, double tol = 1e-08, int nSeg = 1000)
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
                    for (double d = 0; d <= len + tol; d += rule.Distance)
                    {
                        dists.Add(Math.Min(d, len));
                    }
                    if (rule.BorderItems && len - dists.Last() > tol)
                    {
                        dists.Add(len);
                    }
                    break;
                case SpacingRuleLayout.MaximumSpacing:
                case SpacingRuleLayout.MinimumSpacing:
                    var ratio = len / rule.Distance;
                    var n = rule.LayoutRule == SpacingRuleLayout.MaximumSpacing
                        ? Math.Ceiling(ratio - tol)
                        : Math.Floor(ratio + tol);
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
            var steps = Math.Max(1, nSeg);
            var chords = new List<double>() { 0.0 };
            var prev = curve.evaluate(0.0);
            for (int i = 1; i <= steps; ++i)
            {
                var pt = curve.evaluate((double)i / steps);
                chords.Add(chords.Last() + pt.DistanceTo(prev));
                prev = pt;
            }
            return dists.Select(d => curve.evaluate(parameterAtLength(chords, len > 0 ? d / len * chords.Last() : 0))).ToList();
        }

        /// <summary>
        /// The normalized parameter at which the chords, cumulated from the start, reach the length.
        /// </summary>
        private static double parameterAtLength(List<double> chords, double length)
        {
            int steps = chords.Count - 1;
            for (int i = 1; i <= steps; ++i)
            {
                if (chords[i] >= length || i == steps)
                {
                    var part = chords[i] - chords[i - 1];
                    var f = part > 0 ? Math.Min(1.0, Math.Max(0.0, (length - chords[i - 1]) / part)) : 0.0;
                    return (i - 1 + f) / steps;
                }
            }
            return 0.0;
        }

        /// <summary>
        /// Starts the closed chain at the curve whose start point is nearest pt.
        /// </summary>
        public static IList<Curve> arrangeWRTpoint(IList<Curve> curves, XYZ pt)
        {
            var nearest = curves.MinBy(c => c.GetEndPoint(0).DistanceTo(pt));
            var first = curves.IndexOf(nearest);
            return curves.Skip(first).Concat(curves.Take(first)).ToList();
        }
        #endregion

        #region Vectors and transforms
        /// <summary>
        /// The directions are nearer to parallel (either sense) than to perpendicular.
        /// </summary>
        public static bool hasSameOrientation(this XYZ a, XYZ b)
        {
            return Math.Abs(a.Normalize().DotProduct(b.Normalize())) >= Math.Sqrt(0.5);
        }

        /// <summary>
        /// The directions make an acute angle: their dot product exceeds tol.
        /// </summary>
        public static bool hasSameSense(this XYZ a, XYZ b, double tol = 0)
        {
            return a.DotProduct(b) > tol;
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
        public static List<UV> projectCurves2Plane(this IList<Curve> curves, out Transform tr)
        {
            var pts = curves.toPolyline();
            return projectPoints2Plane(pts, GeometryHelper.calculateSurfaceNormal(pts), out tr);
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
        /// needed for the cut, and the cut reaches the whole solid, whatever size the caller
        /// gives it.
        /// </summary>
        public static Face defineSolidFaceAt(Document doc, Solid solid, Plane plane, double size = 0)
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
        public static Solid createFaceAsSolid(List<Curve> curves, Plane plane, ElementId matId = null)
        {
            plane = plane ?? fitPlane(curves);
            return plane == null ? null : createPlanarSolid(new List<IList<Curve>>() { curves }, plane, matId ?? ElementId.InvalidElementId);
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

        /// <summary>
        /// The curves as the shape of a new direct shape of the category, named by name.
        /// </summary>
        public static DirectShape createModelCurvesAsDirectShape(this IEnumerable<Curve> curves, Document doc, BuiltInCategory category = BuiltInCategory.OST_Lines,
            string appId = "ApplicationId", string appDataId = "Id_", string name = "")
        {
            var ds = DirectShape.CreateElement(doc, new ElementId(category));
            ds.ApplicationId = appId;
            ds.ApplicationDataId = appDataId;
            ds.Name = name;
            ds.SetShape(curves.Cast<GeometryObject>().ToList());
            return ds;
        }
        #endregion

        #region The geometry kernel's values
        // The out-parameter forms of the kernel's curve queries (PointConverter converts between
        // Revit values and the kernel's).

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
        #endregion

        #region Reinforcement curves
        /// <summary>
        /// An orthonormal frame at the origin whose X axis is the direction.
        /// </summary>
        public static Transform createOrthoNormalSystem(this XYZ direction)
        {
            var x = direction.Normalize();
            var y = (Math.Abs(x.Z) < 0.9 ? XYZ.BasisZ : XYZ.BasisX).CrossProduct(x).Normalize();
            var res = Transform.Identity;
            res.BasisX = x;
            res.BasisY = y;
            res.BasisZ = x.CrossProduct(y);
            return res;
        }

        /// <summary>
        /// The point moved by dist along the direction.
        /// </summary>
        public static XYZ OffsetPoint(XYZ pt, XYZ direction, double dist)
        {
            return pt + direction.Normalize() * dist;
        }

        /// <summary>
        /// All points lie within tol of one plane; three or fewer, or points on one line, always do.
        /// </summary>
        public static bool arePointsCoplanar(IList<XYZ> pts, double tol)
        {
            if (pts.Count <= 3)
            {
                return true;
            }
            var p0 = pts.First();
            var p1 = pts.MaxBy(pt => pt.DistanceTo(p0));
            var dir = (p1 - p0).Normalize();
            var p2 = pts.MaxBy(pt => (pt - p0).CrossProduct(dir).GetLength());
            var normal = (p1 - p0).CrossProduct(p2 - p0);
            if (dir.IsZeroLength() || (p2 - p0).CrossProduct(dir).GetLength() <= tol || normal.IsZeroLength())
            {
                return true;
            }
            normal = normal.Normalize();
            return pts.All(pt => Math.Abs((pt - p0).DotProduct(normal)) <= tol);
        }

        /// <summary>
        /// The tessellation points of all curves lie within tol of one plane.
        /// </summary>
        public static bool areCurvesCoplanar(this IList<Curve> curves, double tol = 1e-08)
        {
            return arePointsCoplanar(curves.SelectMany(cv => cv.Tessellate()).ToList(), tol);
        }

        /// <summary>
        /// The lines lie on one straight line; a missing line fails.
        /// </summary>
        public static bool areCollinear(IEnumerable<Line> lines, double tol = 1e-08)
        {
            var list = lines.ToList();
            if (list.Any(ln => ln == null))
            {
                return false;
            }
            if (!list.Any())
            {
                return true;
            }
            var origin = list.First().GetEndPoint(0);
            var dir = list.First().Direction;
            return list.All(ln => ln.Direction.CrossProduct(dir).GetLength() <= tol &&
                Enumerable.Range(0, 2).All(i => (ln.GetEndPoint(i) - origin).CrossProduct(dir).GetLength() <= tol));
        }

        /// <summary>
        /// The curve lies within tol of its chord, and the chord is relLength times the curve's
        /// length within lengthTol of it.
        /// </summary>
        public static bool isAlmostLine(this Curve cv, double tol, double relLength, double lengthTol)
        {
            var chord = cv.GetEndPoint(0).DistanceTo(cv.GetEndPoint(1));
            return Math.Abs(chord - relLength * cv.Length) <= lengthTol * Math.Max(1.0, cv.Length) &&
                cv.Tessellate().ToList().isAlmostLine(tol);
        }

        /// <summary>
        /// Each curve replaced by the lines through its tessellation points.
        /// </summary>
        public static List<Curve> curves2lines(this IList<Curve> curves)
        {
            return xyzSet2curveSet(curves.toPolyline().preprocessAccordingRevitCurveTolerance(ShortCurveTolerance));
        }

        /// <summary>
        /// Lines that keep within tol (a share of each curve's length when relative) of the
        /// curves; lines stay as they are.
        /// </summary>
        public static IList<Curve> toLines(this IList<Curve> curves, double tol, bool isRelative)
        {
            var res = new List<Curve>();
            foreach (var cv in curves)
            {
                res.AddRange(toLines(cv, tol, isRelative));
            }
            return res;
        }

        public static IList<Curve> toLines(this Curve curve, double tol, bool isRelative)
        {
            if (curve is Line)
            {
                return new List<Curve>() { curve };
            }
            var dev = isRelative ? tol * curve.Length : tol;
            var parms = new List<double>() { 0.0, 1.0 };
            for (int i = 0; i + 1 < parms.Count && parms.Count < 4096;)
            {
                double a = parms[i], b = parms[i + 1];
                XYZ pa = curve.Evaluate(a, true), pb = curve.Evaluate(b, true), mid = curve.Evaluate(0.5 * (a + b), true);
                var chord = (pb - pa).Normalize();
                var deviation = chord.IsZeroLength() ? mid.DistanceTo(pa) : (mid - pa).CrossProduct(chord).GetLength();
                if (deviation > dev && mid.DistanceTo(pa) > ShortCurveTolerance)
                {
                    parms.Insert(i + 1, 0.5 * (a + b));
                }
                else
                {
                    ++i;
                }
            }
            return xyzSet2curveSet(parms.Select(t => curve.Evaluate(t, true)).ToList().preprocessAccordingRevitCurveTolerance(ShortCurveTolerance));
        }

        /// <summary>
        /// Joins each run of neighbouring lines that lie on one straight line into one line.
        /// </summary>
        public static List<Curve> removeCollinerarCurves(List<Curve> curves, double tol = 1e-08)
        {
            var res = new List<Curve>();
            foreach (var cv in curves)
            {
                var last = res.LastOrDefault() as Line;
                if (last != null && cv is Line && areCollinear(new[] { last, (Line)cv }, tol) &&
                    last.GetEndPoint(1).IsAlmostEqualTo(cv.GetEndPoint(0), tol) && last.Direction.DotProduct(((Line)cv).Direction) > 0)
                {
                    res[res.Count - 1] = Line.CreateBound(last.GetEndPoint(0), cv.GetEndPoint(1));
                }
                else
                {
                    res.Add(cv);
                }
            }
            return res;
        }

        public static IList<Curve> removeCollinerarCurves(this IList<Curve> curves, double tol = 1e-08)
        {
            return removeCollinerarCurves(curves.ToList(), tol);
        }

        /// <summary>
        /// Lines and arcs that keep within tol (a share of each curve's length when relative) of
        /// the curves; lines and arcs stay as they are, other curves are split into the longest
        /// runs of their points that a line or an arc follows.
        /// </summary>
        public static List<Curve> toBasicCurves(this IList<Curve> curves, double tol, bool isRelative)
        {
            var res = new List<Curve>();
            foreach (var cv in curves)
            {
                res.AddRange(toBasicCurves(cv, tol, isRelative));
            }
            return res;
        }

        public static List<Curve> toBasicCurves(this Curve curve, double tol, bool isRelative)
        {
            if (curve is Line || curve is Arc)
            {
                return new List<Curve>() { curve };
            }
            var dev = Math.Max(isRelative ? tol * curve.Length : tol, GeomFunc_EPS);
            var pts = toLines(curve, 0.1 * dev, false).toPolyline();
            var res = new List<Curve>();
            int start = 0;
            while (start < pts.Count - 1)
            {
                int end = start + 1;
                Curve best = Line.CreateBound(pts[start], pts[end]);
                for (int k = start + 2; k < pts.Count; ++k)
                {
                    var run = pts.GetRange(start, k - start + 1);
                    if (run.isAlmostLine(dev))
                    {
                        best = Line.CreateBound(run.First(), run.Last());
                    }
                    else if (run.isAlmostArc(dev))
                    {
                        best = Arc.Create(run.First(), run.Last(), run[run.Count / 2]);
                    }
                    else
                    {
                        break;
                    }
                    end = k;
                }
                res.Add(best);
                start = end;
            }
            return res;
        }

        /// <summary>
        /// A curve through each set of points (see approximateCurve); with tryInPlane, a set that
        /// lies within inPlaneTol of a plane is first moved into it.
        /// </summary>
        public static List<Curve> approximateCurves(List<List<XYZ>> pointSets, double tol, bool tryInPlane, double inPlaneTol)
        {
            var res = new List<Curve>();
            foreach (var set in pointSets)
            {
                var pts = set;
                if (tryInPlane && set.Count > 2 && arePointsCoplanar(set, inPlaneTol))
                {
                    var normal = GeometryHelper.calculateSurfaceNormal(set);
                    if (!normal.IsZeroLength())
                    {
                        pts = orthoProjectIntoPlane(set, Plane.CreateByNormalAndOrigin(normal, set.First()));
                    }
                }
                var cv = pts.approximateCurve(tol, false, Math.Max(tol, inPlaneTol));
                if (cv != null)
                {
                    res.Add(cv);
                }
            }
            return res;
        }

        public static List<XYZ> orthoProjectIntoPlane(List<XYZ> pts, Plane plane)
        {
            return pts.Select(pt => GeometryHelper.orthoProjectIntoPlane(plane, pt)).ToList();
        }

        /// <summary>
        /// The curves moved into the plane normal to normal through the start of the first.
        /// </summary>
        public static IList<Curve> computeSequenceIn2Dspace(IList<Curve> curves, XYZ normal)
        {
            if (!curves.Any() || normal == null || normal.IsZeroLength())
            {
                return curves;
            }
            return ProjectToPlane(curves.ToList(), Plane.CreateByNormalAndOrigin(normal, curves.First().GetEndPoint(0)));
        }
        #endregion

        #region Fillets
        /// <summary>
        /// The corner where the two lines meet, found on their infinite lines; null when they are
        /// parallel.
        /// </summary>
        private static XYZ cornerOf(Line ln0, Line ln1)
        {
            XYZ d0 = ln0.Direction, d1 = ln1.Direction, w = ln0.GetEndPoint(0) - ln1.GetEndPoint(0);
            double b = d0.DotProduct(d1), det = 1 - b * b;
            if (det <= GeomFunc_EPS)
            {
                return null;
            }
            double t = (b * d1.DotProduct(w) - d0.DotProduct(w)) / det;
            return ln0.GetEndPoint(0) + d0 * t;
        }

        /// <summary>
        /// The lengths of the straight parts that a fillet of the given radius leaves of the two
        /// lines meeting at a corner; null when they are not two lines or run in one direction.
        /// </summary>
        public static List<double> computefilletArcLengths(Curve cv0, Curve cv1, double radius, XYZ normal)
        {
            var ln0 = cv0 as Line;
            var ln1 = cv1 as Line;
            var corner = ln0 == null || ln1 == null ? null : cornerOf(ln0, ln1);
            if (corner == null)
            {
                return null;
            }
            var angle = ln0.Direction.AngleTo(ln1.Direction);
            var cut = radius * Math.Tan(0.5 * angle);
            return new List<double>() { ln0.GetEndPoint(0).DistanceTo(corner) - cut, corner.DistanceTo(ln1.GetEndPoint(1)) - cut };
        }

        /// <summary>
        /// The two lines meeting at a corner, shortened, with the arc of the given radius that
        /// joins them tangentially between; null when they are not two lines, run in one direction
        /// or are too short for the arc (a rest of tol at most, Revit's shortest curve by default).
        /// </summary>
        public static List<Curve> filletArc(Curve cv0, Curve cv1, double radius, XYZ normal, double tol = 2.5602645572916664E-03)
        {
            var lengths = computefilletArcLengths(cv0, cv1, radius, normal);
            if (lengths == null || lengths.Any(len => len <= tol) || radius <= GeomFunc_EPS)
            {
                return null;
            }
            Line ln0 = (Line)cv0, ln1 = (Line)cv1;
            var corner = cornerOf(ln0, ln1);
            var cut = radius * Math.Tan(0.5 * ln0.Direction.AngleTo(ln1.Direction));
            var p0 = corner - ln0.Direction * cut;
            var p1 = corner + ln1.Direction * cut;
            var bisector = (ln1.Direction - ln0.Direction).Normalize();
            var center = corner + bisector * Math.Sqrt(cut * cut + radius * radius);
            var mid = center + (corner - center).Normalize() * radius;
            return new List<Curve>() { Line.CreateBound(ln0.GetEndPoint(0), p0), Arc.Create(p0, p1, mid), Line.CreateBound(p1, ln1.GetEndPoint(1)) };
        }

        public static List<Curve> roundIntersection(Line ln0, Line ln1, double radius)
        {
            return filletArc(ln0, ln1, radius, null);
        }

        /// <summary>
        /// The lines before and after the arc, run on to meet at their corner; null when they are
        /// not lines or are parallel.
        /// </summary>
        public static List<Curve> unfilletArc(Curve prev, Arc arc, Curve next)
        {
            var ln0 = prev as Line;
            var ln1 = next as Line;
            var corner = ln0 == null || ln1 == null || arc == null ? null : cornerOf(ln0, ln1);
            if (corner == null)
            {
                return null;
            }
            return new List<Curve>() { Line.CreateBound(ln0.GetEndPoint(0), corner), Line.CreateBound(corner, ln1.GetEndPoint(1)) };
        }
        #endregion

        #region Boxes, solids and transforms
        /// <summary>
        /// The box, in the frame's coordinates, around the curves' tessellation points.
        /// </summary>
        public static BoundingBoxXYZ getOrientedBoundingBox(this IEnumerable<Curve> curves, Transform frame)
        {
            return getOrientedBoundingBox(curves.SelectMany(cv => cv.Tessellate()), frame);
        }

        /// <summary>
        /// The sides of the box's bottom rectangle in world coordinates; sides too short for a line
        /// are left out.
        /// </summary>
        public static List<Line> getBoundingBoxBorders(BoundingBoxXYZ box)
        {
            var z = box.Min.Z;
            var corners = new List<XYZ>()
            {
                new XYZ(box.Min.X, box.Min.Y, z), new XYZ(box.Max.X, box.Min.Y, z),
                new XYZ(box.Max.X, box.Max.Y, z), new XYZ(box.Min.X, box.Max.Y, z)
            }.Select(box.Transform.OfPoint).ToList();
            var res = new List<Line>();
            for (int i = 0; i < corners.Count; ++i)
            {
                var next = corners[(i + 1) % corners.Count];
                if (corners[i].DistanceTo(next) > ShortCurveTolerance)
                {
                    res.Add(Line.CreateBound(corners[i], next));
                }
            }
            return res;
        }

        /// <summary>
        /// A solid with a hole through it: some face has more than one edge loop.
        /// </summary>
        public static bool isHollowSolid(Solid solid)
        {
            return solid.Faces.Cast<Face>().Any(fc => fc.EdgeLoops.Size > 1);
        }

        /// <summary>
        /// The face of the solid whose reference has the stable representation; null when none
        /// has.
        /// </summary>
        public static Face searchFaceInSolid(Document doc, Solid solid, string stableRepresentation)
        {
            return solid.Faces.Cast<Face>().FirstOrDefault(fc => fc.Reference != null && fc.Reference.ConvertToStableRepresentation(doc) == stableRepresentation);
        }

        /// <summary>
        /// The motion that turns the Z axis of from onto that of to and moves its origin onto to's
        /// origin.
        /// </summary>
        public static Transform matchTransformationWrtZ(Transform from, Transform to)
        {
            var rotation = matchTransformation(from.BasisZ, to.BasisZ, XYZ.Zero);
            return Transform.CreateTranslation(to.Origin - rotation.OfPoint(from.Origin)).Multiply(rotation);
        }
        #endregion
    }
}
