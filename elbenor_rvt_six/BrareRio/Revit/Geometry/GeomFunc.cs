/*
 * Static geometry helpers for Revit: tolerance constants, point and value comparers, projection of
 * curves onto a plane, transform helpers for adaptive family instances, even sampling along a
 * curve, conversion of triangle meshes to open-shell solids, and coordinate-system marker
 * geometry. Projection deduplicates points with PointXYZComparer before refitting a curve. The
 * mesh converters share ShortCurveTolerance and add faces to a BRepBuilder one at a time,
 * finishing each before the next. The builder is finished once at the end, and a failed build
 * gives null.
 */
using Autodesk.Revit.DB;
using BrareRio.Utils;
using System;
using System.Linq;
using System.Collections.Generic;

using BrareRio.DBUtils;
using BrareRio.Utils;

namespace BrareRio.Revit.Geometry {
    public static partial class GeomFunc {
       
       
       
        public static readonly double GeomFunc_EPS = 1e-08;
        public static readonly double GeomFunc_EPS2 = 1e-4;
        public static readonly double GeomFunc_EPS_ANGLE = .001;
        public static readonly double GeomFunc_MinTol = .01;
        public static readonly double ShortCurveTolerance = 2.5602645572916664E-03;
        public static readonly double RebarShapeTolerance = 8.2020997375328083E-02;
        public static readonly double MaxDimension = 30000.0;
                
        /// <summary>
        /// Orders points by Z, then Y, then X. When isEqual treats a coordinate as equal, the next
        /// one decides, and only all three equal gives 0.
        /// </summary>
        public class XYZHeightComparer : IComparer<XYZ> {
            int IComparer<XYZ>.Compare(XYZ first, XYZ second) {
                if (first.Z.isEqual(second.Z)) {
                    if (first.Y.isEqual(second.Y)) {
                        if (first.X.isEqual(second.X)) {
                            return 0;
                        } else {
                            return first.X > second.X ? 1 : -1;
                        }
                    } else {
                        return first.Y > second.Y ? 1 : -1;
                    }
                } else {
                    return first.Z > second.Z ? 1 : -1;
                }
            }
        }
        
        
        /// <summary>
        /// Project points in to a nearest planar curve/line (used to compensate Revit inaccuracy)
        /// </summary>
        /// <param name="curves">List of curves to be projected to plane</param>
        /// <param name="plane">plane, to which curves will be projected</param>
        /// <param name="tol">tolerance that will be used for comparison of closed points</param>
        public static List<Curve> ProjectToPlane(List<Curve> curves, Plane plane, double tol = 1e-08) {
            // Each curve goes through the same steps as the single-curve overload below. Curves
            // that leave fewer than two distinct projected points, or that approximateCurve cannot
            // fit, are dropped silently.
            var ret = new List<Curve>();
            // Every point hashes alike, so Distinct compares each point with those already kept,
            // and the first point of each cluster within tol survives.
            var comparer = new PointXYZComparer(tol);
            
            foreach (var curve in curves) {
                var points = curve.Tessellate();
                var pts = points
                  .Select(pt => DBUtils.GeometryHelper.orthoProjectIntoPlane(plane, pt))
                  .ToList()
                  .Distinct(comparer).ToList();
                if (pts.Count >= 2) {
                    var line = approximateCurve(pts, tol, false, 0.001);
                    if (line != null) {
                        ret.Add(line);
                    }                    
                }
            }
            // An empty result comes back as null, not as an empty list.
            if (!ret.Any()) {
                return null;
            }
            return ret;
        }

        /// <summary>
        /// Tessellates, projects each point onto the plane, merges points within tol and refits one
        /// curve. A line perpendicular to the plane collapses to a single point and gives null, as
        /// does a failed refit.
        /// </summary>
        public static Curve ProjectToPlane(Curve cv, Plane plane, double tol = 1e-08) {
            var comparer = new PointXYZComparer(tol);
            var points = cv.Tessellate();
            var pts = points
              .Select(pt => DBUtils.GeometryHelper.orthoProjectIntoPlane(plane, pt))
              .ToList()
              .Distinct(comparer).ToList();
            if (pts.Count < 2) {
                return null;
            }
            var line = approximateCurve(pts, tol, false, 0.001);
            if (line == null) {
                return null;
            }
            return line;
        }

