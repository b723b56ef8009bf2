/*
 * Projects element edges and faces into a two-dimensional station-and-elevation frame, either
 * through the host faces in m_hostFaces or along the curve held in m_alignment. The ExtendedEdge
 * overload of computeProjectedGeometry is the main entry. For each host face it picks a face-based
 * or alignment-based projection according to m_mode, and it can send curves that miss to a
 * far-clip path. The face-based path takes a per-face Transform from m_xForms, keyed by the face's
 * hash code, and places points along m_curve. The alignment path maps points to stations inside
 * m_intrvl. When Parallel is set, m_alignment and m_intrvl are read under locks, and Abort is
 * polled inside the loops.
 */
using Autodesk.Revit.DB;
using BrareRio.Geometry;
using BrareRio.Revit.Geometry;
using BrareRio.DBUtils;
using BrareRio.Revit.ExtensionMethods;
using System;
using System.Collections.Generic;
using System.Linq;
using Curve = Autodesk.Revit.DB.Curve;
using Line = Autodesk.Revit.DB.Line;
using Plane = Autodesk.Revit.DB.Plane;
using SofApp = BrareRio.Application;
using static BrareRio.Utils.Math;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Provides functionalities to project Geometry into host faces
    /// </summary>
    public partial class GeometryProjector:TaskReporter
    {
        /// <summary>
        /// Approximates input face fc by planar faces
        /// </summary>
        private List<Autodesk.Revit.DB.Face> toPlanarFaces(Autodesk.Revit.DB.Face fc)
        {
            // The faces returned here come from SubdividedSurface.approximateRevitFaces, with 0.5
            // passed as its second argument as it stands.
            SubdividedSurface subdSrfc = new SubdividedSurface(fc, 0.5);
            return subdSrfc.approximateRevitFaces();
        }

        /// <summary>
        /// Only each face's outer boundary curves are used to build its solid, so any holes are
        /// ignored; a face whose solid comes back null is dropped, so the result can be shorter
        /// than the input.
        /// </summary>
        private List<Solid> asSolid(IEnumerable<Face> faces)
        {
            List<Solid> asSolid = new List<Solid>();
            foreach (var it in faces)
            {
                var preparedFc = new Sof_Face<Face>(it);

                // Create solid
                var solid =GeomFunc.createFaceAsSolid(preparedFc.OuterCurves, it.GetSurface());
                if (solid != null)
                {
                    asSolid.Add(solid);
                }
            }

            return asSolid;
        }

        /// <summary>
        /// Splits faces approxiating surfaces
        /// </summary>
        private List<Face> cleanFaces(IEnumerable<Face> faces)
        {
            // A face with a single outer loop passes through unchanged; any other face becomes one
            // face for its outer loop plus one separate face per inner loop, so holes turn into
            // faces of their own.
            List<Face> valid = new List<Face>();
            foreach (var fc in faces)
            {                
                if (!(fc is PlanarFace))
                {
                    // Non-planar faces are rebuilt through the BRep builder on the face's own
                    // surface, because no single plane carries their loops; null results are
                    // skipped.
                    var preparedFc = new Sof_Face<Face>(fc);
                    if (preparedFc.isSingleOuterLoop())
                    {                        
                        valid.Add(fc);
                        continue;
                    }
                    var newFace = GeomFunc.createFaceUsingBRep(preparedFc.OuterCurves, fc.GetSurface());
                    if (newFace != null)
                    {
                        valid.Add(newFace);
                    }
                    preparedFc.InnerCurves.ForEach(it => {
                        var niceface = GeomFunc.createFaceUsingBRep(it, fc.GetSurface());
                        if (niceface != null)
                        {
                            valid.Add(niceface);
                        }
                        
                    });
                }
                else
                {
                    // Planar faces are rebuilt on a plane through the face origin with the face
                    // normal, and the outer and inner loop faces are added as returned.
                    var preparedFc = new Sof_Face<PlanarFace>((PlanarFace) fc);
                    if (preparedFc.isSingleOuterLoop())
                    {
                        valid.Add(fc);
                        continue;
                    }
                    // Create a new face with outerCurves 
                    var newFace = GeomFunc.createFace
                        (preparedFc.OuterCurves, Plane.CreateByNormalAndOrigin(preparedFc.Normal, 
                            ((PlanarFace)fc).Origin));
                    // Split new face into several
                    valid.Add(newFace);
                    preparedFc.InnerCurves.ForEach(it =>
                    {
                        valid.Add(GeomFunc.createFace
                        (it, Plane.CreateByNormalAndOrigin(preparedFc.Normal,
                            ((PlanarFace)fc).Origin)));
                    });
                }                
            }

            return valid;
        }



        /// <summary>
        /// Computes the projected geometry into the faces hosted in faces argument
        /// </summary>
        private List<Curve> computeProjectedGeometry(Face fc)
        {
            // Each host face that touches fc contributes curves: an intersection lying on fc is
            // projected directly. Otherwise a curved fc is split into pieces, and each piece is
            // retried.
            List<Curve> valid = new List<Curve>();
            foreach (var it in m_hostFaces)
            {
                // Abort is polled once per host face, so a cancel returns the curves gathered so
                // far.
                if (Abort)
                    break;

                var result = it.Intersect(fc, out Curve intCurve);
                if (result != FaceIntersectionFaceResult.NonIntersecting)
                {
                    // Remove intCurve if lies on It
                    if (!liesInFace(fc, intCurve))
                    {
                        // A planar fc whose intersection curve does not lie on it contributes
                        // nothing for this host face; only curved faces get the subdivision retry.
                        if (fc is PlanarFace) continue;

                        // Qucik check whether face and candidate intersect at bbox level.
                        if (intersectFaceBoundingBox(it, fc))
                        {
                            // A null result from getOrCreateSubDivededFace skips this host face.
                            var fcs = getOrCreateSubDivededFace(fc);
                            if (fcs == null)
                                continue;
                            foreach (Face it2 in fcs)
                            {
                                // Each piece is intersected with the same host face. The curve is
                                // kept only when it lies on that piece, which filters out curves
                                // that merely touch it.
                                result = it.Intersect(it2, out intCurve);
                                if (result == FaceIntersectionFaceResult.NonIntersecting)
                                    continue;
                                if(liesInFace(it2, intCurve))
                                {
                                    var subPg = computeProjectedGeometry(it, intCurve);
                                    if (subPg != null && subPg.Any())
                                        valid.AddRange(subPg);
                                }
                            }
                        }
                        continue;
                        
                    }

                    // The face-based overload maps the intersection into the frame of host face
                    // it.
                    var pg = computeProjectedGeometry(it, intCurve);
                    if (pg != null && pg.Any())
                        valid.AddRange(pg);
                }
            }
            return valid;
        }

        /// <summary>
        /// Builds a 3D box for each face from the two corners of its UV box and draws them into
        /// m_revitDocument, the first under OST_Lines and the second under OST_Floors.
        /// </summary>
        private void createBoundingBox(Face fc, Face other)
        {
            var bbox0 = fc.GetBoundingBox();
            var bcbox0 = new BoundingBoxXYZ() { Max = fc.Evaluate(bbox0.Max) };
            bcbox0.Min = bcbox0.Max;
            bcbox0.insert(fc.Evaluate(bbox0.Min));

            var bbox1 = other.GetBoundingBox();
            var bcbox1 = new BoundingBoxXYZ() { Max = other.Evaluate(bbox1.Max) };
            bcbox1.Min = bcbox1.Max;
            bcbox1.insert(other.Evaluate(bbox1.Min));

            GeomFunc.drawBoundingBox(m_revitDocument, bcbox0, BuiltInCategory.OST_Lines);
            GeomFunc.drawBoundingBox(m_revitDocument, bcbox1, BuiltInCategory.OST_Floors);
        }

        /// <summary>
        /// A rough 3D box of the face: its UV box evaluated at the two corners, with the points of
        /// its triangulation added.
        /// </summary>
        private static BoundingBoxXYZ faceBox(Face face)
        {
            var uvBox = face.GetBoundingBox();
            // Setting Min equal to Max makes a zero-size box at the first corner, and insert then
            // grows it to hold the second.
            var box = new BoundingBoxXYZ() { Max = face.Evaluate(uvBox.Max) };
            box.Min = box.Max;
            box.insert(face.Evaluate(uvBox.Min));
            // The triangulation vertices are added because the two UV corners alone can miss a
            // curved face's bulge; for a cylindrical arc face the corners sit at the arc ends
            // while its middle lies outside their box.
            foreach (var v in face.Triangulate().Vertices) box.insert(v);
            return box;
        }

        /// <summary>
        /// Returns whether the bounding boxes of fc and other intersect.
        /// Computes bounding boxes at 2D level for better accuracy. 
        /// </summary>
        private bool intersectFaceBoundingBox(Face fc, Face other)
        {
            var bcbox0 = faceBox(fc);
            var bcbox1 = faceBox(other);

            // The 3D boxes, compared with a 0.1 tolerance, are only a coarse filter; when they
            // overlap, a second test is run in plan.
            if (bcbox0.intersects(bcbox1, 0.1))// Bigger tolerance
            {
                // The outer boundary polylines are projected onto the Z = 0 plane, so the rebuilt
                // boxes are flat and the second test ignores elevation.
                Plane pl = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);

                var pp0 = new Sof_Face<Face>(fc).OuterCurves.toPolyline()
                    .Select(pt => GeometryHelper.orthoProjectIntoPlane(pl, pt)).ToList();
                var pp1 = new Sof_Face<Face>(other).OuterCurves.toPolyline()
                    .Select(pt => GeometryHelper.orthoProjectIntoPlane(pl, pt)).ToList();
                // The same box objects are reset to the first projected point and regrown,
                // replacing the 3D extents.
                bcbox0.Max = pp0.First();
                bcbox0.Min = bcbox0.Max;
                pp0.ForEach(pt => bcbox0.insert(pt));
                bcbox1.Max = pp1.First();
                bcbox1.Min = bcbox1.Max;
                pp1.ForEach(pt => bcbox1.insert(pt));
                return bcbox0.intersects(bcbox1, 0.1);
            }
            else
            {
                return false;
            }
        }

        private bool intersectFace(Face fc, EdgeArray edges)
        {
            // Returns true at the first edge whose curve is not disjoint from fc; an empty
            // EdgeArray yields false.
            foreach (Edge it in edges)
            {
                if (fc.Intersect(it.AsCurve()) != SetComparisonResult.Disjoint)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if input curve lies in face.
        /// Accuracy level 3 by default. Check only start, mid-parameter and endpoint for revit curves
        /// </summary>
        /// <param name="n">Accuracy</param>
        private bool liesInFace(Face fc, Curve curve, int n=3)
        {
            // The tolerance is looser when m_isUsingApproximation is set, since approximated faces
            // deviate from the true surface.
            double tol = m_isUsingApproximation? c_appx_distance_tol:c_face_distance_tol;
            // Samples n evenly spaced normalized parameters; with n = 3, dist = 0.5 and the points
            // are at 0, 0.5 and 1, so n should be 2 or more.
            var dist = 1.0 / (n - 1);
            for (int i = 0; i < n; i++)
            {
                var pt = curve.Evaluate(i * dist, true);
                var ir = fc.Project(pt);
                // A point whose projection misses the face returns null and fails the test, just
                // like a point beyond tol.
                if (ir == null || ir.Distance > tol)
                    return false;
            }
            return true;
        }

        private bool liesOnBaseCurve(Curve curve, int n = 3)
        {
            // The curve passes when every sample, flattened to XY, finds its nearest point on
            // m_alignment within tol. Here tol is |InterpolationTolerance| plus the face or
            // approximation tolerance, so Z plays no part.
            double tol = Math.Abs(InterpolationTolerance) + (m_isUsingApproximation ? c_appx_distance_tol : c_face_distance_tol);
            var dist = 1.0 / (n - 1);
            for (int i = 0; i < n; i++)
            {
                var pt = curve.Evaluate(i * dist, true);
                double finalSt = 0;
                double finalDistSq = 0;
                if (Parallel)
                {
                    // m_alignment is shared across threads when Parallel is set, so each nearest
                    // query is serialised by this lock.
                    lock (m_alignment)
                    {
                        m_alignment.nearest(new Point3d(pt.X, pt.Y, 0), ref finalSt, ref finalDistSq);
                    }
                }
                else
                {
                    m_alignment.nearest(new Point3d(pt.X, pt.Y, 0), ref finalSt, ref finalDistSq);
                }

                if (finalDistSq > tol)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Computes the projected geometry using an input curve.
        /// Asumes that the general direction of the curve coincides with Revit's global X direction.
        /// Asumes that input curve lies in face.  
        /// Projected geometry path lies in face.
        /// Different scale in X and Y is supported.
        /// </summary>
        private List<Autodesk.Revit.DB.Curve> computeProjectedGeometry(Face face, Autodesk.Revit.DB.Curve inter)
        {
            // Without a Transform registered in m_xForms for this face's hash code, the face
            // cannot be placed and null is returned.
            if (!m_xForms.TryGetValue(face.GetHashCode(), out Transform trf))
                return null;

            var pts = new List<XYZ>();
            foreach (var it in inter.Tessellate())
            {
                if (Abort)
                    break;
                var ir = face.Project(it);
                if (ir != null && ir.UVPoint!=null)
                {
                    var uv = ir.UVPoint;
                    // Fix scale by using derivatives
                    var der = face.ComputeDerivatives(uv);
                    // Scaling U and V by the lengths of the derivative basis vectors turns
                    // parameter units into approximate lengths at that point, which lets X and Y
                    // use different scales.
                    var fixedPt = new XYZ
                        (uv.U * der.BasisX.GetLength(), uv.V * der.BasisY.GetLength(), 0);
                    var orig = trf.OfPoint(fixedPt);
                    // Points that cannot be projected onto m_curve are dropped.
                    if (m_curve.project(it, out double param))
                    {
                        var sP = m_curve.getEndPoint(0);
                        // The translation replaces X with the station along m_curve, taken as
                        // param times its length plus the start point, and replaces Z with the
                        // start Z. For example, length 100, param 0.25, start (10, 5, 2) and orig
                        // (3, 7, 4) give (35, 12, 2).
                        var mvN = Transform.CreateTranslation(m_curve.length() * param * XYZ.BasisX + sP - orig.X * XYZ.BasisX - orig.Z * XYZ.BasisZ);
                        orig = mvN.OfPoint(orig);
                        pts.Add(orig);
                    }
                }                
            }
            // At least two points are needed to build a polycurve; collinear points are removed
            // with a 1e-8 tolerance before it is approximated by lines.
            if (pts.Count < 2)
                return null;
            var pc = PolyCurve.create(pts.removeCollinerarPoints(1e-8));
            if (pc == null)
                return null;
            return pc.approximateLines();
        }

        private bool liesInFaceInfluenceArea(Face fc, Curve curve, double maxDist)
        {
            // Unlike liesInFace, every tessellation point is checked, against a caller-given
            // maxDist.
            var pts = curve.Tessellate();
            foreach (var pt in pts)
            {
                var ir = fc.Project(pt);
                if (ir == null || ir.Distance > maxDist)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Computes projected Geometry as Curve approximated in segments
        /// </summary>
        private Dictionary<ProjectionType, IEnumerable<GeometryObject>> computeProjectedGeometry(int elemId,  Autodesk.Revit.DB.Edge edg)
        {
            Curve inter= edg.AsCurve();
            // Edg is left null, so computeGeometryProjectedIntoFace will not look for a hosting
            // face for this curve.
            return computeProjectedGeometry(elemId, new ExtendedEdge() { Curve = inter, Edg = null });
        }

        private Dictionary<ProjectionType, IEnumerable<GeometryObject>> computeProjectedGeometry(int elemId, ExtendedEdge inter)
        {
            // Mode 1, compute geometry using associated curve.
            var modelProj = new List<Curve>();
            var farClipProj = new List<Curve>();
            var faces = new List<Face>();
            foreach (var it in m_hostFaces)
            {
                // In CurveBasedSolidIntersection mode the test uses the base curve and does not
                // depend on the host face, so the loop breaks after the first host face either
                // way. Other modes test the curve against each host face.
                if ((m_mode == ProjectionMethod.CurveBasedSolidIntersection && !liesOnBaseCurve(inter.Curve)) || 
                    (m_mode != ProjectionMethod.CurveBasedSolidIntersection && !liesInFace(it, inter.Curve)) )
                {
                    // A curve that fails goes to the far-clip path only when ConsiderSectionOffset
                    // is set and either nothing is selected or elemId is in SectionOffsetElements.
                    // That path returns (null, null) outside CurveBasedSolidIntersection mode.
                    if (    ConsiderSectionOffset &&
                            (!HasSelection ||
                             SectionOffsetElements.Contains(elemId)))
                    {
                        var pp = computeGeometryProjectedIntoFace(inter);

                        var approx = pp.Item1;
                        var res = pp.Item2;
                        if (approx != null && approx.Any())
                        {
                            farClipProj.AddRange(approx);
                        }

                        if (!(res is null))
                        {
                            faces.Add(res);
                        }
                    }
                    if (m_mode == ProjectionMethod.CurveBasedSolidIntersection) break;
                    continue;
                }
                // SolidSubstraction uses the face-based overload; every other mode uses the
                // alignment overload, which returns null unless the mode is
                // CurveBasedSolidIntersection.
                var approxO = m_mode == ProjectionMethod.SolidSubstraction ?
                    computeProjectedGeometry(it, inter.Curve) : computeProjectedGeometry(inter.Curve);
                if (approxO != null && approxO.Any())
                {
                    modelProj.AddRange(approxO);
                }
                if (m_mode == ProjectionMethod.CurveBasedSolidIntersection) break;
            }
            // A key is added only when its list is non-empty, so a curve that projects nowhere
            // yields an empty dictionary.
            var selected= new Dictionary<ProjectionType, IEnumerable<GeometryObject>>();
            if (modelProj.Any())
            {
                selected[ProjectionType.Cut] = modelProj.Cast<GeometryObject>();
            }
            if (ConsiderSectionOffset && farClipProj.Any())
            {
                selected[ProjectionType.FarClip] = farClipProj.Cast<GeometryObject>();
                
            }
            if (ConsiderSectionOffset &&  faces.Any())
            {
                    selected[ProjectionType.FaceVariance] = faces.Cast<GeometryObject>();
                
            }
            
            return selected;
        }

        private (List<Curve>, Autodesk.Revit.DB.Face) computeGeometryProjectedIntoFace(ExtendedEdge inter)
        {
            // Only CurveBasedSolidIntersection mode produces output here.
            if (m_mode != ProjectionMethod.CurveBasedSolidIntersection)
            {
                return (null, null);
            }
            var pts = new List<XYZ>();
            Interval intrvl;
            if (Parallel)
            {
                // The interval bounds are copied under the lock, so the loop works on a private
                // snapshot of m_intrvl.
                lock (m_intrvl)
                {
                    intrvl= new Interval(m_intrvl.minVal(), m_intrvl.maxVal());
                }
            }
            else
            {
                intrvl = new Interval(m_intrvl.minVal(), m_intrvl.maxVal());
            }
            foreach (var xyz in inter.Curve.Tessellate())
            {
                var proj = new XYZ(xyz.X, xyz.Y, 0);
                double t = 0;
                double m = 0;
                Point3d pt = new Point3d(proj.X, proj.Y, 0);
                if (Parallel)
                {
                    lock (m_alignment)
                    {

                        // The nearest query returns the station t on m_alignment for the point
                        // flattened to XY. In this locked branch a NaN station is logged and the
                        // point skipped.
                        m_alignment.nearest(pt, ref t, ref m, Curve3d.EvaluationMode.Source);
                        if (Double.IsNaN(t))
                        {
                            SofApp.Instance.logCritical($"Error computing projected Geometry into Face- {t} {proj.X} {proj.Y} {m}");
                            continue;
                        }
                        if (!m_isAlignmnetCurve)
                        {
                            // When m_isAlignmnetCurve is false, t is passed through
                            // computeDistanceInBaseCurve with the interval start before the range
                            // check.
                            t = computeDistanceInBaseCurve(intrvl.minVal(), t);
                        }
                    }
                }
                else
                {
                    m_alignment.nearest(pt, ref t, ref m, Curve3d.EvaluationMode.Source);
                    
                    if (!m_isAlignmnetCurve)
                    {
                        t = computeDistanceInBaseCurve(intrvl.minVal(), t);
                    }
                }
                //Parameter t in baseCurve
                if (!intrvl.contains(t, c_face_distance_tol))
                {
                    continue;
                }
                

                // For the interval [100, 250] and t = 130, u is 30, or 120 with ReverseStations.
                // The point becomes (u, original Z, 0), with station across and elevation up.
                var u = ReverseStations? intrvl.maxVal() - t : t - intrvl.minVal();
                var p = new XYZ(u, xyz.Z, 0);
                pts.Add(p);
            }
            // When fewer than two points survive the c_tol preprocessing, there is no curve to
            // build.
            pts = pts.preprocessAccordingRevitCurveTolerance(c_tol);
            if (pts.Count < 2)
                return (null, null);

            Autodesk.Revit.DB.Face fc = null;
            var pc = PolyCurve.create(pts.removeCollinerarPoints(1e-8));
            var lastPt = pc?.getEndPoint(1);
            // The hosting-face branch runs when creation failed or when any segment before the
            // last passes within c_tol of the final point, meaning the curve returns onto itself.
            // Only a null pc is rebuilt, from points sorted by u.
            if (pc == null ||
                pc.Curves.Take(pc.Curves.Count() - 1).Any(cv=> cv.Distance(lastPt).isEqual(0, c_tol)))
            {
                pc = pc ?? PolyCurve.create
                    (pts.OrderBy(pt => pt.X).ToList().removeCollinerarPoints(1e-8));
                if(pc==null)
                    return (null, null);
                // For a non-line curve from a real edge, the adjacent face is fc1 unless the
                // curve's defined normal is parallel to fc1's normal at 0.5, in which case it is
                // fc2. Planar choices are discarded, so only curved faces are reported.
                if (inter.Edg != null && !(inter.Curve is Line)) // take hosting
                {
                    var normal = GeomFunc.defineNormal(inter.Curve);
                    Autodesk.Revit.DB.Face fc1 = inter.Edg.GetFace(0);
                    Autodesk.Revit.DB.Face fc2 = inter.Edg.GetFace(1);
                    fc = normal.isParallel(fc1.ComputeNormal(GeomFunc.getPointUVonFace(fc1, 0.5))) ?
                                fc2 : fc1;
                    if (fc is PlanarFace)
                        fc = null;
                }
            }
            // The second item becomes the FaceVariance entry in the caller, while the lines feed
            // FarClip.
            return (pc.approximateLines(), fc);
        }

        private List<Curve> computeProjectedGeometry(Autodesk.Revit.DB.Curve inter)
        {
            // Like computeGeometryProjectedIntoFace, this works only in
            // CurveBasedSolidIntersection mode and snapshots m_intrvl first.
            if (m_mode != ProjectionMethod.CurveBasedSolidIntersection)
            {
                return null;
            }
            var pts = new List<XYZ>();
            Interval intrvl;
            if (Parallel)
            {
                lock (m_intrvl)
                {
                    intrvl = new Interval(m_intrvl.minVal(), m_intrvl.maxVal());
                }
            }
            else
            {
                intrvl = new Interval(m_intrvl.minVal(), m_intrvl.maxVal());
            }
            foreach (var pt in inter.Tessellate())
            {
                // Each tessellation point is mapped to station and elevation by the point
                // overload; points it rejects are dropped.
                var final = computeProjectedGeometry(pt, intrvl);
                
                if (final != null)
                    pts.Add(final);
            }

            pts = pts.preprocessAccordingRevitCurveTolerance(c_tol);
            if (pts.Count < 2)
                return null;

            // There is no self-touching check here, unlike computeGeometryProjectedIntoFace; a
            // failed polycurve simply yields null.
            var pc = PolyCurve.create(pts.removeCollinerarPoints(1e-8));

            if (pc == null)
                return null;
            return pc.approximateLines();
        }


        /// <summary>
        /// Maps one point to (station from the interval, original Z, 0). It returns null for a NaN
        /// station in the locked branch or for a station outside intrvl.
        /// </summary>
        private Autodesk.Revit.DB.XYZ computeProjectedGeometry(XYZ pt, Interval intrvl)
        {
            double t = 0;
            double m = 0;
            Point3d p = new Point3d(pt.X, pt.Y, 0);
            if (Parallel)
            {
                lock (m_alignment)
                {
                    m_alignment.nearest(p, ref t, ref m, Curve3d.EvaluationMode.Source);
                    if (double.IsNaN(t))
                    {
                        SofApp.Instance.logCritical($"Error computing projected Geometry into Face- {t} {pt.X} {pt.Y} {m}");
                        return null;
                    }
                    if (!m_isAlignmnetCurve)
                    {
                        t = computeDistanceInBaseCurve(intrvl.minVal(), t);
                    }
                }
            }
            else
            {
                m_alignment.nearest(p, ref t, ref m, Curve3d.EvaluationMode.Source);
                if (!m_isAlignmnetCurve)
                {
                    t = computeDistanceInBaseCurve(intrvl.minVal(), t);
                }
            }

            //Parameter t in baseCurve
            if (!intrvl.contains(t, c_face_distance_tol))
            {
                return null;
            }


            // The station is measured from the interval start, or back from its end when
            // ReverseStations is set.
            var u = ReverseStations ? intrvl.maxVal() - t : t - intrvl.minVal();

            return new XYZ(u, pt.Z, 0);
        }

        

    }

}
