/*
 * Collects the model elements that intersect a bounding box, pulls solids out of their geometry,
 * and computes per-element curve sets that a mode-specific routine projects relative to a base
 * curve and alignment. It then writes those curves into a view as detail curves, or into the model
 * as direct shapes when no view is given. The constructor stores the document, base curve and host
 * faces, and setProjectionMode picks the method and alignment and derives accuracy settings.
 * collectTargetElements then fills the element map, and computeProjectedGeometry dispatches each
 * element by mode, optionally in parallel. projectGeometry or createProjectedGeometryInView writes
 * the result.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using BrareRio.Analysis.Import;
using BrareRio.DBUtils;
using BrareRio.Geometry;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.Revit.Geometry;
using BrareRio.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BrareRio.Revit.Infra
{
    public partial class GeometryProjector : TaskReporter
    {
        private UIDocument m_UIDocument = null;

        private Document m_revitDocument = null;

        private IGeoCurve m_curve;

        private List<Face> m_hostFaces;

        /// <summary>
        /// Element geometry to project, keyed by the element id's integer value;
        /// collectTargetElements clears and refills it.
        /// </summary>
        private Dictionary<int, ElementGeometry> m_targetElements;

        /// <summary>
        /// Per-face transforms keyed by Face.GetHashCode(), matching the keys used when faces are
        /// subdivided.
        /// </summary>
        private Dictionary<int, Transform> m_xForms;

        /// <summary>
        /// Cache of planar sub-faces keyed by the source face's hash code, so each face is split at
        /// most once while the split succeeds.
        /// </summary>
        private Dictionary<int, List<Face>> m_subdividedFaces;

        /// <summary>
        /// Ids of topography surfaces whose solid was built from their mesh, because ordinary solid
        /// collection found none.
        /// </summary>
        private HashSet<int> m_topography;

        private ProjectionMethod m_mode;

        private Solid m_hostSolid;

        private Curve3d m_alignment;

        private Interval m_intrvl;

        /// <summary>
        /// Pairs of alignment parameter and point from a polygonal approximation; stays null unless
        /// setProjectionMode gets a curve that is not an AlignmentCurve3d.
        /// </summary>
        private List<Tuple<double, Point3d>> m_metric;

        private bool m_isAlignmnetCurve;

        private Tuple<Face, Solid> m_approximationGeometry;

        private bool m_isUsingApproximation;
        public HashSet<int> SectionOffsetElements { get; set; } = new HashSet<int>();


        public bool ConsiderSectionOffset { get; set; } = false;

        public bool ReverseStations { get; set; } = false;

        public bool HasSelection { get; set; } = false;

        public bool Parallel { get; set; } = false;

        public BoundingBoxXYZ BoundingBox { get; private set; } = null;

        protected ElementId m_viewTemplate = ElementId.InvalidElementId;
        private double InterpolationDistance { get; set; } = StructuralComponent.s_DefaultInterpolationDistance;

        private double InterpolationTolerance { get; set; } = StructuralComponent.s_DefaultinterpolationTolerance;

        /// <summary>
        /// Parallel computation is used only when more target elements than this are present, e.g.
        /// 9 or more.
        /// </summary>
        private const int c_objects4ParallelComputation = 8;

        private const int c_maxCurvesInFamily = 800;

        /// <summary>
        /// Seconds before the parallel loop's cancellation token fires.
        /// </summary>
        private const int c_taskTimeOut = 3600;

        private const double c_face_distance_tol = 1.0E-2;

        private const double c_appx_distance_tol = 0.11;

        private const double c_tol = 1.0E-4;

        private const int c_curveComparerPoints = 3;

        private const int c_MaxDuplicatedHiddenCurves = 100;

        private const double c_alphaShape = 0.4;

        private const double c_lod = 0.667;

        private const string c_builtInCategoryKey_HiddenLines = "Hidden";

        private const string c_verticalAlignment_annotation_typeName = "Middle";

        private const string c_verticalAlignment_annotation_typeName_0 = "Start";
        private const string c_verticalAlignment_annotation_typeName_1 = "End";

        /// <summary>
        /// The family fields below are loaded on first access through their properties and then
        /// reused.
        /// </summary>
        private Family m_verticalAlignmentDetail;

        private Family m_verticalAlignmentTag;

        private Family m_GridDetail;

        private GraphicsStyle m_invisibleGraphicsStyle;

        private Family VerticalAlignmentDetail
        {
            get
            {
                if (m_verticalAlignmentDetail == null)
                {
                    m_verticalAlignmentDetail = getVerticalAlignmentAnnotationFamily();
                }
                return m_verticalAlignmentDetail;
            }
        }

        private Family VerticalAlignmentTag
        {
            get
            {
                if (m_verticalAlignmentTag == null)
                {
                    m_verticalAlignmentTag = getVerticalAlignmentTagFamily();
                }
                return m_verticalAlignmentTag;
            }
        }

        private Family GridDetailFamily
        {
            get
            {
                if (m_GridDetail == null)
                {
                    m_GridDetail = getGridDetailFamily();
                }
                return m_GridDetail;
            }
        }

        /// <summary>
        /// Scans all graphics styles for the one whose category is the invisible-lines built-in
        /// category; when none exists the field stays null and the scan repeats on every access.
        /// </summary>
        private GraphicsStyle InvisibleGraphicsStyle
        {
            get
            {
                if (m_invisibleGraphicsStyle == null)
                {
                    var styles = Common.collectElements<GraphicsStyle>(m_revitDocument);
                    var invisible = styles.FirstOrDefault(g => g.GraphicsStyleCategory != null && g.GraphicsStyleCategory.Id.IntegerValue == (int)BuiltInCategory.OST_InvisibleLines);
                    if (invisible != null)
                    {
                        m_invisibleGraphicsStyle = invisible;
                    }
                }
                return m_invisibleGraphicsStyle;
            }
        }

        /// <summary>
        /// A null target map is replaced by an empty one, so m_targetElements is never null; the
        /// mode defaults to surface intersection until setProjectionMode is called.
        /// </summary>
        public GeometryProjector(UIDocument uiDoc, IGeoCurve baseCurve, List<Face> baseFaces, Dictionary<int, ElementGeometry> target = null)
        {
            m_UIDocument = uiDoc;
            m_revitDocument = uiDoc.Document;
            m_curve = baseCurve;
            m_hostFaces = baseFaces;
            m_targetElements = target ?? new Dictionary<int, ElementGeometry>();
            m_subdividedFaces = new Dictionary<int, List<Face>>();
            m_mode = ProjectionMethod.SurfaceIntersection;
            m_isUsingApproximation = false;
            m_topography = new HashSet<int>();
            m_metric = null;
        }

        #region private Methods, not safe to call form outside of the class.

        /// <summary>
        /// Reads interpolation distance and tolerance from the shared accuracy settings for the
        /// given length; they replace the StructuralComponent defaults.
        /// </summary>
        private void initializeAccuracySettings(Document rvtDoc, double length)
        {
            var (interpolationDistance, interpolationTolerance) = CreateUnfoldedViewOnAxis.getAccuracySettings(m_revitDocument, length);
            InterpolationDistance = interpolationDistance;
            InterpolationTolerance = interpolationTolerance;
        }

        /// <summary>
        /// Maps each face's hash code to its transform; faces whose sample point cannot be
        /// projected onto the base curve get no entry.
        /// </summary>
        private Dictionary<int, Transform> defineFaceXformation(List<Face> faces)
        {
            Dictionary<int, Transform> xforms = new Dictionary<int, Transform>();

            foreach (var f in faces)
            {
                var xform = defineFaceXformation(f);
                if (xform != null)
                {
                    xforms[f.GetHashCode()] = xform;
                }
            }
            return xforms;
        }

        /// <summary>
        /// An empty or null split is not cached, so such a face is split again on the next call; a
        /// successful split also registers a transform for each planar sub-face in m_xForms.
        /// </summary>
        private List<Face> getOrCreateSubDivededFace(Face face)
        {
            if (m_subdividedFaces.TryGetValue(face.GetHashCode(), out var subFaces))
            {
                return subFaces;
            }

            var planar_faces = toPlanarFaces(face);

            if (planar_faces == null || !planar_faces.Any())
            {
                return null;
            }

            m_subdividedFaces[face.GetHashCode()] = planar_faces;
            foreach (var ff in planar_faces)
            {
                var xform = defineFaceXformation(ff);
                if (xform != null)
                {
                    m_xForms[ff.GetHashCode()] = xform;
                }
            }
            return planar_faces;
        }

        private Transform defineFaceXformation(Face fc)
        {
            // A point at parameter 0.5 on the face serves as the sample that is projected onto the
            // base curve.
            Sof_Face<Face> cFace = new Sof_Face<Face>(fc);

            XYZ ptInFace = cFace.getPointXYZonFace(0.5);

            UV uv = UV.Zero;

            Transform tf_face = fc.ComputeDerivatives(uv);

            // Without a projection parameter there is no curve frame to align with, so the face
            // gets no transform.
            if (!m_curve.project(ptInFace, out double param))
            {
                return null;
            }

            // The curve frame at the projected parameter provides the origin that is moved to
            // zero.
            Transform tr_curve = m_curve.computeDerivatives(param);

            XYZ o_face = tr_curve.Origin;
            Transform xformToOrigin = Transform.CreateTranslation(-o_face);

            tf_face = tf_face.normalize();

            Transform r0 = GeomFunc.matchTransformation(tf_face.asRotation(), Transform.Identity);

            Transform xformAdjustment = Transform.Identity;

            // Transform.Multiply applies the right-hand transform first, so a point passes through
            // the face frame, then the shift by minus the curve origin, then r0; the identity
            // adjustment leaves the result unchanged.
            Transform xform = xformToOrigin.Multiply(tf_face);
            xform = r0.Multiply(xform);
            xform = xformAdjustment.Multiply(xform);

            return xform;
        }

        #endregion private Methods, not safe to call form outside of the class.

        #region public  Method exposed to the Infrastructure.

        /// <summary>
        /// Requires a non-null alignment, because its domain is read at once; the domain length
        /// drives the accuracy settings, and the tolerance sets how finely the parameter-point
        /// table is sampled.
        /// </summary>
        public void setProjectionMode(ProjectionMethod mode, Solid cutSolid = null, Curve3d alignment = null)
        {
            m_mode = mode;
            m_hostSolid = cutSolid;
            m_alignment = alignment;
            var t = m_alignment.domain();
            m_intrvl = new Interval(t.minVal(), t.maxVal());
            m_isAlignmnetCurve = m_alignment is AlignmentCurve3d;

            initializeAccuracySettings(m_revitDocument, m_intrvl.length());
            if (!m_isAlignmnetCurve)
            {
                var mpoints = m_alignment.getPolygonalApproximation(InterpolationTolerance).ToList();
                m_metric = mpoints.Select(it => Tuple.Create(m_alignment.getParamAtPoint(it), it)).ToList();
            }
        }

        public void setApproximationSolidFace(Tuple<Face, Solid> geo)
        {
            m_approximationGeometry = geo;
        }

        /// <summary>
        /// Progress runs 5, then 10 once the ids are found, then 10 + 80·k/N per element, and
        /// finally 100. For example, with 40 ids, the 10th element reports 10 + 80·10/40 = 30.
        /// </summary>
        public void collectTargetElements(BoundingBoxXYZ bbox, ICollection<ElementId> excusion = null, View view = null)
        {
            log_process("Processing input Data for gemetric operations");
            updateProgress(ProcessManager.TaskType.ProcessData, 5);
            BoundingBox = bbox;
            m_targetElements.Clear();
            // excusion = 1.0 is too small to get the near snap articale, adjust the decimal to 1.01
            List<ElementId> idlist = m_revitDocument.findIntersecElements(bbox, 1.01, view, excusion);
            if (ConsiderSectionOffset && SectionOffsetElements.Any())
            {
                // Section-offset ids are appended as they are; an id that is also in the
                // intersection list is processed twice, and the second pass overwrites the same
                // dictionary key.
                idlist.AddRange(SectionOffsetElements.Select(e => new ElementId(e)));
            }
            // With no ids the method returns before finishing progress, leaving the target map
            // empty.
            if (!idlist.Any()) { return; }
            // Without a view, coarse geometry is requested independent of any view; with a view,
            // geometry follows that view's settings.
            Options opt = (view == null) ?
                            new Options() { ComputeReferences  = false, DetailLevel = ViewDetailLevel.Coarse, IncludeNonVisibleObjects = false } :
                            new Options() { View = view , IncludeNonVisibleObjects = false};
            #region For huge models > 3GB the project crashes after load and not due to this method!!!!!

            log_process("All intersecting elements collected");
            updateProgress(ProcessManager.TaskType.ProcessData, 10);

            int count = 0;

            foreach (var elId in idlist)
            {
                Element ele = m_revitDocument.getElement(elId);
                // Null elements, elements with no category and view-specific elements (a valid
                // owner view) are skipped without advancing the progress counter.
                if (ele == null || ele.Category == null || ele.OwnerViewId != ElementId.InvalidElementId)
                {
                    continue;
                }

                GeometryElement geo = ele.get_Geometry(opt);
                if (geo != null && geo.Any())
                {
                    var collector = new SolidCollector();
                    // Symbol geometry is converted to instance coordinates so that family instance
                    // solids sit at their placed location.
                    collector.setConvertFromSymbolToInstanceCoordinates(true);
                    var solids = collector.collectGeometryObjects(geo).Select(it => new ExtendedSolid() { Solid = it as Solid, Volume = (it as Solid).Volume }).ToList();
                    // Topography surfaces often yield no solid, so their mesh is turned into one
                    // and the element id is remembered as topography.
                    if (!solids.Any() && ele is TopographySurface)
                    {
                        var mSolid = parseTopographyMesh(geo);
                        if (mSolid != null)
                        {
                            solids = new List<ExtendedSolid>(1) { new ExtendedSolid() { Solid = mSolid, Volume = mSolid.Volume } };
                            m_topography.Add(ele.Id.IntegerValue);
                        }
                    }
                    // Only elements that return geometry get an entry; the counter below still
                    // advances for those without geometry.
                    m_targetElements[elId.IntegerValue] = new ElementGeometry() { Geometry = geo, Solids = solids, Id = elId.IntegerValue };
                }
                log_geo($"Processing Element : {elId.IntegerValue} - {ele.Name}");
                updateProgress(ProcessManager.TaskType.ProcessData, 100, 10 + (80 * ((double)(++count)) / idlist.Count));
            }
            #endregion For huge modles > 3GB the project crashes after load and not due to this method!!!!!
            // The constant holds 100 and is used here as the final progress value.
            updateProgress(ProcessManager.TaskType.ProcessData, c_MaxDuplicatedHiddenCurves);
            log_process("GeometryProjector is initialized.");
        }


        public View createHostView(string name)
        {
            if (this.Abort) { return null; }
            View viewToProjectGeometry = null;
            // Curve-based mode needs a real section view; any other mode draws into a drafting
            // view.
            if (m_mode == ProjectionMethod.CurveBasedSolidIntersection)
            {
                var types = m_revitDocument.getViewFamilyTypes();
                // Without a section view family type no section can be created, so null is
                // returned.
                if (!types.ContainsKey(ViewFamily.Section))
                {
                    return null;
                }
                const double scale = 1;
                const double contourOffset = 1E-2;

                var org = XYZ.Zero;
                var sectionLength = BrareRio.Utils.Units.m2ft(scale);
                var heightOffset = BrareRio.Utils.Units.m2ft(contourOffset);

                // Builds a frame whose view direction (Z) is the factory's Y axis and whose up
                // direction is the factory's Z axis; X = Y × Z keeps it right-handed.
                var ortho = Transform.Identity;
                ortho.Origin = org;
                ortho.BasisZ = InfraCurveFactory.CoordinateSystem.BasisY;
                ortho.BasisY = InfraCurveFactory.CoordinateSystem.BasisZ;
                ortho.BasisX = ortho.BasisY.CrossProduct(ortho.BasisZ).Normalize();

                // The two diagonals of the X-Y plane give four corners at distance sectionLength
                // (1 m, about 3.28 ft) from the origin.
                var bav = (ortho.BasisX + ortho.BasisY).Normalize();
                var buv = (ortho.BasisX - ortho.BasisY).Normalize();

                var ov = org + (bav * sectionLength);
                var uv = org - (buv * sectionLength);
                var uu = org - (bav * sectionLength);
                var vv = org + (buv * sectionLength);

                BoundingBoxXYZ cropBox = new BoundingBoxXYZ();

                // The crop box starts as a single point at the origin in frame coordinates and
                // grows as the corners are inserted.
                cropBox.Max = ortho.Inverse.OfPoint(org);
                cropBox.Min = cropBox.Max;
                cropBox.Transform = ortho;

                cropBox.insert(ov, false);
                cropBox.insert(uv, false);
                cropBox.insert(uu, false);
                cropBox.insert(vv, false);

                // The same four corners raised by 0.01 m along the view direction give the section
                // box its depth.
                cropBox.insert(ov + (ortho.BasisZ * heightOffset), false);
                cropBox.insert(uv + (ortho.BasisZ * heightOffset), false);
                cropBox.insert(uu + (ortho.BasisZ * heightOffset), false);
                cropBox.insert(vv + (ortho.BasisZ * heightOffset), false);

                var view = ViewSection.CreateSection(m_revitDocument, types[ViewFamily.Section].Id, cropBox);
                if (view == null) { return null; }

                view.ViewTemplateId = m_viewTemplate;
                view.Name = name;
                view.DisplayStyle = DisplayStyle.ShadingWithEdges;
                view.CropBoxActive = false;
                view.CropBoxVisible = false;
                view.Discipline = ViewDiscipline.Structural;
                Parameters.setParameter(view, BuiltInParameter.MODEL_GRAPHICS_STYLE, 1);

                // Every category in s_sectionModelCategorires is unhidden, even if the view
                // template hides it.
                foreach (var et in s_sectionModelCategorires)
                {
                    view.SetCategoryHidden(et, false);
                }
                viewToProjectGeometry = view;
            }
            else
            {
                viewToProjectGeometry = m_revitDocument.createDraftingView(name);
            }
            if(viewToProjectGeometry!=null)
            {
                // The constant holds 100, so the view scale becomes 1:100.
                viewToProjectGeometry.Scale = c_MaxDuplicatedHiddenCurves;
            }
            return viewToProjectGeometry;
        }

        public bool projectGeometry(View hostView = null)
        {
            // Returns false only when no element produced curves; only Item1 of each result is
            // written, and Item2 is not used here.
            var geo = computeProjectedGeometry();
            if (!geo.Any())
            {
                return false;
            }
            if (hostView == null)
            {
                #region

                // Without a host view, each element's curves become one direct shape whose name
                // combines "ID_" with the element id.
                foreach (var elGeometry in geo)
                {
                    elGeometry.Value.Item1.SelectMany(it => it).createModelCurvesAsDirectShape(m_revitDocument,
                       BuiltInCategory.OST_Lines, StructuralHelper.s_AppID, "ID_", (elGeometry.Key).ToString());
                }
                return true;

                #endregion
            }
            if (m_mode == ProjectionMethod.CurveBasedSolidIntersection)
            {
                return createInViewAsDetail(hostView, geo);
            }
            return createInView(hostView, geo);
        }

        public bool createProjectedGeometryInView(Dictionary<int, Tuple<List<List<Autodesk.Revit.DB.Curve>>, List<Autodesk.Revit.DB.Curve>>> geo, View view)
        {
            // An abort counts as success here, so callers do not treat it as a failure.
            if (Abort) { return true; }
            if (m_mode == ProjectionMethod.CurveBasedSolidIntersection)
            {
                return createInViewAsDetail(view, geo);
            }
            return createInView(view, geo);
        }

        private bool createInView(View view, Dictionary<int, Tuple<List<List<Autodesk.Revit.DB.Curve>>, List<Autodesk.Revit.DB.Curve>>> geo)
        {
            #region

            foreach (var elGeometry in geo)
            {
                createInView(view, elGeometry.Value.Item1.SelectMany(cv => cv), elGeometry.Key.ToString());
            }
            return true;

            #endregion
        }

        /// <summary>
        /// Adds one detail curve per input curve to the view; failures from the document raise
        /// exceptions rather than returning false.
        /// </summary>
        private bool createInView(View view, IEnumerable<Curve> geo, string name = "")
        {
            foreach (var curv in geo)
            {
                m_revitDocument.Create.NewDetailCurve(view, curv);
            }
            return true;
        }

        public Dictionary<int, Tuple<List<List<Autodesk.Revit.DB.Curve>>, List<Autodesk.Revit.DB.Curve>>> computeProjectedGeometry()
        {
            var geoPairs = new Dictionary<int, Tuple<List<List<Autodesk.Revit.DB.Curve>>, List<Autodesk.Revit.DB.Curve>>>();
            if (this.Abort)
            {
                return geoPairs;
            }
            log_geo("Compute Projected Geometry on Surface.");
            // The token is created together with the options, so the 3600-second limit counts from
            // the start of the loop; when it fires, Parallel.ForEach raises an
            // OperationCanceledException.
            if (Parallel && m_targetElements.Count> c_objects4ParallelComputation)
            {
                Counter cnt = new Counter() { K = 0, T = m_targetElements.Count };
                var options = new ParallelOptions
                {
                    MaxDegreeOfParallelism = System.Environment.ProcessorCount,
                    CancellationToken = new CancellationTokenSource(TimeSpan.FromSeconds(c_taskTimeOut)).Token
                };
                System.Threading.Tasks.Parallel.ForEach(m_targetElements, options, (geo) =>
                {
                    if (this.Abort)
                    {
                        return;
                    }
                    try
                    {
                        Application.Instance.logMessage($"Computing 2D Geometry for element {geo.Key}");
                        var trgSegms = computeProjectedGeometry(geo.Value);
                        if (trgSegms != null && trgSegms.Item1 != null)
                        {
                            // Dictionary is not thread-safe, so writes into the shared result are
                            // serialized.
                            lock (geoPairs)
                            {
                                geoPairs[geo.Key] = trgSegms;
                            }
                        }
                        // The counter lock keeps each increment and its progress value consistent
                        // across threads.
                        lock (cnt)
                        {
                            updateProgress(ProcessManager.TaskType.GenerateGeometry, 100, (100) * ((double)(++cnt.K)) / cnt.T);
                        }
                        Application.Instance.logMessage($"Projected Geometry compute for element {geo.Key}.");
                    }
                    catch (Exception ex)
                    {
                        Application.Instance.logError($"Cannot project geometry {geo.Key}: {ex.Message}\n{ex.StackTrace}.");
                    }
                });
            }
            else
            {
                var count = 0;
                foreach (var geo in m_targetElements)
                {
                    // On abort the partial result is returned without being stored in Geo.
                    if (this.Abort) { return geoPairs; }
                    log_geo($"Computing 2D Geometry for element {geo.Key}");

                    var trgSegms = computeProjectedGeometry(geo.Value);
                    // Results with null curve lists are dropped, so absent keys mean the element
                    // produced nothing.
                    if (trgSegms != null && trgSegms.Item1 != null)
                    {
                        geoPairs[geo.Key] = trgSegms;
                    }
                    updateProgress(ProcessManager.TaskType.GenerateGeometry, 100, (100) * ((double)(++count)) / m_targetElements.Count);
                    log_geo($"Projected Geometry compute for element {geo.Key}.");
                }
            }
            updateProgress(ProcessManager.TaskType.GenerateGeometry,c_MaxDuplicatedHiddenCurves);
            log_geo($"Projected Geometry for {m_targetElements.Count} Elements created.");
            // The last full result is kept in Geo for reuse by the rest of the class.
            Geo = geoPairs;
            return geoPairs;
        }
        #endregion public  Method exposed to the Infrastructure

        Dictionary<int, Tuple<System.Collections.Generic.List<System.Collections.Generic.List<Curve>>, System.Collections.Generic.List<Curve>>> Geo
        {
            get;
            set;
        }

        private Tuple<List<List<Curve>>, List<Curve>> computeProjectedGeometry(ElementGeometry geo)
        {
            // Solid subtraction and curve-based solid intersection share one routine; any other
            // mode returns null, which callers drop.
            switch (m_mode)
            {
                case ProjectionMethod.SurfaceIntersection:
                    {
                        return computeProjectedGeometryBySurfaceIntersection(geo);
                    }
                case ProjectionMethod.SolidSubstraction:
                case ProjectionMethod.CurveBasedSolidIntersection:
                    {
                        return computeProjectedGeometrySolidSubstraction(geo);
                    }
            }
            return null;
        }

        /// <summary>
        /// Combines all meshes in the geometry into one solid; returns null when the geometry holds
        /// no mesh.
        /// </summary>
        private Solid parseTopographyMesh(Autodesk.Revit.DB.GeometryElement geo)
        {
            List<Autodesk.Revit.DB.Mesh> meshes = geo.collectMeshGeometry();
            if (!meshes.Any()) { return null; }
            return meshes.toSolid();
        }
    }
}