        /// <summary>
        /// Re-expresses shear, defined in the local frame of csys, in world space. A point is taken
        /// into local coordinates by the inverse, deformed, then mapped back out.
        /// </summary>
        public static Transform computeDeformstionMatrix(
            Transform csys, Transform shear) {
            // Identity stays identity under conjugation, so the inverse is never computed in that
            // case.
            if (shear.IsIdentity) {
                return shear;
            }
            var m = csys.Multiply(shear.Multiply(csys.Inverse));
            return m;
        }
        
        /// <summary>
        /// For an adaptive instance, shifts csys so its local origin lands on the first placement
        /// point. Otherwise, or when no placement point is found, or the point already sits at the
        /// origin within GeomFunc_EPS2, csys comes back unchanged. A null csys means the instance's
        /// total transform is used.
        /// </summary>
        public static Transform computeTransformationToOrigin(
            FamilyInstance item, Transform csys = null) {
            csys = csys ?? item.GetTotalTransform();            
            if (!AdaptiveComponentInstanceUtils.IsAdaptiveComponentInstance(item)) {
                return csys;
            }
            var referencePointIds = 
                AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds(item);
            if (!referencePointIds.Any()) {
                return csys;
            }
            var referencePoint = 
                item.Document.getElement<ReferencePoint>(referencePointIds.First());
            if (referencePoint == null) {
                return csys;
            }
            // Appending the local translation on the right makes the result map local (0,0,0) onto
            // the placement point. Example: csys translating by (10,0,0) and a point at (12,3,0)
            // give origin (2,3,0), and the result translates by (12,3,0).
            var origin = csys.Inverse.OfPoint(referencePoint.Position);
            if (origin.IsAlmostEqualTo(XYZ.Zero, GeomFunc_EPS2)) {
                return csys;            
            }
            var warpTransform = Transform.CreateTranslation(origin);
            csys = csys.Multiply(warpTransform);
            return csys;
        }

        /// <summary>
        /// Returns only the shift that computeTransformationToOrigin appends, so csys.Multiply of
        /// this result equals that method's result. Each fallback gives Identity, which keeps that
        /// relation true.
        /// </summary>
        public static Transform computeTransformationFromOrigin(
            FamilyInstance item, Transform csys = null) {
            csys = csys ?? item.GetTotalTransform();
            if (!AdaptiveComponentInstanceUtils.IsAdaptiveComponentInstance(item)) {
                return Transform.Identity;
            }
            var referencePointIds = 
                AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds(item);
            if (!referencePointIds.Any()) {
                return Transform.Identity;
            }
            var referencePoint = 
                item.Document.getElement<ReferencePoint>(referencePointIds.First());
            if (referencePoint == null) {
                return Transform.Identity;
            }
            var origin = csys.Inverse.OfPoint(referencePoint.Position);
            if (origin.IsAlmostEqualTo(XYZ.Zero, GeomFunc_EPS2)) {
                return Transform.Identity;            
            }
            var warpTransform = Transform.CreateTranslation(origin);
            return warpTransform;
        }

        /// <summary>
        /// Samples nPts points evenly spaced in normalized parameter, with both ends included;
        /// fewer than two requested gives an empty list. Example: nPts = 3 on a bound curve
        /// evaluates at 0, 0.5 and 1.
        /// </summary>
        public static List<XYZ> getPoints(Curve curve, int nPts) {
            if (nPts < 2) {
                return new List<XYZ>();
            }
            var p0 = curve.ComputeNormalizedParameter(curve.GetEndParameter(0));
            var p1 = curve.ComputeNormalizedParameter(curve.GetEndParameter(1));
            var d = (p1 - p0) / (nPts - 1);
            var ret = new List<XYZ>();
            for (var i = 0; i < nPts; ++i) {
                var dAtI = p0 + i * d;
                var pt = curve.Evaluate(dAtI, true);
                ret.Add(pt);
            }
            return ret;
        }
                
        /// <summary>
        /// Orders points by X, then Y, then Z, each compared through isEqual, so points that differ
        /// only below that tolerance compare as 0.
        /// </summary>
        public class XYZlengthComparer : IComparer<XYZ> {
            int IComparer<XYZ>.Compare(XYZ first, XYZ second) {
                if (first.X.isEqual(second.X)) {
                    if (first.Y.isEqual(second.Y)) {
                        if (first.Z.isEqual(second.Z)) {
                            return 0;
                        } else {
                            return first.Z > second.Z ? 1 : -1;
                        }
                    } else {
                        return first.Y > second.Y ? 1 : -1;
                    }
                } else {
                    return first.X > second.X ? 1 : -1;
                }
            }
        }
        
