using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.DBUtils;
using BrareRio.Revit.Infra;

namespace BrareRio.Revit.Geometry
{
    /// <summary>
    /// The geometry functions the bridge modelling commands use: frames along curves, shears of
    /// cross-sections, curve loops, direct shapes and station lists.
    /// </summary>
    public static partial class GeomFunc
    {
        #region Frames and shears
        /// <summary>
        /// The orthonormal frame whose X axis is the direction and whose Y axis is horizontal
        /// (the global Z turned onto X); for a vertical direction (within tol) Y is the global Y.
        /// The origin is at zero.
        /// </summary>
        public static Transform createOrthoNormalAxisBasis(XYZ direction, double tol = 1e-09)
        {
            var x = direction.Normalize();
            var y = XYZ.BasisZ.CrossProduct(x);
            y = y.GetLength() <= tol ? XYZ.BasisY : y.Normalize();
            var res = Transform.Identity;
            res.BasisX = x;
            res.BasisY = y;
            res.BasisZ = x.CrossProduct(y).Normalize();
            return res;
        }

        /// <summary>
        /// The transform that maps the coordinate system sys0 onto sys1 (sys1 after the inverse
        /// of sys0).
        /// </summary>
        public static Transform matchTransformation(Transform sys0, Transform sys1)
        {
            return sys1.Multiply(sys0.Inverse);
        }

        /// <summary>
        /// The transform that maps the plane p0 (its origin and axes) onto the plane p1.
        /// </summary>
        public static Transform matchTransformation(Plane p0, Plane p1)
        {
            return matchTransformation(toTransform(p0), toTransform(p1));
        }

        private static Transform toTransform(Plane plane)
        {
            var res = Transform.Identity;
            res.Origin = plane.Origin;
            res.BasisX = plane.XVec;
            res.BasisY = plane.YVec;
            res.BasisZ = plane.Normal;
            return res;
        }

        /// <summary>
        /// The directions are nearer to parallel (either sense) than to perpendicular; tol widens
        /// the bound.
        /// </summary>
        public static bool hasSameOrientation(this XYZ a, XYZ b, double tol)
        {
            return System.Math.Abs(a.Normalize().DotProduct(b.Normalize())) >= System.Math.Sqrt(0.5) - tol;
        }

        /// <summary>
        /// The shear, in the coordinates of csys, that moves the points of its YZ plane along its X
        /// axis onto the plane normal to the deformed system's X axis.
        /// </summary>
        public static Transform computeShearMatrix(Transform csys, Transform deformedSystem)
        {
            return computeShearMatrix4DeformedSystems(csys, deformedSystem, null);
        }

        /// <summary>
        /// The shear, in the coordinates of the base system, that moves the points of its YZ plane
        /// along the sweep direction onto the plane normal to the deformed system's X axis. The
        /// sweep direction is the X axis of the reference system when one is given (the frame
        /// before a vertical section turned it), else the base X axis. Identity when the sweep
        /// direction lies in the deformed plane.
        /// </summary>
        public static Transform computeShearMatrix4DeformedSystems(this Transform baseSystem, Transform deformedSystem, Transform reference = null)
        {
            var toBase = baseSystem.Inverse;
            var sweep = toBase.OfVector((reference ?? baseSystem).BasisX).Normalize();
            var normal = toBase.OfVector(deformedSystem.BasisX).Normalize();
            var along = normal.DotProduct(sweep);
            if (System.Math.Abs(along) < 1e-09)
                return Transform.Identity;
            var res = Transform.Identity;
            res.BasisX = sweep;
            res.BasisY = XYZ.BasisY - sweep * (normal.Y / along);
            res.BasisZ = XYZ.BasisZ - sweep * (normal.Z / along);
            return res;
        }

        /// <summary>
        /// The curves deformed by the shear, which acts in the coordinates of csys.
        /// </summary>
        public static List<Curve> computeDeformedCurves(IList<Curve> curves, Transform csys, Transform shear)
        {
            var xForm = computeDeformstionMatrix(csys, shear);
            return curves.Select(cv => cv.CreateTransformed(xForm)).ToList();
        }
        #endregion

