/*
 * Wraps a Revit Face so callers can query it in both 3D model coordinates and the face's own UV
 * parameter space. The constructor reads the UV bounding box, classifies the face, finds a normal,
 * copies every edge loop as face-following curves and splits those loops into one outer loop and
 * the inner loops. The projection, evaluation, centroid, direction and edge-intersection helpers
 * all work on that cached state. Every helper that samples a location on the face uses either the
 * UV bounding-box midpoint or a fallback point from GeomFunc. Static factories build a Face from
 * points, curves or curve loops and wrap it the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrareRio.DBUtils;
using Autodesk.Revit.DB;
using BrareRio;

namespace BrareRio.Revit.Geometry
{
    /// <summary>
    /// Generic over the concrete Face subtype, but all the logic goes through the Face base API.
    /// The cached fields are filled once in the constructor and never refreshed, so the wrapped
    /// face must not change afterwards.
    /// </summary>
    public class Sof_Face<Tface>
        where Tface : Face
    {
        /// <summary>
        /// The wrapped Revit face that every query delegates to.
        /// </summary>
        private Tface m_baseFace;
        private FaceType m_facetype;
        /// <summary>
        /// UV parameter range of the face, cached before the normal is computed because
        /// calculateFaceCG reads it.
        /// </summary>
        private BoundingBoxUV m_Bbox;
        private XYZ m_normal;
        /// <summary>
        /// One inner list per edge loop, in the order of Face.EdgeLoops. Each pair holds the edge
        /// as a curve oriented to follow this face, together with its source Edge.
        /// </summary>
        private List<List<SofPair<Curve, Edge>>> m_edges;
        /// <summary>
        /// Curves of the loop chosen by searchOuterLoop, taken from m_edges.
        /// </summary>
        private List<Curve> m_outerCurves;
        /// <summary>
        /// Curves of every other loop, in m_edges order with the outer loop skipped.
        /// </summary>
        private List<List<Curve>> m_interCurves;



        /// <summary>
        /// The order of these steps matters. getFaceNormal reads m_Bbox and, on its last fallback,
        /// m_facetype. getOuterCurves indexes into m_edges, which collectEdgeLoops builds.
        /// </summary>
        public Sof_Face(Tface baseFace)
        {
            m_baseFace = baseFace;
            m_Bbox = m_baseFace.GetBoundingBox();
            m_facetype = defineFaceType();
            getFaceNormal();
            collectEdgeLoops();
            getOuterCurves();
        }

        /// <summary>
        /// Asserts and stops at the first loop whose face-following curves are not contiguous end
        /// to start. Later loops are then not checked.
        /// </summary>
        private void checkEdgeLoopsContiguous()
        {
            foreach (var it in m_edges)
            {
                bool check = CurveGeometryHelper.isContiguous(it.Select(it2 => it2.First));
                if (!check)
                {
                    Debug.rvt_assert(false, "Testz_000");
                    return;
                }
            }
        }

        public FaceType TypeOfFace
        {
            get { return m_facetype; }
        }

        public double Area
        {
            get { return m_baseFace.Area; }
        }

        /// <summary>
        /// These accessors return the internal lists themselves, so a caller that changes them
        /// changes this object's state.
        /// </summary>
        public List<Curve> OuterCurves
        {
            get { return m_outerCurves; }
        }

        public List<List<Curve>> InnerCurves
        {
            get { return m_interCurves; }
        }

        public List<List<SofPair<Curve, Edge>>> Edges
        {
            get { return m_edges; }
        }

        public Face BaseFace
        {
            get { return m_baseFace; }
        }

        public XYZ Normal
        {
            get { return m_normal; }
        }

        public BoundingBoxUV BoundingBox
        {
            get { return m_Bbox; }
        }
        /// <summary>
        /// The runtime type must match exactly. Any face type not listed here, including a subclass
        /// of a listed type, yields Undefined.
        /// </summary>
        private FaceType defineFaceType()
        {
            if (m_baseFace.GetType() == typeof(PlanarFace))
            {
                return FaceType.PlanarFace;
            }
            else if (m_baseFace.GetType() == typeof(RuledFace))
            {
                return FaceType.RuledFace;
            }
            else if (m_baseFace.GetType() == typeof(CylindricalFace))
            {
                return FaceType.CylindricalFace;
            }
            else if (m_baseFace.GetType() == typeof(ConicalFace))
            {
                return FaceType.ConicalFace;
            }
            else if (m_baseFace.GetType() == typeof(HermiteFace))
            {
                return FaceType.HermiteFace;
            }
            else if (m_baseFace.GetType() == typeof(RevolvedFace))
            {
                return FaceType.RevolvedFace;
            }
            else
            {
                return FaceType.Undefined;
            }
        }

        public Transform ComputeDerivatives(UV uv)
        {
            return m_baseFace.ComputeDerivatives(uv);
        }

        /// <summary>
        /// Must run after collectEdgeLoops. Inner curves keep the relative order of the remaining
        /// loops, so with three loops and outer index 1, m_interCurves holds loops 0 and 2.
        /// </summary>
        private void getOuterCurves()
        {
            var ol = searchOuterLoop();
            m_outerCurves = m_edges[ol].Select(it => it.First).ToList();
            m_interCurves = new List<List<Curve>>();
            for (int i = 0; i < m_edges.Count; ++i)
            {
                if (i != ol)
                {
                    m_interCurves.Add(m_edges[i].Select(it => it.First).ToList());
                }
            }
        }
        /// <summary>
        /// Picks the loop that encloses the largest absolute area in UV space. Each loop's curves
        /// are tessellated, projected to UV and measured as a flat polygon in the z = 0 plane.
        /// Because Math.Abs drops the sign, loop orientation does not matter. For example, with
        /// loop areas 2 and 12, index 1 wins whatever the order. With a single loop there is no
        /// work to do.
        /// </summary>
        private int searchOuterLoop()
        {
            int outerLoop = 0;
            if (m_edges.Count <= 0) { Debug.rvt_assert(false); return -1; }
            if (m_edges.Count == 1) { return 0; }
            var maxSignArea = double.NegativeInfinity;
            int it = 0;
            foreach (var e in m_edges)
            {
                var edgeLoop = e.Select(it1 => it1.First).ToList();
                var pointsOfLoop = new List<XYZ>();
                // Reordering lets the tessellated points form one continuous polygon. If that
                // fails, the original order is used and a warning is logged, so the area may be
                // inaccurate.
                var ec = CurveGeometryHelper.makeContiguous(edgeLoop);
                if (ec == null)
                {
                    ec = edgeLoop;
                    Application.Instance.logWarning("Sof_Face: edgeLoop is not contiguous.");
                }
                foreach (var e2 in ec)
                    pointsOfLoop.AddRange(e2.Tessellate());

                List<UV> pointsOfLoop2 = null;
                // If any loop cannot be projected, the best index found so far is returned and
                // later loops are not compared.
                if (!GeometryHelper.project2face(this.m_baseFace, pointsOfLoop, ref pointsOfLoop2))
                {
                    Debug.rvt_assert(false);
                    return outerLoop;
                }
                var pointsOfLoop2XYZ = new List<XYZ>();
                foreach (var v in pointsOfLoop2)
                {
                    pointsOfLoop2XYZ.Add(new XYZ(v.U, v.V, 0));
                }

                // Treating UV as x and y lets the planar area helper work on the parameter-space
                // polygon, with BasisZ as its normal.
                double signArea = Math.Abs(GeometryHelper.calculateSignedAreaOf3DPlanarPolygon(pointsOfLoop2XYZ, XYZ.BasisZ));
                if (signArea > maxSignArea)
                {
                    maxSignArea = signArea;
                    outerLoop = it;
                }
                ++it;
            }
            return outerLoop;
        }
        /// <summary>
        /// AsCurveFollowingFace orients each edge curve to match this face's loop direction rather
        /// than the edge's own direction.
        /// </summary>
        private void collectEdgeLoops()
        {
            m_edges = new List<List<SofPair<Curve, Edge>>>();
            EdgeArrayArray eal = m_baseFace.EdgeLoops;
            foreach (EdgeArray it in eal)
            {
                List<SofPair<Curve, Edge>> tmpEdgeLoop = new List<SofPair<Curve, Edge>>();
                foreach (Edge it1 in it)
                {
                    tmpEdgeLoop.Add(new SofPair<Curve, Edge>(it1.AsCurveFollowingFace(m_baseFace), it1));
                }
                m_edges.Add(tmpEdgeLoop);
            }
        }
        /// <summary>
        /// Computes a normal from the outer-loop polyline. If it does not point the same way as
        /// m_normal, every loop is flipped: each curve is reversed and the order of curves in the
        /// list is reversed too, so the loops still run end to start.
        /// </summary>
        private void checkConsistensyOfEdges()
        {
            IList<XYZ> borderPoints = CurveGeometryHelper.toPolyline(m_outerCurves);
            var normalBorder = GeometryHelper.calculateSurfaceNormal(borderPoints);

            if (!GeometryHelper.isCodirectional(m_normal, normalBorder))
            {
                m_outerCurves = m_outerCurves.Select(cv => CurveGeometryHelper.reverseCurve(cv)).Reverse().ToList();
                var tmpInter = new List<List<Curve>>();
                foreach (var it in m_interCurves)
                {
                    tmpInter.Add(it.Select(cv => CurveGeometryHelper.reverseCurve(cv)).Reverse().ToList());
                }
                m_interCurves = tmpInter;
            }
        }
        /// <summary>
        /// Tries three locations in turn: the UV bounding-box midpoint if it lies on the face, then
        /// a point found by GeomFunc, and finally a planar face's FaceNormal. A non-planar face
        /// with no usable point gets XYZ.Zero, so callers may receive a zero-length normal.
        /// </summary>
        private void getFaceNormal()
        {
            UV tmpUV = calculateFaceCG();
            if (m_baseFace.IsInside(tmpUV))
            {
                m_normal = m_baseFace.ComputeNormal(tmpUV);
            }
            else
            {
                tmpUV = GeomFunc.getPointUVonFace(m_baseFace);
                if (tmpUV != null)
                {
                    m_normal = m_baseFace.ComputeNormal(tmpUV);
                }
                else
                {
                    // Last Try 
                    Debug.rvt_assert(false);
                    m_normal = (m_facetype == FaceType.PlanarFace) ? (m_baseFace as PlanarFace).FaceNormal :
                        XYZ.Zero;
                }
            }
        }

        /// <summary>
        /// Returns null when GeomFunc finds no UV point. LoD is passed through unchanged.
        /// </summary>
        public XYZ getPointXYZonFace(double LoD = 0.5)
        {
            UV tmpUV = GeomFunc.getPointUVonFace(m_baseFace, LoD);
            if (tmpUV != null)
            {
                return m_baseFace.Evaluate(tmpUV);
            }
            else
            {
                return null;
            }
        }

        public UV getPointUVonFace(double LoD = 0.5)
        {
            return GeomFunc.getPointUVonFace(m_baseFace, LoD);
        }

        /// <summary>
        /// One step is enough on a planar face, because a straight UV segment maps to a straight 3D
        /// segment. Curved faces are sampled with ten chords.
        /// </summary>
        public double DistanceInFace(UV pa, UV pe)
        {
            int nIter;
            switch (m_facetype)
            {
                case FaceType.PlanarFace:
                    nIter = 1;
                    break;
                default:
                    nIter = 10;
                    break;
            }
            return DistanceInFace(pa, pe, nIter);
        }

        /// <summary>
        /// Approximates the 3D length of the straight UV path from pa to pe by summing chord
        /// lengths between evaluated points. Null input returns -1, and coincident points return 0.
        /// </summary>
        public double DistanceInFace(UV pa, UV pe, int nIter)
        {
            if (pa == null || pe == null)
            {
                return -1;
            }
            var direction = (pe - pa).Normalize();
            if (direction.IsZeroLength())
            {
                return 0;
            }
            var totalLength = pa.DistanceTo(pe);
            // For example, pa=(0,0), pe=(1,0) and nIter=2 give incr=0.5. The loop measures
            // (0,0)-(0.5,0), then (0.5,0)-(1,0), and stops at (1.5,0) because pe-uv2 then points
            // backwards.
            var incr = totalLength / nIter;

            var uv1 = pa;
            var uv2 = pa + incr * direction;

            var tmpDist = 0.0;
            // Keeps stepping while pe is still ahead of uv2 or exactly reached, so the last chord
            // ends at pe only when the steps land on it within tolerance.
            while (GeomFunc.IsSameDirection(direction, (pe - uv2)) || (pe - uv2).IsZeroLength())
            {
                var pt1 = m_baseFace.Evaluate(uv1);
                var pt2 = m_baseFace.Evaluate(uv2);
                tmpDist += pt1.DistanceTo(pt2);

                uv1 = uv2;
                uv2 = uv2 + incr * direction;
            }

            return tmpDist;
        }

        /// <summary>
        /// The factories return null whenever GeomFunc cannot build a face.
        /// </summary>
        public static Sof_Face<Face> newSofFace(IList<XYZ> poly)
        {
            Face f = GeomFunc.createFace(poly);
            if (f == null) { return null; }
            return new Sof_Face<Face>(f);
        }

        /// <summary>
        /// Needs at least three points. If the first and last points differ, the first point is
        /// appended to the caller's own list to close the loop before it is turned into edges on
        /// the given plane.
        /// </summary>
        public static Sof_Face<Face> newSofFace(IList<XYZ> poly, Plane plane)
        {
            if (poly.Count < 3)
            {
                return null;
            }
            if (!poly.First().IsAlmostEqualTo(poly.Last()))
            {
                poly.Add(poly.First()); // close Loop
            }
            IList<Curve> tmpEdges = GeomFunc.xyzSet2curveSet(poly, true);
            Face f = GeomFunc.createFaceUsingBRep(tmpEdges, plane);
            if (f == null) { return null; }
            return new Sof_Face<Face>(f);
        }

        /// <summary>
        /// Curves other than lines and arcs are replaced by polyline segments first (see
        /// SimplifyCurves) before the face is built.
        /// </summary>
        public static Sof_Face<Face> newSofFace(IList<Curve> curves)
        {
            IList<Curve> tmpCrv = SimplifyCurves(curves);
            Face f = GeomFunc.createFace(tmpCrv);
            if (f == null) { return null; }
            return new Sof_Face<Face>(f);
        }

        public static Sof_Face<Face> newSofFace(IList<IList<Curve>> curves)
        {
            Face f = GeomFunc.createFace(curves);
            if (f == null) { return null; }
            return new Sof_Face<Face>(f);
        }

        public static Sof_Face<Face> newSofFace(IList<CurveLoop> loops)
        {
            Face f = GeomFunc.createFace(loops);
            if (f == null) { return null; }
            return new Sof_Face<Face>(f);
        }

        /// <summary>
        /// Points whose projection fails are skipped, so the output may be shorter than the input
        /// and indices can shift. The method returns true only if every point projected.
        /// </summary>
        public bool project2Face(IList<XYZ> poly, out List<UV> projectedPoints)
        {
            projectedPoints = new List<UV>();
            foreach (var it in poly)
            {
                var tmpIR = m_baseFace.Project(it);
                if (tmpIR != null)
                {
                    projectedPoints.Add(tmpIR.UVPoint);
                }
            }
            return projectedPoints.Count == poly.Count;
        }

        /// <summary>
        /// Midpoint of the UV bounding box, not the area centroid. For example, Min (0,2) and Max
        /// (4,6) give (2,4). On a non-convex face or one with holes this can fall outside the face,
        /// which is why callers check IsInside.
        /// </summary>
        public UV calculateFaceCG()
        {
            double u = m_Bbox.Min.U + Math.Abs(m_Bbox.Max.U - m_Bbox.Min.U) * 0.5;
            double v = m_Bbox.Min.V + Math.Abs(m_Bbox.Max.V - m_Bbox.Min.V) * 0.5;
            return new UV(u, v);
        }

        /// <summary>
        /// Same bounding-box midpoint as above, for any face, read from a freshly computed bounding
        /// box.
        /// </summary>
        public static UV calculateFaceCG(Face fac)
        {
            var bb = fac.GetBoundingBox();
            double u = bb.Min.U + Math.Abs(bb.Max.U - bb.Min.U) * 0.5;
            double v = bb.Min.V + Math.Abs(bb.Max.V - bb.Min.V) * 0.5;
            return new UV(u, v);
        }

        /// <summary>
        /// Projects the 3D centroid back to UV. Returns null when the projection fails, which
        /// getBase handles.
        /// </summary>
        public UV calculateFaceCoG_Local()
        {
            var cogUV = project2Face(calculateFaceCoG());
            return cogUV;
        }

        /// <summary>
        /// On planar faces, returns the polygon centroid of the outer loop. If the loop is not
        /// contiguous, it first tries to close small gaps with forceCloseLoop. If that fails too,
        /// or the face is not planar, it evaluates the UV bounding-box midpoint in 3D.
        /// </summary>
        public XYZ calculateFaceCoG()
        {
            if (m_facetype == FaceType.PlanarFace)
            {
                var outerInclAllowTol = CurveGeometryHelper.makeContiguous(m_outerCurves);
                if (outerInclAllowTol != null)
                {
                    IList<XYZ> outerLoopPoints = CurveGeometryHelper.toPolygon(outerInclAllowTol);
                    XYZ fCG = GeometryHelper.calculateCenterOfGravityOfPolygon(outerLoopPoints);
                    return fCG;
                }
                else
                {
                    // forceCloseLoop may replace entries of m_outerCurves itself, so this fallback
                    // can change the stored outer curves.
                    var outerInclForce = forceCloseLoop(m_outerCurves);
                    outerInclForce = CurveGeometryHelper.makeContiguous(outerInclForce);
                    if (outerInclForce != null && outerInclForce.Any())
                    {
                        IList<XYZ> outerLoopPoints = CurveGeometryHelper.toPolygon(outerInclForce);
                        XYZ fCG = GeometryHelper.calculateCenterOfGravityOfPolygon(outerLoopPoints);
                        return fCG;
                    }
                    else
                    {
                        return Evaluate(calculateFaceCG());
                    }
                }
            }
            else
            {
                return Evaluate(calculateFaceCG());
            }
        }

        /// <summary>
        /// Handles each pair of neighbouring curves whose end and start points are not almost equal
        /// at the default tolerance but are within tol. A line is replaced by a line from its own
        /// start to the next curve's start. An arc is rebuilt through the same two points and its
        /// own normalized midpoint. Any other curve is kept, and the next curve is rebuilt to begin
        /// at its end if that curve is a line or arc, which writes into the given list. The gap
        /// between the last and first curve is not examined.
        /// </summary>
        private static List<Curve> forceCloseLoop(List<Curve> curves, double tol = 1e-6)
        {
            if (curves.Count < 2) { return curves; }
            List<Curve> forcedCurves = new List<Curve>();
            for (int i = 0; i < curves.Count - 1; ++i)
            {
                var p0 = curves[i].GetEndPoint(1);
                var p1 = curves[i + 1].GetEndPoint(0);

                if (!p0.IsAlmostEqualTo(p1) && p0.IsAlmostEqualTo(p1, tol))
                {
                    // Create "Glue"-Curve if curve is a line 
                    if ((curves[i]).GetType() == typeof(Autodesk.Revit.DB.Line))
                    {
                        forcedCurves.Add(Line.CreateBound(curves[i].GetEndPoint(0), curves[i + 1].GetEndPoint(0)));
                        continue;
                    }
                    else if ((curves[i]).GetType() == typeof(Autodesk.Revit.DB.Arc))
                    {
                        forcedCurves.Add(Arc.Create(curves[i].GetEndPoint(0), curves[i + 1].GetEndPoint(0), curves[i].Evaluate(0.5, true)));
                        continue;
                    }
                    // Modify if curves[i+1] is a line or arc
                    else
                    {
                        if ((curves[i + 1]).GetType() == typeof(Autodesk.Revit.DB.Line))
                        {
                            curves[i + 1] = Line.CreateBound(curves[i].GetEndPoint(1), curves[i + 1].GetEndPoint(1));
                        }
                        else if ((curves[i + 1]).GetType() == typeof(Autodesk.Revit.DB.Arc))
                        {
                            curves[i + 1] = Arc.Create(curves[i].GetEndPoint(1),
                                curves[i + 1].GetEndPoint(1), curves[i + 1].Evaluate(0.5, true));
                        }
                    }
                }
                forcedCurves.Add(curves[i]);
            }
            // The last curve is added as it stands in the list, including any rebuild done while
            // handling the previous pair.
            forcedCurves.Add(curves.Last());
            return forcedCurves;
        }


        /// <summary>
        /// Returns null when Face.Project gives no result.
        /// </summary>
        public UV project2Face(XYZ point)
        {
            UV pointOnFace = null;
            IntersectionResult ir = m_baseFace.Project(point);
            if (ir != null)
            {
                pointOnFace = ir.UVPoint;
            }
            return pointOnFace;
        }
        public bool project2Face(XYZ point, out UV projectedPoint)
        {
            projectedPoint = null;
            IntersectionResult ir = m_baseFace.Project(point);
            if (ir != null)
            {
                projectedPoint = ir.UVPoint;
                return true;
            }
            return false;
        }

        /// <summary>
        /// //http://thebuildingcoder.typepad.com/blog/2017/08/curve-roundness-and-more-projecting-a-vector-onto-a-face.html
        /// Projects a given Vector onto a specific point a the face. 
        /// </summary>
        public UV projectVector2FaceAt(XYZ vec, XYZ pt)
        {
            UV x1 = null;
            if (!project2Face(pt, out x1))
                return null;
            XYZ pt2 = pt + 0.001 * vec;
            UV x2 = null;
            if (project2Face(pt2, out x2))
            {
                UV dir = (x2 - x1);
                if (dir.IsZeroLength())
                    return dir;
                else
                    return dir.normalizeVector(10000);
            }
            return null;
        }

        /// <summary>
        /// Projects a given Vector onto a certain Location of the Face. 
        /// </summary>
        public UV projectVector2Face(XYZ vec)
        {
            UV x1 = calculateFaceCG();

            if (!IsInside(x1))
            {
                x1 = GeomFunc.getPointUVonFace(m_baseFace);
            }

            XYZ pt = Evaluate(x1);

            XYZ pt2 = pt + 0.001 * vec;
            UV x2 = null;
            if (project2Face(pt2, out x2))
            {
                return (x2 - x1).normalizeVector(10000);
            }
            return null;
        }

        /// <summary>
        /// Get Global direction of local Direction on Face
        /// </summary>
        public XYZ getGlobalDirection(UV localDir)
        {
            UV loc = GeomFunc.getPointUVonFace(m_baseFace);
            var tempPt = Evaluate(loc + localDir * 0.001);
            var end = Evaluate(loc);
            var tmpDir = (tempPt - end);
            return tmpDir.Normalize();
        }

        /// <summary>
        /// Same as getGlobalDirection, but at a caller-chosen UV location.
        /// </summary>
        public XYZ getGlobalDirectionAt(UV localDir, UV loc)
        {
            var tempPt = Evaluate(loc + localDir * 0.001);
            var end = Evaluate(loc);
            var tmpDir = (tempPt - end);
            return tmpDir.Normalize();
        }
        /// <summary>
        /// Calculates BaseVectors of U direction, Values are normalized.
        /// </summary>
        public XYZ getBaseU()
        {
            return this.getBase(UV.BasisU);
        }

        /// <summary>
        /// Calculater BaseVector of V direction, Values are normalized.
        /// </summary>
        public XYZ getBaseV()
        {
            return this.getBase(UV.BasisV);
        }

        /// <summary>
        /// The location is the projected 3D centroid, or a GeomFunc point when that projection
        /// fails. The normalized 3D step along dir approximates the surface tangent there.
        /// </summary>
        private XYZ getBase(UV dir)
        {
            UV loc = calculateFaceCoG_Local();
            if (loc == null)
            {
                loc = GeomFunc.getPointUVonFace(m_baseFace);
            }
            var pt1 = Evaluate(loc);
            var pt2 = Evaluate(loc + (dir * 0.001));
            return (pt2 - pt1).Normalize();
        }
        /// <summary>
        /// Each face's normal is sampled at its UV bounding-box midpoint, so on curved faces the
        /// result depends on that one location.
        /// </summary>
        private List<Face> getParallelFacesInSet(List<Face> compFaces)
        {
            List<Face> tmpLoF = new List<Face>();
            foreach (var it in compFaces)
            {
                UV cg = Sof_Face<Face>.calculateFaceCG(it);
                var normal = it.ComputeNormal(cg);
                if (GeometryHelper.isParallel(m_normal, normal))
                {
                    tmpLoF.Add(it);
                }
            }
            return tmpLoF;
        }

        /// <summary>
        /// Output points are in the same order as the input UVs.
        /// </summary>
        public List<XYZ> evaluatePoints(List<UV> uvPoints)
        {
            List<XYZ> pts = new List<XYZ>(uvPoints.Count);
            foreach (var it in uvPoints)
                pts.Add(m_baseFace.Evaluate(it));
            return pts;
        }

        /// <summary>
        /// Tests tCurve against every edge curve of every loop and keeps only results reported as
        /// Overlap. When inclBounds is false, hits whose parameter on tCurve lies within 1e-4 of
        /// tCurve's start or end parameter are dropped. The three outputs share indices, so an edge
        /// meeting tCurve twice appears twice.
        /// </summary>
        public List<Curve> getIntersectEdges(Curve tCurve, bool inclBounds, out List<XYZ> interPt, out List<double> param)
        {
            interPt = new List<XYZ>();
            param = new List<double>();

            List<Curve> tmpLoC = new List<Curve>();

            var tmpUVSt = tCurve.GetEndParameter(0);
            var tmpUVEn = tCurve.GetEndParameter(1);
            foreach (var it in m_edges)
            {
                foreach (var it1 in it)
                {
                    IntersectionResultArray iRArray = null;
                    SetComparisonResult tmpSCR = tCurve.Intersect((it1.First), out iRArray);
                    if (tmpSCR == SetComparisonResult.Overlap)
                    {
                        if (iRArray != null)
                        {
                            if (iRArray.Size > 0)
                            {
                                for (int i = 0; i < iRArray.Size; ++i)
                                {
                                    var tmpIR = iRArray.get_Item(i);
                                    if (inclBounds || (!BrareRio.Utils.Math.isAlmostEqualTo(tmpUVSt, tmpIR.UVPoint.U, 1e-4) &&
                                        !BrareRio.Utils.Math.isAlmostEqualTo(tmpUVEn, tmpIR.UVPoint.U, 1e-4)))
                                    {
                                        interPt.Add(tmpIR.XYZPoint);
                                        param.Add(tmpIR.UVPoint.U);
                                        tmpLoC.Add(it1.First);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return tmpLoC;
        }

        /// <summary>
        /// Same filtering as getIntersectEdges, but stops at the first accepted hit. When nothing
        /// matches it returns null with interPt null and param 0.
        /// </summary>
        public Curve getIntersectEdge_old(Curve tCurve, bool inclBounds, out XYZ interPt, out double param)
        {
            interPt = null;
            param = 0;

            var tmpUVSt = tCurve.GetEndParameter(0);
            var tmpUVEn = tCurve.GetEndParameter(1);
            foreach (var it in m_edges)
            {
                foreach (var it1 in it)
                {
                    IntersectionResultArray iRArray = null;
                    SetComparisonResult tmpSCR = tCurve.Intersect((it1.First), out iRArray);
                    if (tmpSCR == SetComparisonResult.Overlap)
                    {
                        if (iRArray != null)
                        {
                            if (iRArray.Size > 0)
                            {
                                for (int i = 0; i < iRArray.Size; ++i)
                                {
                                    var tmpIR = iRArray.get_Item(i);
                                    if (inclBounds || (!BrareRio.Utils.Math.isAlmostEqualTo(tmpUVSt, tmpIR.UVPoint.U, 1e-4) &&
                                        !BrareRio.Utils.Math.isAlmostEqualTo(tmpUVEn, tmpIR.UVPoint.U, 1e-4)))
                                    {
                                        interPt = tmpIR.XYZPoint;
                                        param = tmpIR.UVPoint.U;
                                        return it1.First;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The edge curve is the receiver here, any result other than Disjoint counts, and no
        /// endpoint filter is applied. Only the first reported point of the first hit edge is
        /// projected to UV. Null means no hit or a failed projection.
        /// </summary>
        public UV intersectEdges(Curve tCurve)
        {
            XYZ tmpInt = null;
            foreach (var it in m_edges)
            {
                foreach (var it1 in it)
                {
                    IntersectionResultArray iRArray = null;
                    SetComparisonResult tmpSCR = it1.First.Intersect(tCurve, out iRArray);
                    if (tmpSCR != SetComparisonResult.Disjoint)
                    {
                        if (iRArray != null)
                        {
                            if (iRArray.Size > 0)
                            {
                                tmpInt = iRArray.get_Item(0).XYZPoint;
                                break;
                            }
                        }
                    }
                }
                if (tmpInt != null)
                {
                    break;
                }
            }
            UV retUV = null;
            if (tmpInt != null)
            {
                IntersectionResult iR = m_baseFace.Project(tmpInt);
                if (iR != null)
                {
                    retUV = iR.UVPoint;
                }
            }
            return retUV;
        }

        /// <summary>
        /// Uses the same Overlap and endpoint filtering as getIntersectEdges, but stops at the
        /// first accepted point and returns it projected to UV, or null.
        /// </summary>
        public UV overlapEdges(Curve tCurve, bool inclBounds)
        {
            XYZ tmpInt = null;

            var tmpUVSt = tCurve.GetEndParameter(0);
            var tmpUVEn = tCurve.GetEndParameter(1);
            foreach (var it in m_edges)
            {
                foreach (var it1 in it)
                {
                    IntersectionResultArray iRArray = null;
                    SetComparisonResult tmpSCR = tCurve.Intersect((it1.First), out iRArray);
                    if (tmpSCR == SetComparisonResult.Overlap)
                    {
                        if (iRArray != null)
                        {
                            if (iRArray.Size > 0)
                            {
                                for (int i = 0; i < iRArray.Size; ++i)
                                {
                                    var tmpIR = iRArray.get_Item(i);
                                    if (inclBounds || (!BrareRio.Utils.Math.isAlmostEqualTo(tmpUVSt, tmpIR.UVPoint.U, 1e-4) &&
                                        !BrareRio.Utils.Math.isAlmostEqualTo(tmpUVEn, tmpIR.UVPoint.U, 1e-4)))
                                    {
                                        tmpInt = tmpIR.XYZPoint;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // Both breaks are needed to leave the loop-of-loops once a point is found.
                    if (tmpInt != null) { break; }

                }
                if (tmpInt != null) { break; }
            }
            UV retUV = null;
            if (tmpInt != null)
            {
                IntersectionResult iR = m_baseFace.Project(tmpInt);
                if (iR != null)
                {
                    retUV = iR.UVPoint;
                }
            }
            return retUV;
        }

        /// <summary>
        /// Same as overlapEdges, but only the outer-loop curves are tested.
        /// </summary>
        public UV overlapOuterLoop(Curve tCurve, bool inclBounds)
        {
            XYZ tmpInt = null;

            var tmpUVSt = tCurve.GetEndParameter(0);
            var tmpUVEn = tCurve.GetEndParameter(1);
            foreach (var it in m_outerCurves)
            {
                IntersectionResultArray iRArray = null;
                SetComparisonResult tmpSCR = tCurve.Intersect(it, out iRArray);
                if (tmpSCR == SetComparisonResult.Overlap)
                {
                    if (iRArray != null)
                    {
                        if (iRArray.Size > 0)
                        {
                            for (int i = 0; i < iRArray.Size; ++i)
                            {
                                var tmpIR = iRArray.get_Item(i);
                                if (inclBounds || (!BrareRio.Utils.Math.isAlmostEqualTo(tmpUVSt, tmpIR.UVPoint.U, 1e-4) &&
                                    !BrareRio.Utils.Math.isAlmostEqualTo(tmpUVEn, tmpIR.UVPoint.U, 1e-4)))
                                {
                                    tmpInt = tmpIR.XYZPoint;
                                    break;
                                }
                            }
                        }
                    }
                }
                if (tmpInt != null) { break; }
            }
            UV retUV = null;
            if (tmpInt != null)
            {
                var iR = m_baseFace.Project(tmpInt);
                if (iR != null)
                {
                    retUV = iR.UVPoint;
                }
            }
            return retUV;

        }

        public bool IsInside(UV tmpUV)
        {
            return m_baseFace.IsInside(tmpUV);
        }

        /// <summary>
        /// Checks if the given point is on the face at all.
        /// Points may lie on the border! In case the border points are relevant, 
        /// use IsInside(UV tmpUV) instead. 
        /// </summary>
        public bool IsOnFace(XYZ tmpPt)
        {
            UV tmpUV;
            if (!project2Face(tmpPt, out tmpUV))
                return false;

            return m_baseFace.IsInside(tmpUV);
        }

        /// <summary>
        /// Checks if the given curve is on the face at all.
        /// Or Points may lie on the border! In case the border points are relevant, 
        /// use IsInside(UV tmpUV) instead. 
        /// </summary>
        public bool IsOnFace(Curve tmpCv)
        {
            if (tmpCv.GetType() == typeof(Line))
            {
                var tmpLine = tmpCv as Line;
                return (IsOnFace(tmpLine.GetEndPoint(0)) && IsOnFace(tmpLine.GetEndPoint(1)));
            }
            else
            {
                IList<XYZ> tmpPoints = tmpCv.Tessellate();
                foreach (var it in tmpPoints)
                {
                    if (!IsOnFace(it))
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Checks if the given curve is totaly out of the face.
        /// Or Points may lie on the border! In case the border points are relevant, 
        /// use IsInside(UV tmpUV) instead. 
        /// </summary>
        public bool IsOutOfFace(Curve tmpCv)
        {
            if (tmpCv.GetType() == typeof(Line))
            {
                var tmpLine = tmpCv as Line;
                return ((!IsOnFace(tmpLine.GetEndPoint(0))) &
                    (!IsOnFace(tmpLine.GetEndPoint(1))));
            }
            else
            {
                IList<XYZ> tmpPoints = tmpCv.Tessellate();
                foreach (var it in tmpPoints)
                {
                    if (IsOnFace(it))
                        return false;
                }
                return true;
            }
        }

        public XYZ Evaluate(UV tmpUV)
        {
            return m_baseFace.Evaluate(tmpUV);

        }
        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone shares the wrapped face and all curve
        /// lists with this object.
        /// </summary>
        private Sof_Face<Tface> Clone()
        {
            Sof_Face<Tface> tmp = this.MemberwiseClone() as Sof_Face<Tface>;
            if (tmp == null)
            {
                return null;
            }
            return tmp;
        }

        /// <summary>
        /// With no inner loops the answer is true. Otherwise every inner loop must have the start
        /// point of its first curve inside the outer-loop polyline, using m_normal as the plane
        /// direction. A single inner loop that starts outside makes the result false.
        /// </summary>
        public bool isSingleOuterLoop()
        {
            if (!m_interCurves.Any())
            {
                return true;
            }

            IList<XYZ> outerLoop = CurveGeometryHelper.toPolyline(m_outerCurves);
            foreach (var it in m_interCurves)
            {
                if (!CurveGeometryHelper.isPointInPlanarRegion(it.First().GetEndPoint(0), outerLoop, m_normal))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Lines and arcs pass through unchanged. Every other curve becomes one segment per
        /// consecutive pair of its tessellation points, in order.
        /// </summary>
        private static IList<Curve> SimplifyCurves(IList<Curve> curves)
        {
            IList<Curve> retCurves = new List<Curve>();
            foreach (var it in curves)
            {
                if (it.GetType() == typeof(Line) || (it.GetType() == typeof(Arc)))
                {
                    retCurves.Add(it);
                }
                else
                {
                    IList<XYZ> tmpPoints = it.Tessellate();
                    IList<Curve> tmpCurves = CurveGeometryHelper.toCurveSet(tmpPoints, true);
                    foreach (var it2 in tmpCurves)
                    {
                        retCurves.Add(it2);
                    }
                }
            }
            return retCurves;
        }
        /// <summary>
        /// Returns the first face of the solid whose normal points the same way as normal. Planar
        /// faces use FaceNormal, and others use the normal at their UV bounding-box midpoint.
        /// Returns null if no face matches.
        /// </summary>
        public static Face solidFaceWithNormal(Solid tmpSolid, XYZ normal)
        {
            Face retFace = null;
            foreach (Face it in tmpSolid.Faces)
            {
                if (it.GetType() == typeof(PlanarFace))
                {
                    if (!GeometryHelper.isCodirectional((it as PlanarFace).FaceNormal, normal))
                    { continue; }
                    else
                    {
                        retFace = it;
                        break;
                    }
                }
                else
                {
                    if (GeometryHelper.isCodirectional(it.ComputeNormal(Sof_Face<Face>.calculateFaceCG(it)),
                        normal))
                    {
                        retFace = it;
                        break;
                    }
                    else
                    { continue; }
                }
            }
            return retFace;
        }

        /// <summary>
        /// Nested in the generic class, so outside code refers to it as Sof_Face&lt;T&gt;.FaceType.
        /// Each value is a distinct power of two.
        /// </summary>
        public enum FaceType
        {
            Undefined = 0x00,
            PlanarFace = 0x01,
            RuledFace = 0x02,
            CylindricalFace = 0x04,
            ConicalFace = 0x08,
            HermiteFace = 0x10,
            RevolvedFace = 0x20
        };
    }
}