        /// <summary>
        /// Keeps only Mesh objects found directly in the element, in enumeration order. Nested
        /// instance geometry is not searched.
        /// </summary>
        public static List<Mesh> collectMeshGeometry(this GeometryElement geoElement) {
            var meshList = new List<Mesh>();
            foreach (var item in geoElement) {
                if (item is Mesh) {
                    meshList.Add(item as Mesh);
                }
            }
            return meshList;
        }

        /// <summary>
        /// Adds every kept triangle of every mesh as its own planar face with its own new edges. No
        /// edge is shared between faces, so the faces are not joined along common sides.
        /// </summary>
        public static Solid toSolid(this List<Mesh> meshes) {
            var brepBuilder = new BRepBuilder(BRepType.OpenShell);
            foreach (var mesh in meshes) {
                var triangles = new List<SubTriangle>(mesh.NumTriangles);
                
                // Triangle indices come back unsigned and are cast to int to index this copied
                // vertex list.
                var vertices = new List<XYZ>(mesh.Vertices);
                var pts = vertices.AsReadOnly();
                for (var i = 0; i < mesh.NumTriangles; ++i) {
                    var tr = mesh.get_Triangle(i);
                    var p1 = pts[(int)tr.get_Index(0)];
                    var p2 = pts[(int)tr.get_Index(1)];
                    var p3 = pts[(int)tr.get_Index(2)];
                    // Any side at or below ShortCurveTolerance skips the triangle, so no such
                    // short edge reaches BRepBuilder. Triangles failing the SubTriangle validity
                    // check are skipped too.
                    var found  = BrareRio.Utils.Math.isLessOrEqual(p1.DistanceTo(p2), ShortCurveTolerance) ||
                        BrareRio.Utils.Math.isLessOrEqual(p1.DistanceTo(p3), ShortCurveTolerance) || 
                        BrareRio.Utils.Math.isLessOrEqual(p2.DistanceTo(p3), ShortCurveTolerance);
                    // exclude too short lines
                    if (!found) {
                        // initSubTriangle is called before Plane, the bounding box and the
                        // boundary are read below.
                        var subTriangle = new SubTriangle(
                          pts, (int)tr.get_Index(0), (int)tr.get_Index(1), (int)tr.get_Index(2));
                        if (subTriangle.IsValid) {
                            subTriangle.initSubTriangle();
                            triangles.Add(subTriangle);
                        } else {
                            continue;
                        }
                    }
                }
                foreach (var subTriangle in triangles) {
                    // The surface is the triangle's plane bounded by its local box. The false
                    // passed to AddFace leaves the face orientation unreversed.
                    var faceBuilder = BRepBuilderSurfaceGeometry.Create(
                      subTriangle.Plane, subTriangle.getLocalBoundingBox());
                    var faceId = brepBuilder.AddFace(faceBuilder, false);
                    var outerLoopId = brepBuilder.AddLoop(faceId);
                    var lines = subTriangle.getBoundary();
                    var geomIds = new List<BRepBuilderGeometryId>();
                    foreach (var line in lines) {
                        var edgeGeom = BRepBuilderEdgeGeometry.Create(line);
                        var edgeGeomId = brepBuilder.AddEdge(edgeGeom);
                        geomIds.Add(edgeGeomId);
                    }
                    // Coedges follow getBoundary's order, unreversed, so that order has to run
                    // head to tail around the loop for FinishLoop.
                    foreach (var geomId in geomIds) {
                        brepBuilder.AddCoEdge(outerLoopId, geomId, false);
                    }
                    brepBuilder.FinishLoop(outerLoopId);
                    brepBuilder.FinishFace(faceId);
                }
            }
            // Only the Failure outcome yields null; any other outcome returns the result.
            var outcome = brepBuilder.Finish();
            if (outcome == BRepBuilderOutcome.Failure) {
                return null;
            }
            return brepBuilder.GetResult();
        }

