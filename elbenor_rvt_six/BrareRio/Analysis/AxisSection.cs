/*
 * Positions a planar profile in space through a local frame (m_xForm) and can turn it into an
 * adaptive Revit family. The factory methods either clean a raw point list into a closed polyline
 * or a two-arc circle, or accept an existing boundary. In each case the boundary is kept in world
 * coordinates while the node list is kept in frame coordinates. clone and transform produce new
 * instances, and updateBoundary resets both stores together. createCrossSectionAsParametricFamily
 * builds reference points, model curves, parameters and dimensions inside one transaction, rolls
 * everything back on the first failure and saves the family as an .rfa file.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using BrareRio.Analysis.Import;
using BrareRio.DBUtils;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.Infra;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Application = BrareRio.Application;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Instances come only from the static CreateSection overloads, clone and transform, because
    /// the constructor is protected. Each of these paths sets the boundary, frame, normal, origin
    /// point, station and circle flag together.
    /// </summary>
    public class AxisSection : SectionLocation
    {
        #region DATA
        /// <summary>
        /// Profile vertices in the section's frame coordinates; getNodeSequenceQuadrants reads
        /// their Y and Z values.
        /// </summary>
        protected List<XYZ> m_nodes;
        /// <summary>
        /// Profile in world coordinates, that is, after the section frame has been applied;
        /// getOriginalBoundary maps it back into frame coordinates.
        /// </summary>
        protected PolyCurve m_boundary;
        /// <summary>
        /// Set by the factories when the nodes pass isCircularSection. It switches the family
        /// builders to model curves and a single radial dimension.
        /// </summary>
        protected bool m_isCircle;
        /// <summary>
        /// A section counts as valid only when it has a boundary holding at least one curve.
        /// </summary>
        public override bool IsValid => m_boundary != null && m_boundary.Count > 0;
        #endregion

        /// <summary>
        /// Kept protected so the factories, clone and transform can fill the fields directly
        /// through object initialisers.
        /// </summary>
        protected AxisSection() { }

        #region CREATION
        /// <summary>
        /// Builds the frame from zDir and xDir: Y = zDir × xDir and X = Y × Z, both normalised, so
        /// X is xDir with its zDir component removed. points are profile coordinates in that frame;
        /// they are cleaned, turned into a boundary and mapped into world space. With allingSection
        /// set, the frame is rotated about origin until the boundary normal lines up with xDir.
        /// </summary>
        public static AxisSection CreateSection(XYZ origin, XYZ zDir, XYZ xDir, List<XYZ> points, bool allingSection = false, double station = 0f)
        {
            var cSys = Transform.Identity;
            cSys.Origin = origin;
            cSys.BasisZ = zDir;
            cSys.BasisY = zDir.CrossProduct(xDir).Normalize();
            cSys.BasisX = cSys.BasisY.CrossProduct(cSys.BasisZ).Normalize();
            // A near-zero determinant means a degenerate basis, for example when zDir and xDir are
            // parallel; the section is then rejected with a warning.
            if (Utils.Math.isEqual(cSys.Determinant, 0f, 1.0e-8))
            {
                Application.Instance.logWarning("Cannot define Cross Section coordinate system");
                return null;
            }
            bool isCircle;
            var boundary = defineCrossSectionGeometry(points, out isCircle);
            if (boundary == null)
            {
                Application.Instance.logWarning("Cannot define Cross Section using given points");
                return null;
            }
            // The boundary is built in frame coordinates, so this step places it in world space.
            // Its normal is then measured from the tessellated points rather than taken from the
            // frame.
            PolyCurve pCurve = boundary.createTransformed(cSys) as PolyCurve;
            var normal = GeometryHelper.calculateSurfaceNormal(pCurve.tessellate());
            // The matching rotation is put in front of the current frame. The boundary and normal
            // are then rebuilt from the frame-local boundary with the combined frame, so the
            // rotation is applied only once.
            if (allingSection && !GeometryHelper.isParallel(normal, xDir))
            {
                var rot = GeomFunc.matchTransformation(normal, xDir, origin);
                cSys = rot.Multiply(cSys);
                pCurve = boundary.createTransformed(cSys) as PolyCurve;
                normal = GeometryHelper.calculateSurfaceNormal(pCurve.tessellate());
            }

            // m_nodes keeps the caller's list object, not the deduplicated points, and any
            // rotation changes only the frame, not the nodes.
            var section = new AxisSection
            {
                m_nodes = points,
                m_nPt = origin,
                m_xForm = cSys,
                m_boundary = pCurve,
                m_normal = normal,
                IsOrthogonalToAxis = allingSection,
                m_s = station,
                m_isCircle = isCircle
            };
            return section;
        }
        /// <summary>
        /// Derives everything from a world-space boundary. The frame's X axis is the polygon
        /// normal, its origin is the polygon's centre of gravity, its Z axis comes from the
        /// orthonormal system built around that normal, and Y = Z × X. The boundary is stored as
        /// given, and the tessellated points are mapped into frame coordinates for m_nodes.
        /// </summary>
        public static AxisSection CreateSection(PolyCurve boundary)
        {
            List<XYZ> nodes = boundary.tessellate().ToList();
            bool isCircle = AxisSection.isCircularSection(nodes);
            XYZ xDir = GeometryHelper.calculateSurfaceNormal(nodes);
            XYZ origin = GeometryHelper.calculateCenterOfGravityOfPolygon(nodes);
            var zForm = GeomFunc.createOrthoNormalSystem(xDir);
            Transform cSys = Transform.Identity;
            cSys.Origin = origin;
            cSys.BasisZ = zForm.BasisZ;
            cSys.BasisX = xDir;
            cSys.BasisY = cSys.BasisZ.CrossProduct(cSys.BasisX).Normalize();
            // Same degeneracy check as the first overload, applied after the basis has been
            // assembled from the computed normal.
            if (Utils.Math.isEqual(cSys.Determinant, 0f, 1.0e-8))
            {
                Application.Instance.logWarning("Cannot define Cross Section coordinate system");
                return null;
            }
            var section = new AxisSection
            {
                m_nodes = nodes.Select(pt => cSys.Inverse.OfPoint(pt)).ToList(),
                m_nPt = origin,
                m_xForm = cSys,
                m_boundary = boundary,
                m_normal = xDir,
                IsOrthogonalToAxis = true,
                m_s = 0f,
                m_isCircle = isCircle
            };
            return section;
        }
        /// <summary>
        /// Uses the caller's frame as it is: the normal is its X axis and the origin is its origin.
        /// The world-space boundary is tessellated and mapped into frame coordinates for m_nodes.
        /// </summary>
        public static AxisSection CreateSection(PolyCurve boundary, Transform cSys, double station = 0)
        {
            var inverse = cSys.Inverse;
            List<XYZ> nodes = boundary.tessellate().Select(pt => inverse.OfPoint(pt)).ToList();
            bool isCircle = AxisSection.isCircularSection(nodes);
            XYZ normal = cSys.BasisX;
            var origin = cSys.Origin;
            if (Utils.Math.isEqual(cSys.Determinant, 0f, 1.0e-8))
            {
                Application.Instance.logWarning("Cannot define Cross Section coordinate system");
                return null;
            }
            var section = new AxisSection
            {
                m_nodes = nodes,
                m_nPt = origin,
                m_xForm = cSys,
                m_boundary = boundary,
                m_normal = normal,
                IsOrthogonalToAxis = true,
                m_s = station,
                m_isCircle = isCircle
            };
            return section;
        }
        #endregion

        #region GET
        /// <summary>
        /// Frame-local vertices. The list itself is returned, so changes made by callers alter this
        /// section.
        /// </summary>
        public List<XYZ> Nodes => m_nodes;
        /// <summary>
        /// This function prepares the boundary by checking if the profile is defined correctly and fixing small errors.
        /// </summary>
        /// <param name="csPoints">The Section profile. This becomes the axis of the section</param>
        /// <param name="isCircle">Out - Whether the profile is a circular cross section</param>
        /// <returns>The cleaned and prepared boundary</returns>
        static PolyCurve defineCrossSectionGeometry(List<XYZ> csPoints, out bool isCircle)
        {
            //define a first valid boundary
            List<XYZ> nodes = csPoints.Distinct(new GeomFunc.SofXYZcomparer(c_tol)).ToList();
            // isCircle stays false on every early return, including the null results.
            isCircle = false;
            //preprocesing the boudary (it could remove points)
            List<XYZ> nodeSet = GeomFunc.preprocessAccordingRevitCurveTolerance(nodes, c_tol);
            // With fewer than two points left after tolerance merging, no curve can be made, so
            // null is returned and CreateSection logs a warning.
            if (nodeSet.Count < 2)
                return null;

            // The point list is turned into a closed chain of curves and all mutual intersections
            // are gathered. Any entry with more than two hits counts as a self-intersection.
            var intersections = CurveGeometryHelper.calculateAllIntersections(GeomFunc.xyzSet2curveSet(nodeSet, true));
            bool selfIntersecting = intersections.Any(r => r.Value.Count > 2);
            if (selfIntersecting)
            {
                Application.Instance.logWarning("Self-intersection found at Cross Section, accuracy will be reduced");
                // Second attempt, merging points with a fixed distance of 0.01 in place of c_tol;
                // the preprocessing is then repeated with c_tol. If a crossing remains, the
                // section is discarded.
                nodes = csPoints.Distinct(new GeomFunc.SofXYZcomparer(0.01)).ToList();
                nodeSet = GeomFunc.preprocessAccordingRevitCurveTolerance(nodes, c_tol);
                intersections = CurveGeometryHelper.calculateAllIntersections(GeomFunc.xyzSet2curveSet(nodeSet, true));
                if (intersections.Any(r => r.Value.Count > 2))
                {
                    Application.Instance.logError("Cannot remove Self-intersection, Cross Section will be descarted");
                    return null;
                }
            }
            // A circle is rebuilt as two arcs that meet at the first node and at the node halfway
            // along the list. The first arc passes through the second node and the other through
            // the second-to-last node. Example: 9 nodes give 4.5, which Math.Round rounds to even,
            // so mid = 4; 12 nodes give mid = 6.
            if (isCircularSection(nodeSet))
            {
                isCircle = true;
                var mid = (int)Math.Round(nodeSet.Count * 0.5, 0);
                var arc1 = Arc.Create(nodeSet.First(), nodeSet[mid], nodeSet[1]);
                var arc2 = Arc.Create(nodeSet[mid], nodeSet.First(), nodeSet[nodeSet.Count - 2]);
                return PolyCurve.create(new List<Curve>() { arc1, arc2 });
            }
            // Polyline boundaries are stored closed, and the family builders drop the last point
            // as a repeat of the first. So the first point is appended when the last one differs
            // from it by more than c_tol.
            if (!nodeSet.First().IsEqual(nodeSet.Last(), c_tol))
                nodeSet.Add(nodeSet.First());
            var boundary = PolyCurve.create(nodeSet);
            return boundary ?? null;
        }
        #endregion

        #region SMALL_OPERATIONS
        /// <summary>
        /// Deep copy: the node list, point, frame, normal and boundary are new objects, so changing
        /// the copy leaves this section untouched.
        /// </summary>
        public AxisSection clone()
        {
            AxisSection axs = new AxisSection();
            axs.m_nodes = new List<XYZ>(this.m_nodes);
            axs.m_nPt = new XYZ(this.m_nPt.X, this.m_nPt.Y, this.m_nPt.Z);
            axs.m_xForm = new Transform(this.m_xForm);
            axs.m_boundary = this.m_boundary.clone() as PolyCurve;
            axs.m_normal = new XYZ(this.m_normal.X, this.m_normal.Y, this.m_normal.Z);
            axs.m_isCircle = this.m_isCircle;
            axs.m_s = this.m_s;
            return axs;
        }
        /// <summary>
        /// Moves the section by xForm: point, normal and boundary are mapped, and xForm is put in
        /// front of the frame so that frame coordinates still map onto the moved boundary. The
        /// nodes are frame-local, so they are copied unchanged.
        /// </summary>
        public AxisSection transform(Transform xForm)
        {
            AxisSection axs = new AxisSection();
            axs.m_nodes = new List<XYZ>(this.m_nodes);
            axs.m_nPt = xForm.OfPoint(this.m_nPt);
            axs.m_xForm = xForm.Multiply(this.m_xForm);
            axs.m_normal = xForm.OfVector(this.m_normal);
            axs.m_boundary = this.m_boundary.createTransformed(xForm) as PolyCurve;
            axs.m_isCircle = this.m_isCircle;
            axs.m_s = this.m_s;
            return axs;
        }
        /// <summary>
        /// Replaces the boundary with new curves. With placeAtOrigin the curves are read as frame
        /// coordinates and mapped into world space by this.Xform; otherwise they must already be in
        /// world space. The nodes are then recomputed in frame coordinates from the new boundary
        /// points, keeping both stores in step.
        /// </summary>
        public void updateBoundary(List<Curve> curves, bool placeAtOrigin = true)
        {
            if (placeAtOrigin)
                curves = curves.Select(cv => cv.CreateTransformed(this.Xform)).ToList();
            m_boundary = PolyCurve.create(curves);
            var inv = this.Xform.Inverse;
            m_nodes = m_boundary.Points.Select(pt => inv.OfPoint(pt)).ToList();
        }
        public PolyCurve Boundary => m_boundary;
        /// <summary>
        /// Maps the world boundary back through the inverse frame, giving the profile in frame
        /// coordinates as the family builders use it.
        /// </summary>
        public PolyCurve getOriginalBoundary() => (m_boundary.createTransformed(m_xForm.Inverse) as PolyCurve);
        PolyCurve getYZBoundary()
        {
            var trf = getYZXform();
            return (m_boundary.createTransformed(trf.Inverse) as PolyCurve);
        }
        /// <summary>
        /// Composes the inverse section frame with a fixed axis permutation applied after it. The
        /// permutation sends X to Y, Y to Z and Z to X, the last being the cross product of the
        /// first two. getYZBoundary applies the inverse of the result to the boundary.
        /// </summary>
        Transform getYZXform()
        {
            var trf = Transform.Identity;
            trf.BasisX = XYZ.BasisY;
            trf.BasisY = XYZ.BasisZ;
            trf.BasisZ = trf.BasisX.CrossProduct(trf.BasisY);
            trf = trf.Multiply(this.m_xForm.Inverse);
            return trf;
        }
        /// <summary>
        /// Signed area of the tessellated boundary measured against m_normal. The sign follows the
        /// winding relative to the normal, so the absolute value is returned.
        /// </summary>
        public double area()
        {
            return Math.Abs(GeometryHelper.calculateSignedAreaOf3DPlanarPolygon(this.m_boundary.tessellate(), this.m_normal));
        }
        public bool isCircularSection()
        {
            return this.m_isCircle;
        }
        /// <summary>
        /// A profile counts as circular only with more than four points that are evenly spaced and
        /// lie on an arc within c_tol; for example, a four-point square already fails the count
        /// check.
        /// </summary>
        static bool isCircularSection(List<XYZ> nodes)
        {
            return nodes.Count > 4 && GeomFunc.areEquidistant(nodes, c_tol) && GeomFunc.isAlmostArc(nodes, c_tol);
        }
        #endregion

        #region PARAMETRIC_FAMILIES
        /// <summary>
        /// Finds the three template reference planes by their names and returns their references
        /// keyed by plane. Returns null when the family has no reference planes or any of the three
        /// is missing, which createCrossSectionAsParametricFamily reports as an error.
        /// </summary>
        Dictionary<PlaneCode, Reference> getProfileReferencePlanes(Document fDoc)
        {
            var rPlns = BrareRio.Revit.Common.collectElements<ReferencePlane>(fDoc);
            if (!rPlns.Any())
                return null;
            var rpXz = rPlns.FirstOrDefault(pl => pl.Name == InfraExtension.TemplatePlaneNameXZ);
            if (rpXz == null)
                return null;
            var rpYz = rPlns.FirstOrDefault(pl => pl.Name == InfraExtension.TemplatePlaneNameYZ);
            if (rpYz == null)
                return null;
            var rpXy = rPlns.FirstOrDefault(pl => pl.Name == InfraExtension.TemplatePlaneNameXY);
            if (rpXy == null)
                return null;
            var rPlanes = new Dictionary<PlaneCode, Reference>
            {
                [PlaneCode.YZ] = rpYz.GetReference(),
                [PlaneCode.XZ] = rpXz.GetReference(),
                [PlaneCode.XY] = rpXy.GetReference()
            };
            return rPlanes;
        }
        /// <summary>
        /// Fallback work plane for hosting points when no reference planes are passed: the plane
        /// reference of the first level found, or null when there are no levels.
        /// </summary>
        Reference getPlaneReference(Document fDoc)
        {
            var levels = BrareRio.Revit.Common.collectElements<Level>(fDoc);
            if (!levels.Any())
                return null; // we do not have reference planes yet....
            var reference = levels.FirstOrDefault().GetPlaneReference();
            return reference;
        }
        /// <summary>
        /// Hosts a reference point on ptReference at pt, draws a CurveByPoints from it to aux, and
        /// sets the point's GEOM_X value to zero when it is writable. The curve is not returned;
        /// createReferenceGeometry deletes aux after all points exist.
        /// </summary>
        ReferenceGerometry createPurgedReferencePt(XYZ pt, Reference ptReference, ReferencePoint aux, Document fDoc)
        {
            var rPt = createReferencePoint(pt, ptReference, fDoc);
            if (rPt == null)
                return null;
            ReferencePointArray array = new ReferencePointArray();
            array.Append(rPt);
            array.Append(aux);
            CurveByPoints cv1 = fDoc.FamilyCreate.NewCurveByPoints(array);
            Parameter useAnaltyParam = rPt.get_Parameter(BuiltInParameter.GEOM_X);
            if (useAnaltyParam != null && !useAnaltyParam.IsReadOnly)
                useAnaltyParam.Set(0);
            var rebc = new ReferenceGerometry() { Pt = pt, RefPt = rPt };
            return rebc;
        }
        /// <summary>
        /// Places a hidden reference point on the given plane reference at pt, with the world X
        /// axis as the plane direction; only its XY coordinate plane is shown.
        /// </summary>
        ReferencePoint createReferencePoint(XYZ pt, Reference ptReference, Document fDoc)
        {
            var pop = PointOnPlane.NewPointOnPlane(fDoc, ptReference, pt, XYZ.BasisX);
            var rPt = fDoc.FamilyCreate.NewReferencePoint(pop);
            if (rPt == null)
                return null;
            rPt.ShowNormalReferencePlaneOnly = false;
            rPt.Visible = false;
            rPt.CoordinatePlaneVisibility = CoordinatePlaneVisibility.XY;
            return rPt;
        }
        /// <summary>
        /// Reference-point mode: one hosted point per distinct boundary vertex, on the YZ reference
        /// plane or on the first level when refPlanes is null. Circles go to model curves instead,
        /// and that path needs refPlanes. An empty list results when no work plane is found.
        /// </summary>
        List<ReferenceGerometry> createReferenceGeometry(PolyCurve curve, Document fDoc, Dictionary<PlaneCode, Reference> refPlanes = null)
        {
            if (m_isCircle)
                return createReferenceModelGeometry(curve, fDoc, BrareRio.DBUtils.DocumentHelper.getElement<ReferencePlane>(fDoc, refPlanes[PlaneCode.YZ]));

            List<ReferenceGerometry> rCurve = new List<ReferenceGerometry>();
            var refWp = refPlanes != null ? refPlanes[PlaneCode.YZ] : getPlaneReference(fDoc);
            if (refWp == null)
                return rCurve;
            // The closing point repeats the first vertex, so it is left out to avoid two reference
            // points in the same place.
            var nodes = curve.Points.Take(curve.Points.Count() - 1).ToList();

            var bbx = new BoundingBoxXYZ();
            bbx.Max = XYZ.Zero;
            bbx.Min = XYZ.Zero;
            foreach (var nd in nodes)
                bbx.insert(nd, false);
            var aux = bbx.max(true) * 2f;           // distance/size moved away from the origin
            // One auxiliary point is shared by every createPurgedReferencePt call and removed
            // after the loop.
            ReferencePoint purge = fDoc.FamilyCreate.NewReferencePoint(aux);

            //create reference points and curve with references
            foreach (var pt in nodes)
            {
                // Vertices whose point cannot be created are skipped, so the result can be shorter
                // than nodes and its indices may no longer match vertex positions.
                var rbc = createPurgedReferencePt(pt, refWp, purge, fDoc);
                if (rbc != null)
                    rCurve.Add(rbc);
            }

            //Remove auxiliary reference point
            fDoc.Delete(purge.Id);
            return rCurve;
        }
        /// <summary>
        /// Draws each boundary curve as a model curve on a sketch plane taken from refPlane. When
        /// none is given, it uses the world YZ plane through the origin (normal X). Used for
        /// circles and for the ModelCurves mode.
        /// </summary>
        List<ReferenceGerometry> createReferenceModelGeometry(PolyCurve curve, Document fDoc, ReferencePlane refPlane = null)
        {
            var sketchPlane = SketchPlane.Create(fDoc, refPlane == null ? Plane.CreateByNormalAndOrigin(XYZ.BasisX, XYZ.Zero) : refPlane.GetPlane());
            List<ReferenceGerometry> rCurve = new List<ReferenceGerometry>();
            //create referenced curves following cross section axis
            foreach (var cv in curve.Curves)
            {
                var refCv = fDoc.FamilyCreate.NewModelCurve(cv, sketchPlane);
                if (refCv != null)
                {
                    ReferenceGerometry refg = new ReferenceGerometry() { Curve = refCv };
                    rCurve.Add(refg);
                }
            }
            return rCurve;
        }
        /// <summary>
        /// Each vertex gets two hosted points. The first sits on the XY reference plane, and its
        /// GEOM_X parameter is set to the vertex Z. The second is hosted on the first point's XZ
        /// coordinate plane, and its GEOM_X is set to the vertex Y. Both are named from the vertex
        /// index with the same name builders used for the family parameters.
        /// </summary>
        private List<ReferenceGerometry> createReferenceAndRelativeGeometry(PolyCurve curve, Document fDoc, Dictionary<PlaneCode, Reference> refPlanes)
        {
            if (m_isCircle)
                return createReferenceModelGeometry(curve, fDoc, BrareRio.DBUtils.DocumentHelper.getElement<ReferencePlane>(fDoc, refPlanes[PlaneCode.YZ]));

            List<ReferenceGerometry> rCurve = new List<ReferenceGerometry>();
            var nodes = curve.Points.Take(curve.Points.Count() - 1).ToList();
            for (var ip = 0; ip < nodes.Count; ip++)
            {
                var pt = nodes[ip];
                // create reference pt
                var rPt = createReferencePoint(XYZ.Zero, refPlanes[PlaneCode.XY], fDoc);
                if (rPt == null)
                    continue;
                rPt.CoordinatePlaneVisibility = CoordinatePlaneVisibility.YZ;
                rPt.Name = InfraExtension.getGenericParameterName_U(ip);
                Parameter useAnaltyParam = rPt.get_Parameter(BuiltInParameter.GEOM_X);
                if (useAnaltyParam != null && !useAnaltyParam.IsReadOnly)
                    useAnaltyParam.Set(pt.Z);
                // The document is regenerated after the value is set and before the point's XZ
                // coordinate plane is used as host for the second point.
                fDoc.Regenerate();
                // create relative reference
                var rPtRelative = createReferencePoint(new XYZ(0, 0, pt.Z), rPt.GetCoordinatePlaneReferenceXZ(), fDoc);
                if (rPtRelative == null)
                    continue;
                rPtRelative.Name = InfraExtension.getGenericParameterName_V(ip);
                useAnaltyParam = rPtRelative.get_Parameter(BuiltInParameter.GEOM_X);
                if (useAnaltyParam != null && !useAnaltyParam.IsReadOnly)
                    useAnaltyParam.Set(pt.Y);
                // RefPt holds the point set from Y and RelPt the one set from Z;
                // associeteParametersToReferenceGeometry relies on this pairing.
                ReferenceGerometry rbc = new ReferenceGerometry() { Pt = pt, RefPt = rPtRelative, RelPt = rPt };
                rCurve.Add(rbc);
            }
            return rCurve;
        }
        /// <summary>
        /// Joins consecutive reference points into a closed loop of CurveByPoints, with the last
        /// point joined back to the first; for example, four points give curves 0–1, 1–2, 2–3 and
        /// 3–0. Circles return an empty list, and curves that come back null are left out.
        /// </summary>
        List<CurveByPoints> createProfileGeometry(Document fDoc, List<ReferenceGerometry> pts)
        {
            List<CurveByPoints> cvCollection = new List<CurveByPoints>();
            if (m_isCircle)
                return cvCollection;
            for (var ip = 0; ip < pts.Count; ip++)
            {
                ReferencePointArray array = new ReferencePointArray();
                array.Append(pts[ip].RefPt);
                array.Append(pts[ip < pts.Count - 1 ? ip + 1 : 0].RefPt);
                CurveByPoints cv1 = fDoc.FamilyCreate.NewCurveByPoints(array);
                if (cv1 != null)
                    cvCollection.Add(cv1);
            }
            return cvCollection;
        }
        /// <summary>
        /// Adds two instance length parameters per point in the geometry group, the U name first
        /// and then the V name, so point i owns entries 2i and 2i+1. Only non-null results are
        /// kept, and the caller detects a shortfall by counting.
        /// </summary>
        List<FamilyParameter> createReferenceParameters(Document fDoc, int numberOfPts)
        {
            var n = numberOfPts;
            List<FamilyParameter> paraSet = new List<FamilyParameter>();
            for (var ip = 0; ip < n; ip++)
            {
                var fp = fDoc.FamilyManager.AddParameter(InfraExtension.getGenericParameterName_U(ip), BuiltInParameterGroup.PG_GEOMETRY, ParameterType.Length, true);
                if (fp != null)
                    paraSet.Add(fp);
                fp = fDoc.FamilyManager.AddParameter(InfraExtension.getGenericParameterName_V(ip), BuiltInParameterGroup.PG_GEOMETRY, ParameterType.Length, true);
                if (fp != null)
                    paraSet.Add(fp);
            }
            return paraSet;
        }
        /// <summary>
        /// familyTemplatePath falls back to the generic model template found for app. The reference
        /// planes are looked up before any transaction starts, and the family document is returned
        /// still open.
        /// </summary>
        public Document createCrossSectionAsParametricFamily(Autodesk.Revit.ApplicationServices.Application app, CabdModel.ParametricCrossSectionMode mode = CabdModel.ParametricCrossSectionMode.ReferencePoints, string instanceName = null, string familyTemplatePath = null)
        {
            if (string.IsNullOrWhiteSpace(familyTemplatePath))
                familyTemplatePath = BrareRio.Revit.Common.findGenericModelTemplate(app);
            if (!File.Exists(familyTemplatePath))
            {
                Application.Instance.logError($"No valid family template found. templates: {app.FamilyTemplatePath}\nfile:{familyTemplatePath}");
                return null;
            }
            Document fDoc = app.NewFamilyDocument(familyTemplatePath);
            if (fDoc == null)
            {
                Application.Instance.logError("Cannot create family document.");
                return null;
            }

            var refWp = getProfileReferencePlanes(fDoc);
            if (refWp == null)
            {
                Application.Instance.logError("Cannot find BrareRio reference planes in family document.");
                return null;
            }

            using (var tr = new InfraImportTransaction(fDoc, "createCrossSectionAsParametricFamily"))
            {
                tr.Start();
                // On any failure inside the transaction, this rolls back, closes the family
                // without saving and logs the message; the caller then returns null.
                Action<string> abortMethod = (msg) => { tr.RollBack(); fDoc.Close(false); Application.Instance.logError(msg); };
                // The profile is taken in frame coordinates rather than in world space.
                var boundary = getOriginalBoundary();

                // Placement point at the section point expressed in frame coordinates. It is made
                // an adaptive placement point oriented by its work plane.
                ReferencePoint myCOG = fDoc.FamilyCreate.NewReferencePoint(m_xForm.Inverse.OfPoint(m_nPt));
                myCOG.ShowNormalReferencePlaneOnly = false;
                myCOG.CoordinatePlaneVisibility = CoordinatePlaneVisibility.XY;
                myCOG.Visible = true;
                AdaptiveComponentFamilyUtils.MakeAdaptivePoint(fDoc, myCOG.Id, AdaptivePointType.PlacementPoint);
                AdaptiveComponentFamilyUtils.SetPointOrientationType(fDoc, myCOG.Id, AdaptivePointOrientationType.UsingWorkPlane);

                List<ReferenceGerometry> rebc;
                switch (mode)
                {
                    case CabdModel.ParametricCrossSectionMode.ReferencePoints:
                        rebc = createReferenceGeometry(boundary, fDoc, refWp);
                        break;
                    case CabdModel.ParametricCrossSectionMode.ModelCurves:
                        rebc = createReferenceModelGeometry(boundary, fDoc, BrareRio.DBUtils.DocumentHelper.getElement<ReferencePlane>(fDoc, refWp[PlaneCode.YZ]));
                        break;
                    case CabdModel.ParametricCrossSectionMode.ReferencePointPlanes:
                        // Associating element parameters needs a current family type, so one is
                        // created when the template has none. If instanceName is empty, the
                        // document title is used as the type name.
                        if (fDoc.FamilyManager.CurrentType == null)
                        {
                            var typeName = string.IsNullOrWhiteSpace(instanceName) ? fDoc.Title : Path.GetFileNameWithoutExtension(instanceName);
                            var initilTy = fDoc.FamilyManager.NewType(typeName);
                            fDoc.FamilyManager.CurrentType = initilTy;
                        }
                        rebc = createReferenceAndRelativeGeometry(boundary, fDoc, refWp);
                        break;
                    default:
                        throw new NotImplementedException($"Cross Section mode {mode} is not implemented");
                }
                if (!rebc.Any())
                {
                    abortMethod(InfraResources.Instance.Provider.GetString("SIX_ERROR_STRUCTURAL_AXIS_CANNOT_CROSS_SECTION_POINTS"));
                    return null;
                }

                // A circle needs parameters for one point only, and the radius uses the first of
                // them. Any other profile needs a U and V pair for every reference geometry, so
                // getting fewer than twice that count aborts.
                var npty = m_isCircle ? 1 : rebc.Count;
                var paraSet = createReferenceParameters(fDoc, npty);
                if (paraSet.Count < npty * 2)
                {
                    abortMethod(InfraResources.Instance.Provider.GetString("SIX_ERROR_STRUCTURAL_AXIS_CANNOT_CREATE_PARAMETERS"));
                    return null;
                }

                var isDone = createParametricReferences(fDoc, rebc, refWp, paraSet, mode);
                if (!isDone)
                {
                    abortMethod(InfraResources.Instance.Provider.GetString("SIX_ERROR_STRUCTURAL_AXIS_CANNOT_CROSS_SECTION_REFERENCES"));
                    return null;
                }
                // ModelCurves mode skips the point-to-point profile, because its model curves
                // already draw the outline.
                if (mode != CabdModel.ParametricCrossSectionMode.ModelCurves)
                {
                    var profileGeometry = createProfileGeometry(fDoc, rebc);
                    if (profileGeometry == null)
                    {
                        abortMethod(InfraResources.Instance.Provider.GetString("SIX_ERROR_STRUCTURAL_AXIS_CANNOT_CROSS_SECTION_BOUNDARY"));
                        return null;
                    }
                }
                
                tr.Commit();
            }

            // The file name is instanceName plus .rfa, or a new GUID when no name is given; an
            // existing file of that name is overwritten.
            string ext = ".rfa";
            var tmpFile = Path.Combine(InfraExtension.getWorkingDirectory(app), (string.IsNullOrWhiteSpace(instanceName) ? Guid.NewGuid().ToString() : instanceName) + ext);

            var opts = new SaveAsOptions();
            opts.OverwriteExistingFile = true;
            opts.MaximumBackups = 1;
            fDoc.SaveAs(tmpFile, opts);
            return fDoc;
        }
        private View getTargetView(Document fDoc)
        {
            var secViews = BrareRio.Revit.Common.collectElements<ViewSection>(fDoc);
            var yzTView = secViews.FirstOrDefault(v => v.Name == "BrareRio_YZ");
            // The view named BrareRio_YZ is preferred. Otherwise any section view that looks along
            // X, and so sees the YZ profile plane, is used.
            if (yzTView == null)
                yzTView = secViews.FirstOrDefault(v => DBUtils.GeometryHelper.isParallel(v.ViewDirection, XYZ.BasisX));
            return yzTView;
        }
        /// <summary>
        /// Picks the YZ view, then chooses the binding. Circles get a radial dimension, and
        /// ReferencePointPlanes mode binds point values straight to parameters. Every other mode
        /// dimensions each point or curve end against the reference planes. Returns false when no
        /// view is found or the circular dimension cannot be made.
        /// </summary>
        bool createParametricReferences(Document fDoc, List<ReferenceGerometry> geo, Dictionary<PlaneCode, Reference> refPlanes, List<FamilyParameter> paramSet, CabdModel.ParametricCrossSectionMode mode)
        {
            var yzTView = getTargetView(fDoc);
            if (yzTView == null)
                return false;
            if (m_isCircle)
            {
                var refsC = createParametricReferences4CircularSection(fDoc, yzTView, geo, paramSet);
                return refsC != null;
            }
            if (mode == BrareRio.Analysis.Import.CabdModel.ParametricCrossSectionMode.ReferencePointPlanes)
            {
                return associeteParametersToReferenceGeometry(fDoc, yzTView, geo, refPlanes, paramSet);
            }
            var refs = createParametricConstraints(fDoc, yzTView, geo, refPlanes, paramSet);
            return refs != null;

        }
        /// <summary>
        /// Geometry i is dimensioned against the XZ and XY planes, and its two dimensions are
        /// labelled with parameters 2i and 2i+1. Geometries whose dimensions fail are skipped
        /// without failing the call, so the list may hold fewer than twice geo.Count entries.
        /// </summary>
        List<Dimension> createParametricConstraints(Document fDoc, View view, List<ReferenceGerometry> geo, Dictionary<PlaneCode, Reference> refPlanes, List<FamilyParameter> paramSet)
        {
            List<Dimension> refs = new List<Dimension>();
            for (var ig = 0; ig < geo.Count; ig++)
            {
                var r1 = createParametricReferences(fDoc, view, geo[ig], refPlanes);
                if (r1 != null && associateParametersToDimension(r1[0], paramSet[ig * 2]) && associateParametersToDimension(r1[1], paramSet[ig * 2 + 1]))
                {
                    refs.AddRange(r1);
                }
            }
            return refs;
        }
        /// <summary>
        /// Sets each family parameter to a vertex value and binds it to a point's GEOM_X. Entry 2i
        /// takes Pt.Y and drives RefPt; entry 2i+1 takes Pt.Z and drives RelPt, matching the values
        /// those points received when created. Points lacking either parameter are skipped, and the
        /// call returns true in all cases.
        /// </summary>
        bool associeteParametersToReferenceGeometry(Document fDoc, View view, List<ReferenceGerometry> geo, Dictionary<PlaneCode, Reference> refPlanes, List<FamilyParameter> paramSet)
        {
            FamilyManager fManager = fDoc.FamilyManager;
            for (var ig = 0; ig < geo.Count; ig++)
            {
                var g = geo[ig];
                Parameter HeightAnalyticalParameter = g.RelPt.get_Parameter(BuiltInParameter.GEOM_X);
                if (HeightAnalyticalParameter != null)
                {
                    Parameter HeightControlledParameter = g.RefPt.get_Parameter(BuiltInParameter.GEOM_X);
                    if (HeightControlledParameter != null)
                    {
                        fManager.Set(paramSet[ig * 2], g.Pt.Y);
                        fManager.AssociateElementParameterToFamilyParameter(HeightControlledParameter, paramSet[ig * 2]);
                        fManager.Set(paramSet[ig * 2 + 1], g.Pt.Z);
                        fManager.AssociateElementParameterToFamilyParameter(HeightAnalyticalParameter, paramSet[ig * 2 + 1]);
                    }
                }
            }
            fDoc.Regenerate();
            return true;
        }
        /// <summary>
        /// Expects the first geometry to be a model curve holding an Arc, as produced for circles.
        /// Adds one radial dimension at the arc centre and labels it with the first parameter.
        /// Returns null if the arc or parameters are missing or the dimension cannot be made.
        /// </summary>
        List<Dimension> createParametricReferences4CircularSection(Document fDoc, View view, List<ReferenceGerometry> curves, List<FamilyParameter> paramSet)
        {
            if (!(curves.First().Curve.GeometryCurve is Arc) || !paramSet.Any())
                return null;
            var cv = curves.First().Curve.GeometryCurve as Arc;
            var d1 = fDoc.FamilyCreate.NewRadialDimension(view, cv.Reference, cv.Center);
            if (d1 == null)
                return null;
            associateParametersToDimension(d1, paramSet.First());
            return new List<Dimension>(1) { d1 };
        }
        /// <summary>
        /// Labels the dimension with the family parameter so that the parameter drives it; always
        /// reports success.
        /// </summary>
        bool associateParametersToDimension(Dimension dim, FamilyParameter param, double value = 0)
        {
            dim.FamilyLabel = param;
            return true;
        }
        /// <summary>
        /// Points take precedence over curves. An entry with neither gives null, which
        /// createParametricConstraints skips.
        /// </summary>
        List<Dimension> createParametricReferences(Document fDoc, View view, ReferenceGerometry geo, Dictionary<PlaneCode, Reference> refPlanes)
        {
            if (geo.RefPt != null)
                return createParametricReferencesAtPoint(fDoc, view, geo, refPlanes);
            if (geo.Curve != null)
                return createParametricReferencesAtCurveEnd(fDoc, view, geo, refPlanes);
            return null;
        }
        /// <summary>
        /// Both dimensions run through the vertex position: one along world Y from the point's YZ
        /// coordinate plane, and one along world Z from its XZ coordinate plane.
        /// </summary>
        List<Dimension> createParametricReferencesAtPoint(Document fDoc, View view, ReferenceGerometry pt, Dictionary<PlaneCode, Reference> refPlanes)
        {
            // direction from an XZ ref point to the XZ ref plane
            var rf1 = new ReferenceArray();
            rf1.Append(pt.RefPt.GetCoordinatePlaneReferenceYZ());
            rf1.Append(refPlanes[PlaneCode.XZ]);
            var d1 = fDoc.FamilyCreate.NewDimension(view, Line.CreateUnbound(pt.Pt, XYZ.BasisY), rf1);
            if (d1 == null)
                return null;

            // direction from an XY ref point to the XY ref plane
            var rf2 = new ReferenceArray();
            rf2.Append(pt.RefPt.GetCoordinatePlaneReferenceXZ());
            rf2.Append(refPlanes[PlaneCode.XY]);
            var d2 = fDoc.FamilyCreate.NewDimension(view, Line.CreateUnbound(pt.Pt, XYZ.BasisZ), rf2);
            if (d2 == null)
                return null;
            return new List<Dimension>(2) { d1, d2 };
        }
        /// <summary>
        /// Makes the same pair of dimensions as for points, at the start of the model curve through
        /// its end-point reference; the end at index 0 stands for the vertex.
        /// </summary>
        List<Dimension> createParametricReferencesAtCurveEnd(Document fDoc, View view, ReferenceGerometry cv, Dictionary<PlaneCode, Reference> refPlanes)
        {
            var ept = cv.Curve.GeometryCurve.GetEndPoint(0);

            var rf1 = new ReferenceArray();
            rf1.Append(cv.Curve.GeometryCurve.GetEndPointReference(0));
            rf1.Append(refPlanes[PlaneCode.XZ]);
            var d1 = fDoc.FamilyCreate.NewDimension(view, Line.CreateUnbound(ept, XYZ.BasisY), rf1);
            if (d1 == null)
                return null;

            var rf2 = new ReferenceArray();
            rf2.Append(cv.Curve.GeometryCurve.GetEndPointReference(0));
            rf2.Append(refPlanes[PlaneCode.XY]);
            var d2 = fDoc.FamilyCreate.NewDimension(view, Line.CreateUnbound(ept, XYZ.BasisZ), rf2);
            if (d2 == null)
                return null;
            return new List<Dimension>(2) { d1, d2 };
        }
        #endregion

        #region SSD_DATA_ACCESSOR_METHODS
        /// <summary>
        /// Classifies each node by the signs of its frame Y and Z, rounded to eight decimals so
        /// that values like -1e-12 count as zero, and zero counts as positive. Y ≥ 0 with Z ≥ 0
        /// gives 0; Y &lt; 0 with Z ≥ 0 gives 1; both negative give 2; Y ≥ 0 with Z &lt; 0 gives 4.
        /// Example: node (0, -2, 3) gives signs -1 and 1, so 1.
        /// </summary>
        public List<ParametricSectionData.Quadrant> getNodeSequenceQuadrants()
        {
            var quadrants = new List<ParametricSectionData.Quadrant>();
            foreach(var nd in this.m_nodes)
            {
                int i1 = Math.Sign(Math.Round(nd.Y, 8));
                int i2 = Math.Sign(Math.Round(nd.Z, 8));
                var quad = (ParametricSectionData.Quadrant)(i1 < 0 ? (i2 < 0 ? 2 : 1) : (i2 < 0 ? 4 : 0));
                quadrants.Add(quad);
            }
            return quadrants;
        }
        /// <summary>
        /// Delegates to SerializableProfile.create with this section, passing innerLoop through.
        /// </summary>
        public SerializableProfile asSerializableProfile(bool innerLoop = false)
        {
            var vertices = SerializableProfile.create(this, innerLoop);
            return vertices;
        }
        #endregion
    }
}