        #region Points and curves
        /// <summary>
        /// The point of the line through a and b nearest pt.
        /// </summary>
        public static XYZ project(XYZ a, XYZ b, XYZ pt)
        {
            var dir = b - a;
            var len2 = dir.DotProduct(dir);
            if (len2 < 1e-18)
                return a;
            return a + dir * ((pt - a).DotProduct(dir) / len2);
        }

        /// <summary>
        /// The normalized parameter in [p0, p1] at which the length along the curve from p0 is
        /// dist, found by bisection to tol.
        /// </summary>
        public static double getParameterAtDistance(IGeoCurve cv, double dist, double p0 = 0.0, double p1 = 1.0, double tol = 1e-08)
        {
            if (dist <= 0)
                return p0;
            if (dist >= computeDistanceInCurve(cv, p0, p1))
                return p1;
            double a = p0, b = p1;
            while (b - a > tol)
            {
                var m = 0.5 * (a + b);
                if (computeDistanceInCurve(cv, p0, m) < dist)
                    a = m;
                else
                    b = m;
            }
            return 0.5 * (a + b);
        }

        /// <summary>
        /// Consecutive points lie at the same distance, within tol.
        /// </summary>
        public static bool areEquidistant(this List<XYZ> pts, double tol)
        {
            if (pts.Count < 3)
                return true;
            var first = pts[0].DistanceTo(pts[1]);
            for (int i = 2; i < pts.Count; ++i)
            {
                if (System.Math.Abs(pts[i - 1].DistanceTo(pts[i]) - first) > tol)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The points without those closer than dist to the point kept before them; the last
        /// point is always kept (it replaces a kept point too close to it).
        /// </summary>
        public static List<XYZ> preprocessAccordingTolerance(this List<XYZ> pts, double dist)
        {
            return thin(pts, (a, b) => a.DistanceTo(b), dist);
        }

        /// <summary>
        /// Drops each (point, tangent) whose point lies within tol of the point of the last one
        /// kept; the first always stays.
        /// </summary>
        public static List<Tuple<XYZ, XYZ>> preprocessAccordingRevitCurveTolerance(List<Tuple<XYZ, XYZ>> pts, double tol = 2.5602645572916664E-03)
        {
            var res = new List<Tuple<XYZ, XYZ>>();
            foreach (var pt in pts)
            {
                if (!res.Any() || !res.Last().Item1.IsAlmostEqualTo(pt.Item1, tol))
                    res.Add(pt);
            }
            return res;
        }

        /// <summary>
        /// Drops each (point, derivative, station) whose point lies within tol of the point of
        /// the last one kept; the first always stays.
        /// </summary>
        public static List<Tuple<XYZ, XYZ, double>> preprocessAccordingRevitCurveTolerance(List<Tuple<XYZ, XYZ, double>> pts, double tol = 2.5602645572916664E-03)
        {
            var res = new List<Tuple<XYZ, XYZ, double>>();
            foreach (var pt in pts)
            {
                if (!res.Any() || !res.Last().Item1.IsAlmostEqualTo(pt.Item1, tol))
                    res.Add(pt);
            }
            return res;
        }

        /// <summary>
        /// The stations in rising order without those closer than dist (in parameter) to the
        /// station kept before them; the last station is always kept.
        /// </summary>
        public static List<CurveStation> preprocessAccordingTolerance(this List<CurveStation> stations, double dist)
        {
            return thin(stations.OrderBy(st => st.Parameter).ToList(), (a, b) => System.Math.Abs(b.Parameter - a.Parameter), dist);
        }

        private static List<T> thin<T>(List<T> items, Func<T, T, double> distance, double dist)
        {
            var res = new List<T>();
            foreach (var item in items)
            {
                if (!res.Any() || distance(res.Last(), item) >= dist)
                    res.Add(item);
            }
            if (items.Count > 1 && !ReferenceEquals(res.Last(), items.Last()))
            {
                if (res.Count > 1)
                    res[res.Count - 1] = items.Last();
                else
                    res.Add(items.Last());
            }
            return res;
        }

        /// <summary>
        /// The points in the coordinates of the plane through the first point with the normal;
        /// toXY maps the world into them.
        /// </summary>
        public static List<UV> projectPoints2Plane(IList<XYZ> pts, XYZ normal, out Transform toXY)
        {
            var plane = Plane.CreateByNormalAndOrigin(normal, pts.First());
            toXY = toTransform(plane).Inverse;
            var tr = toXY;
            return pts.Select(pt => tr.OfPoint(pt)).Select(pt => new UV(pt.X, pt.Y)).ToList();
        }

        /// <summary>
        /// The normal of the plane the curve lies in: an arc's own normal, else that of its
        /// points.
        /// </summary>
        public static XYZ defineNormal(Curve curve)
        {
            var arc = curve as Arc;
            if (arc != null)
                return arc.Normal;
            return GeometryHelper.calculateSurfaceNormal(curve.Tessellate());
        }

        /// <summary>
        /// The curves grouped into loops: each loop is a chain of curves meeting end to end within
        /// tol, closed when it returns to its start, else open (a girder reference, hidden lines).
        /// Null when more than maxLoops loops would be needed.
        /// </summary>
        public static List<List<Curve>> defineCurveLoops(this IList<Curve> curves, double tol = 1e-08, int maxLoops = int.MaxValue)
        {
            var loops = new List<List<Curve>>();
            var left = curves.ToList();
            // The curve of those left that meets the point, and its other end.
            Curve joining(XYZ pt, out XYZ other)
            {
                var cv = left.FirstOrDefault(it => it.GetEndPoint(0).IsAlmostEqualTo(pt, tol) || it.GetEndPoint(1).IsAlmostEqualTo(pt, tol));
                other = cv == null ? null : cv.GetEndPoint(cv.GetEndPoint(0).IsAlmostEqualTo(pt, tol) ? 1 : 0);
                left.Remove(cv);
                return cv;
            }
            while (left.Any())
            {
                var first = left[0];
                left.RemoveAt(0);
                var loop = new List<Curve> { first };
                var start = first.GetEndPoint(0);
                var end = first.GetEndPoint(1);
                Curve next;
                while (!end.IsAlmostEqualTo(start, tol) && (next = joining(end, out var other)) != null)
                {
                    loop.Add(next);
                    end = other;
                }
                while (!end.IsAlmostEqualTo(start, tol) && (next = joining(start, out var other)) != null)
                {
                    loop.Insert(0, next);
                    start = other;
                }
                if (loops.Count == maxLoops)
                    return null;
                loops.Add(loop);
            }
            return loops;
        }

        /// <summary>
        /// The curve as geometry objects: the curves of its loop.
        /// </summary>
        public static List<GeometryObject> toGeometryObjects(this IGeoCurve curve)
        {
            return curve.toCurveLoop().Cast<GeometryObject>().ToList();
        }

        public static List<GeometryObject> toGeometryObjects(this IEnumerable<Curve> curves)
        {
            return curves.Cast<GeometryObject>().ToList();
        }
        #endregion

        #region Solids and shapes
        /// <summary>
        /// A solid of one planar face bounded by the curves in the surface, which is a plane for
        /// a planar face (createFaceAsSolid with that plane).
        /// </summary>
        public static Solid createFaceAsSolid(List<Curve> curves, Surface surface, ElementId matId = null)
        {
            return createFaceAsSolid(curves, surface as Plane, matId);
        }

        /// <summary>
        /// The planar face bounded by the curves in the surface, which is a plane for a planar
        /// face.
        /// </summary>
        public static Face createFaceUsingBRep(IList<Curve> curves, Surface surface)
        {
            return createFaceUsingBRep(curves, surface as Plane);
        }

        /// <summary>
        /// The planar face bounded by the curves, in the plane.
        /// </summary>
        public static Face createFace(IList<Curve> curves, Plane plane)
        {
            return createFaceUsingBRep(curves, plane);
        }

        /// <summary>
        /// A sphere of the radius about the frame's origin.
        /// </summary>
        public static Solid createSphere(double radius, Frame frame)
        {
            var bottom = frame.Origin - frame.BasisZ * radius;
            var top = frame.Origin + frame.BasisZ * radius;
            var profile = new CurveLoop();
            profile.Append(Arc.Create(bottom, top, frame.Origin + frame.BasisX * radius));
            profile.Append(Line.CreateBound(top, bottom));
            return GeometryCreationUtilities.CreateRevolvedGeometry(frame, new List<CurveLoop> { profile }, 0, 2 * System.Math.PI,
                new SolidOptions(ElementId.InvalidElementId, ElementId.InvalidElementId));
        }

        /// <summary>
        /// A direct shape of the category holding the geometry, named when a name is given.
        /// </summary>
        public static DirectShape createAsDirectShape(this IList<GeometryObject> geometry, Document doc, BuiltInCategory category,
            string appId, string appDataId, string name = null)
        {
            var ds = DirectShape.CreateElement(doc, new ElementId(category));
            ds.ApplicationId = appId;
            ds.ApplicationDataId = appDataId;
            ds.SetShape(geometry);
            if (!string.IsNullOrEmpty(name))
                ds.SetName(name);
            return ds;
        }

        /// <summary>
        /// A direct shape of the category showing the curve.
        /// </summary>
        public static DirectShape createModelAsDirectShape(this IGeoCurve curve, Document doc, BuiltInCategory category,
            string appId, string appDataId, string name = null)
        {
            return createAsDirectShape(curve.toGeometryObjects(), doc, category, appId, appDataId, name);
        }

        /// <summary>
        /// A direct shape of the category showing the twelve edges of the box.
        /// </summary>
        public static DirectShape drawBoundingBox(Document doc, BoundingBoxXYZ box, BuiltInCategory category)
        {
            var corners = new List<XYZ>();
            for (int i = 0; i < 8; ++i)
            {
                corners.Add(box.Transform.OfPoint(new XYZ((i & 1) == 0 ? box.Min.X : box.Max.X,
                    (i & 2) == 0 ? box.Min.Y : box.Max.Y, (i & 4) == 0 ? box.Min.Z : box.Max.Z)));
            }
            var edges = new List<GeometryObject>();
            for (int i = 0; i < 8; ++i)
            {
                foreach (var bit in new[] { 1, 2, 4 })
                {
                    if ((i & bit) == 0 && !corners[i].IsAlmostEqualTo(corners[i | bit]))
                        edges.Add(Line.CreateBound(corners[i], corners[i | bit]));
                }
            }
            return createAsDirectShape(edges, doc, category, "BoundingBox", "BoundingBox");
        }

        /// <summary>
        /// The box that holds the points, aligned with the frame's axes (its Transform).
        /// </summary>
        public static BoundingBoxXYZ getOrientedBoundingBox(IEnumerable<XYZ> points, Transform frame)
        {
            var inverse = frame.Inverse;
            var pts = points.Select(inverse.OfPoint).ToList();
            return new BoundingBoxXYZ
            {
                Transform = frame,
                Min = new XYZ(pts.Min(pt => pt.X), pts.Min(pt => pt.Y), pts.Min(pt => pt.Z)),
                Max = new XYZ(pts.Max(pt => pt.X), pts.Max(pt => pt.Y), pts.Max(pt => pt.Z))
            };
        }

        /// <summary>
        /// The elements whose bounding boxes meet the box scaled about its centre
        /// (DocumentHelper.findIntersecElements).
        /// </summary>
        public static List<ElementId> findIntersecElements(Document doc, BoundingBoxXYZ box, double scale = 1.0, View view = null, ICollection<ElementId> exclusion = null)
        {
            return doc.findIntersecElements(box, scale, view, exclusion);
        }
        #endregion
    }
}