        /// <summary>
        /// Same face-per-triangle construction as the Mesh overload, with every shell component
        /// feeding one builder and one result.
        /// </summary>
        public static Solid toSolid(TriangulatedSolidOrShell mesh) {
            var brepBuilder = new BRepBuilder(BRepType.OpenShell);
            for (var x = 0; x < mesh.ShellComponentCount; ++x) {
                var shell = mesh.GetShellComponent(x);
                var triangles = new List<SubTriangle>(shell.TriangleCount);
                var vertices = new List<XYZ>(shell.VertexCount);
                for (var i = 0; i < shell.VertexCount; ++i) {
                    vertices.Add(shell.GetVertex(i));
                }
                var pts = vertices.AsReadOnly();
                for (var i = 0; i < shell.TriangleCount; ++i) {
                    var tr = shell.GetTriangle(i);
                    var p1 = pts[tr.VertexIndex0];
                    var p2 = pts[tr.VertexIndex1];
                    var p3 = pts[tr.VertexIndex2];
                    var found = BrareRio.Utils.Math.isLessOrEqual(p1.DistanceTo(p2), ShortCurveTolerance) ||
                        BrareRio.Utils.Math.isLessOrEqual(p1.DistanceTo(p3), ShortCurveTolerance) ||
                        BrareRio.Utils.Math.isLessOrEqual(p2.DistanceTo(p3), ShortCurveTolerance);
                    // exclude too short lines
                    if (!found) {
                        var subTriangle = new SubTriangle(
                          pts, tr.VertexIndex0, tr.VertexIndex1, tr.VertexIndex2);
                        if (subTriangle.IsValid) {
                            subTriangle.initSubTriangle();
                            triangles.Add(subTriangle);
                        } else {
                            continue;
                        }
                    }
                }
                foreach (var subTriangle in triangles) {
                    var faceBuilder = BRepBuilderSurfaceGeometry.Create(
                      subTriangle.Plane, subTriangle.getLocalBoundingBox());
                    var faceId = brepBuilder.AddFace(faceBuilder, false);
                    var outerLoopId = brepBuilder.AddLoop(faceId);
                    var lines = subTriangle.getBoundary();
                    var geomIds = new List<BRepBuilderGeometryId>();
                    foreach (var line in lines) {
                        var edgeGeom = BRepBuilderEdgeGeometry.Create(line);
                        var edgeGeomId = brepBuilder.AddEdge(edgeGeom);
                        geomIds.Add(edgeGeomId);
                    }
                    foreach (var geomId in geomIds) {
                        brepBuilder.AddCoEdge(outerLoopId, geomId, false);
                    }
                    brepBuilder.FinishLoop(outerLoopId);
                    brepBuilder.FinishFace(faceId);
                }
  
            }
            var outcome = brepBuilder.Finish();
            if (outcome == BRepBuilderOutcome.Failure) {
                return null;
            }
            return brepBuilder.GetResult();
        }

        private class CopyMaterialNamesHandler : IDuplicateTypeNamesHandler {
            public DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args) {
                return DuplicateTypeAction.UseDestinationTypes;
            }
        }
        
        #region Math Helper
        public class SofEqualityComparer : IEqualityComparer<double> {
            private double m_localTol;
            public SofEqualityComparer(double tol) {
                m_localTol = tol;
            }
            public bool Equals(double x, double y) {
                return x.isAlmostEqualTo(y, m_localTol);
            }
            public int GetHashCode(double val) {
                // Rounds to four places before hashing, so 1.23456 and 1.23461 both hash as
                // 1.2346.
                return System.Math.Round(val, 4).GetHashCode();
            }
        }
        
        public class SofXYZcomparer : IEqualityComparer<XYZ> {
            private double m_localTol;
            public SofXYZcomparer(double tol = 1e-6) {
                m_localTol = tol;
            }

            public bool Equals(XYZ a, XYZ b) {
                return a.IsAlmostEqualTo(b, m_localTol);
            }

            public int GetHashCode(XYZ val) {
                // Points within tol can fall in neighbouring grid cells, so the hash is constant
                // and Equals decides.
                return 0;
            }
        }
        
        /// <summary>
        /// UV counterpart of SofXYZcomparer, with a 1e-4 default tolerance; Equals alone decides
        /// equality.
        /// </summary>
        public class SofUVcomparer : IEqualityComparer<UV> {
            private double m_localTol;
            public SofUVcomparer(double tol = 1e-4) {
                m_localTol = tol;
            }
            
            public bool Equals(UV a, UV b) {
                return a.IsAlmostEqualTo(b, m_localTol);
            }

            public int GetHashCode(UV val) {
                return 0;
            }
        }
        #endregion
        #region Geometry Creation
        /// <summary>
        /// Builds a marker made of a square face in the BasisY/BasisZ plane, 10 units on a side
        /// around the origin, plus three arrows along the axes. Any null material id becomes
        /// InvalidElementId.
        /// </summary>
        public static List<GeometryObject> CreateCoordinateSystemGeometry(
            Transform sys,
            ElementId faceMatId = null,
            ElementId xMatId = null, 
            ElementId yMatId = null, 
            ElementId zMatId = null ) {
            var size = .5;
            var s1 = createPlanarFace(
                sys.Origin, sys.BasisY, sys.BasisZ, 5.0, 
                faceMatId ?? ElementId.InvalidElementId);
            // create3DAxis revolves about the frame's third direction, so each frame puts its axis
            // last: BasisZ for zMatId, BasisX for xMatId and BasisY for yMatId. Cyclic shifts keep
            // the source basis's handedness.
            var s2 = create3DAxis(
              new Frame(sys.Origin, sys.BasisX, sys.BasisY, sys.BasisZ), size,
              zMatId ?? ElementId.InvalidElementId);
            var s3 = create3DAxis(
              new Frame(sys.Origin, sys.BasisY, sys.BasisZ, sys.BasisX), size,
              xMatId ?? ElementId.InvalidElementId);
            var s4 = create3DAxis(
              new Frame(sys.Origin, sys.BasisZ, sys.BasisX, sys.BasisY), size,
              yMatId ?? ElementId.InvalidElementId);
            var ret = new List<GeometryObject>() { s1, s2, s3, s4 };
            return ret;
        }

        private static Solid createPlanarFace(
            XYZ origin, XYZ dir1, XYZ dir2,  double size = 10.0, ElementId matId = null) {
            // With normalized directions, size is a true half-width, so size 5 gives a 10 by 10
            // square. p1 repeats at the end to close the loop.
            dir1 = dir1.Normalize();
            dir2 = dir2.Normalize();
            var p1 = origin + size * dir1 + size * dir2;
            var p2 = origin - size * dir1 + size * dir2;
            var p3 = origin - size * dir1 - size * dir2;
            var p4 = origin + size * dir1 - size * dir2;
            var pts = new List<XYZ>() {p1, p2, p3, p4, p1};
            var curves = pts.Incremental(Line.CreateBound).Cast<Curve>().ToList();
            return createFaceAsSolid(curves, null, matId);
        }

        /// <summary>
        /// Draws a closed arrow profile in the frame's X-Z plane and revolves it a full turn about
        /// its Z axis, giving a shaft topped by a cone.
        /// </summary>
        private static Solid create3DAxis(Frame frame, double size, ElementId matId ) {
            //init
            var lambda =  .5 * size;
            var headLength  = 3.0 * size;
            var shaftRadius  = 0.1 * size;
            var shaftLength  = 6.0 * size;
            var originOffset = 0.0;

            //produce coordinates
            frame.Origin = frame.Origin + frame.BasisZ * (originOffset);
            // For size 0.5, the shaft has radius 0.05 and runs to height 3. The cone base has
            // radius 0.25, and the tip sits on the axis at 4.5. l5 runs down the axis back to the
            // origin.
            var p1 = frame.Origin;
            var p2 = p1 + shaftRadius * frame.BasisX;
            var p3 = p2 + shaftLength * frame.BasisZ;
            var p4 = p3 + (lambda - shaftRadius) * frame.BasisX;
            var p5 = p4 + headLength * frame.BasisZ - lambda * frame.BasisX;
            
            //create the "Axis" as outer loop            
            var l1 = Line.CreateBound(p1, p2);
            var l2 = Line.CreateBound(p2, p3);
            var l3 = Line.CreateBound(p3, p4);
            var l4 = Line.CreateBound(p4, p5);
            var l5 = Line.CreateBound(p5, p1);
            var outloop = new CurveLoop();            
            outloop.Append(l1 );
            outloop.Append(l2 );
            outloop.Append(l3 );
            outloop.Append(l4 );
            outloop.Append(l5 );
            var loopList = new List<CurveLoop>() { outloop };

            // rotate  the Axis around the lhs
            var p = new SolidOptions(matId, ElementId.InvalidElementId);
            var resultSolid = GeometryCreationUtilities.CreateRevolvedGeometry(
                frame, loopList, 0.0, 2 * System.Math.PI, p);
            return resultSolid;

        }
        #endregion
    }
}
