/*
 * Builds Revit reinforcement from the U and V grid curves of a host face, spaced by one
 * distribution rule per direction. Each constructor reads curve-fitting settings from the document
 * and computes the grid curves at once; setData or refreshNormal must then supply the bar normal,
 * because IsValid stays false until it is set. The creation methods all feed those curves through
 * createRebarForCurves and applyOffset, then output them as single bars, rebar containers or one
 * free-form bar per direction. Free-form bars also get their distribution rule stored on the
 * element, and their custom handles constrained to the face. m_face may be replaced by a
 * regenerated face after the grid curves are made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using BrareRio.DBUtils;
using BrareRio.Revit.Geometry;
using static BrareRio.Revit.Reinforcement.Dialogs.ConfigRebarCreationWindow;

namespace BrareRio.Revit.Reinforcement
{
    /// <summary>
    /// Class for Bidimensional Rebar Surface on surface
    /// </summary>
    public class RebarSurface
    {
        #region Private fields

        private Document m_revitDocument;
        private Element m_host;
        private Face m_face;
        private  List<Curve> m_curvesU;
        private List<Curve> m_curvesV;
        /// <summary>
        /// Controls whether the face is looked up again on the host geometry after the grid curves
        /// are created.
        /// </summary>
        private bool m_isElementGeo;
        /// <summary>
        /// Fallback reference, used when m_face has no Reference of its own, and as the preferred
        /// target of the tag-1 free-form constraint.
        /// </summary>
        private Reference m_faceRef;
        /// <summary>
        /// Either rule may be null when the advanced constructor is used; every creation path
        /// checks for null and isValid before using a rule.
        /// </summary>
        private RebarDistributionRule m_distributionU;
        private RebarDistributionRule m_distributionV;
        /// <summary>
        /// Filled by setCurveFittingOptions; read only in createRebarForCurves when a curve is
        /// neither a line nor an arc.
        /// </summary>
        protected CurveFitting m_fittingOps;

        //FREE FORM VARIABLES------------
        private RebarShape m_shape;
        private Line m_dPath;

        /// <summary>
        /// Stays at its default until setData runs; IsValid accepts only Single, so creation is
        /// blocked until then.
        /// </summary>
        private RebarLayoutRule m_layoutRule;
        private RebarStyle m_style;

        //BARS VARIABLES-----------------------
        private XYZ m_barNormal; //bar normal direction

        /// <summary>
        /// Shared tolerance for line detection, curve approximation and parameter-at-distance
        /// searches.
        /// </summary>
        private const double c_tol = 0.00000001;

        #endregion Private fields

        #region Properties

        /// <summary>
        /// Return true if grid curves on face were computed correctly
        /// </summary>
        private bool IsInitialized
        {
            get
            {
                // Both lists are set together by createUVcurvesOnSurface, so either one being null
                // means the grid was not computed.
                return (m_curvesU != null && m_curvesV != null);
            }
        }

        /// <summary>
        /// Return true if object has required data for creation
        /// </summary>
        public bool IsValid
        {
            get
            {
                // m_barNormal is null and m_layoutRule is not Single until setData or
                // refreshNormal runs, so every creation method returns empty results before that
                // call. One valid direction is enough.
                return this.IsInitialized &&
                       RebarHostData.IsValidHost(this.m_host) &&
                       m_barNormal != null &&
                       m_layoutRule == RebarLayoutRule.Single && //only single supported right now
                       ((m_distributionU != null && m_distributionU.isValid) || (m_distributionV != null && m_distributionV.isValid));
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Constructor for simple rebar mat settings
        /// </summary>
        public RebarSurface(Document revitDoc, Element host, Face tFace, double maxSpacingU, double maxSpacingV, double angle, bool isElementGeometry = true, Reference faceRef = null)
        {
            // The simple form gives both directions a MaximumSpacing rule with the same rotation
            // angle, so both directions are always present and differ only in spacing.
            m_revitDocument = revitDoc;
            m_host = host;
            m_face = tFace;
            m_isElementGeo = isElementGeometry;
            m_faceRef = faceRef;
            m_distributionU = new RebarDistributionRule();
            m_distributionU.LayoutRule = SpacingRuleLayout.MaximumSpacing;
            m_distributionU.Spacing = maxSpacingU;
            m_distributionU.Rotation = angle;
            m_distributionV = new RebarDistributionRule();
            m_distributionV.LayoutRule = SpacingRuleLayout.MaximumSpacing;
            m_distributionV.Spacing = maxSpacingV;
            m_distributionV.Rotation = angle;
            // Fitting options are read before the grid is built; they are consumed later, when
            // bars are generated.
            setCurveFittingOptions();

            m_curvesU = null;
            m_curvesV = null;
            // Grid curves are computed at once. This may also swap m_face for its regenerated
            // equivalent.
            createUVcurvesOnSurface();
        }

        /// <summary>
        /// Constructor for advanced rebar mat settings
        /// </summary>
        public RebarSurface(Document revitDoc, Element host, Face tFace, RebarDistributionRule distU = null, RebarDistributionRule distV = null, bool isElementGeometry = true, Reference faceRef = null)
        {
            // Either distribution may be null; createUVcurvesOnSurface receives them as given, and
            // only non-null valid rules produce bars.
            m_revitDocument = revitDoc;
            m_host = host;
            m_face = tFace;
            m_isElementGeo = isElementGeometry;
            m_faceRef = faceRef;
            m_distributionU = distU;
            m_distributionV = distV;
            setCurveFittingOptions();

            m_curvesU = null;
            m_curvesV = null;
            createUVcurvesOnSurface();
        }

        #endregion Constructors

        #region Setters

        /// <summary>
        /// Also assigns the bar type to every distribution rule that exists, which the other
        /// overload does not do. Style, shape and dPath are overwritten each time, even when left
        /// at their defaults.
        /// </summary>
        public void setData(RebarBarType rbType, XYZ normal, RebarStyle style = RebarStyle.Standard, RebarShape shape = null, Line dPath = null)
        {
            m_style = style;
            m_shape = shape;
            m_dPath = dPath;

            m_barNormal = normal;
            m_layoutRule = RebarLayoutRule.Single; //the only supported on surfaces
            if (m_distributionU != null) { m_distributionU.BarType = rbType; }
            if (m_distributionV != null) { m_distributionV.BarType = rbType; }
        }

        /// <summary>
        /// Leaves the bar types of the rules untouched, so they must already carry one before bars
        /// are created.
        /// </summary>
        public void setData(XYZ normal, RebarStyle style = RebarStyle.Standard, RebarShape shape = null, Line dPath = null)
        {
            m_style = style;
            m_shape = shape;
            m_dPath = dPath;

            m_barNormal = normal;
            m_layoutRule = RebarLayoutRule.Single; //the only supported on surfaces
        }

        /// <summary>
        /// Recalculate normal using face Center of gravity
        /// Doesn't work always: use this only with simple surfaces
        /// </summary>
        /// <param name="negate"> use to inveert normal (use on bottom faces of hosts)</param>
        public void refreshNormal(bool negate = false)
        {
            // Evaluates the face normal at the face's centre of gravity, so the result reflects
            // only that one point of a curved face.
            XYZ tmpNormal = m_face.ComputeNormal(Sof_Face<Face>.calculateFaceCG(m_face));
            if (negate) { tmpNormal = tmpNormal.Negate(); }
            // Calls the short setData with only the normal, so style goes back to Standard and
            // shape and dPath go back to null.
            setData(tmpNormal);
        }

        private void setCurveFittingOptions()
        {
            ConfigRebarCreationItem rebarConfig;
            UserDictionaryAccess dictAccess = new UserDictionaryAccess(m_revitDocument);
            // Settings come from the document's user dictionary; when no entry is stored, a
            // default configuration built for this document is used instead.
            dictAccess.deserializeFromDictionary(ConfigRebarCreationItem.Sof_Key, out rebarConfig);
            if (rebarConfig == null) { rebarConfig = new ConfigRebarCreationItem(m_revitDocument); }

            m_fittingOps.IsRelative = rebarConfig.CurveApproximation.UseRel;
            // The tolerance meaning depends on the mode: level of detail when relative, a raw
            // absolute length otherwise.
            m_fittingOps.Tol = m_fittingOps.IsRelative ? rebarConfig.CurveApproximation.LOD : rebarConfig.CurveApproximation.RawAbsoluteTol;
            m_fittingOps.Try_InPlane = rebarConfig.CurveApproximation.TryInPlane;
            m_fittingOps.InPlane_Tol = rebarConfig.CurveApproximation.RawInPlaneTol;
            m_fittingOps.IncludeFillet = rebarConfig.IncludeFillets;
        }

        #endregion Setters

        #region Revit Rebar

        /// <summary>
        /// Create bidimensional region to represent rebar surface of host using settings of this object
        /// </summary>
        /// <param name="offsetU">offset along U on surface</param>
        /// <param name="offsetV">offset along V on surface</param>
        /// <param name="latU">offset along cover direction for rebar bars on 'U' measuring gap from surface, so it depends on which 'face' of surface rebar is created</param>
        /// <param name="latV">offset along cover direction for rebar bars on 'V'</param>
        /// <returns></returns>
        public List<Rebar> createBidimensionalRebarRegion(double offsetU = 0, double offsetV = 0, double latU = 0, double latV = 0)
        {
            // Both directions go through the same path; a direction whose rule is null or invalid
            // is silently skipped.
            return createRebarOnSurface(true, true, offsetU, offsetV, latU, latV);
        }

        /// <summary>
        /// Create region to represent rebar surface region of host using settings of this object
        /// </summary>
        /// <param name="offsetU">offset along U on surface</param>
        /// <param name="latU">offset along cover direction for rebar bars on 'U' measuring gap from surface, so it depends on which 'face' of surface rebar is created</param>
        /// <returns></returns>
        public List<Rebar> createRebarRegionOnU(double offsetU = 0, double latU = 0)
        {
            // V gets zero offsets and is not created at all.
            return createRebarOnSurface(true, false, offsetU, 0, latU, 0);
        }

        /// <summary>
        /// Create region to represent rebar surface region of host using settings of this object
        /// </summary>
        /// <param name="offsetV">offset along V on surface</param>
        /// <param name="latV">offset along cover direction for rebar bars on 'V' measuring gap from surface, so it depends on which 'face' of surface rebar is created</param>
        /// <returns></returns>
        public List<Rebar> createRebarRegionOnV(double offsetV = 0, double latV = 0)
        {
            // U is skipped entirely; only the V curves are turned into bars.
            return createRebarOnSurface(false, true, 0, offsetV, 0, latV);
        }

        private List<Rebar> createRebarOnSurface(bool createU, bool createV, double offsetU, double offsetV, double latU, double latV)
        {
            List<Rebar> result = new List<Rebar>();
            // Recomputes the grid if an earlier attempt left a list null. Validation happens after
            // this retry.
            if (!this.IsInitialized) { createUVcurvesOnSurface(); }
            if (!this.IsValid) { return result; }
            List<RevitRebar> tmpRebar = new List<RevitRebar>();
            if (createU && m_distributionU != null && m_distributionU.isValid)
            { tmpRebar.AddRange(createRebarForCurves(m_curvesU, m_distributionU, offsetU, latU)); }
            if (createV && m_distributionV != null && m_distributionV.isValid)
            { tmpRebar.AddRange(createRebarForCurves(m_curvesV, m_distributionV, offsetV, latV)); }
            //rebar are created as single items.

            foreach (RevitRebar rr in tmpRebar)
            {
                // Bars that need complex curves are not created as rebar; they are broken into
                // basic curves and drawn as model curves instead, so they never appear in the
                // returned list.
                if (rr.hasComplexCurves())
                {
                    //convert in basic curves and create as model curves
                    List<Curve> tmpModelCurves = GeomFunc.toBasicCurves(rr.getCurves(), 0.1, false);
                    GeomFunc.createModelCurves(tmpModelCurves, m_revitDocument);
                }
                else
                {
                    Rebar tmpRebarItem = rr.createRebarInHost();
                    // A null result from createRebarInHost is dropped, so the returned count can
                    // be lower than the number of grid curves.
                    if (tmpRebarItem != null) { result.Add(tmpRebarItem); }
                }
            }
            return result;
        }

        #endregion Revit Rebar

        #region Revit Rebar in Container


        /// <summary>
        /// Create bidimensional region to represent rebar surface of host using settings of this object
        /// </summary>
        /// <param name="offsetU">offset along U on surface</param>
        /// <param name="offsetV">offset along V on surface</param>
        /// <param name="latU">offset along cover direction for rebar bars on 'U'</param>
        /// <param name="latV">offset along cover direction for rebar bars on 'V'</param>
        /// <returns></returns>
        public List<RebarContainer> createBidimensionalRebarContainerRegion(double offsetU = 0, double offsetV = 0, double latU = 0, double latV = 0)
        {
            return createRebarContainerOnSurface(true, true, offsetU, offsetV, latU, latV);
        }

        private List<RebarContainer> createRebarContainerOnSurface(bool createU, bool createV, double offsetU, double offsetV, double latU, double latV)
        {
            List<RebarContainer> result = new List<RebarContainer>();
            if (!this.IsInitialized) { createUVcurvesOnSurface(); }
            if (!this.IsValid) { return result; }
            // Results are kept per direction so that each direction's bars, which share one bar
            // type and layout, go into containers of their own.
            List<List<RevitRebar>> tmpRebar = new List<List<RevitRebar>>();
            if (createU && m_distributionU != null && m_distributionU.isValid)
            { tmpRebar.Add(createRebarForCurves(m_curvesU, m_distributionU, offsetU, latU)); }
            if (createV && m_distributionV != null && m_distributionV.isValid)
            { tmpRebar.Add(createRebarForCurves(m_curvesV, m_distributionV, offsetV, latV)); }

            //rebar are created as single items.

            foreach (List<RevitRebar> list in tmpRebar)
            {
                //each rebar has same bartype and same layout: create one container
                List<RebarContainer> subres = ReinforcementHelper.createRebarContainer(m_host, list);
                // Null or empty container results for a direction are skipped.
                if (subres != null && subres.Any()) { result.AddRange(subres); }
            }

            return result;
        }

        #endregion Revit Rebar in Container

        #region Revit FreeForm

        /// <summary>
        /// Produces only the curve sets, one IList per bar, with no Revit element created. Both
        /// outputs are empty lists, never null, when the object is invalid or a direction is off.
        /// </summary>
        public void createFreeFormRebarCurves(bool createU, bool createV, double offsetU, double offsetV, double latU, double latV, out List<IList<Curve>> uCurves, out List<IList<Curve>> vCurves)
        {
            uCurves = new List<IList<Curve>>();
            vCurves = new List<IList<Curve>>();
            if (!this.IsInitialized) { createUVcurvesOnSurface(); }
            if (!this.IsValid) { return; }
            List<RevitRebar> tmpRebar = new List<RevitRebar>();
            if (createU && m_distributionU != null && m_distributionU.isValid)
            {
                List<RevitRebar> rebars = createRebarForCurves(m_curvesU, m_distributionU, offsetU, latU);
                // Bars that createRebarForCurves dropped or split change the count here, so
                // uCurves need not match the grid-curve count one to one.
                if (rebars.Any()) { uCurves.AddRange(rebars.Select(it => (IList<Curve>)it.getCurves())); }
            }
            if (createV && m_distributionV != null && m_distributionV.isValid)
            {
                List<RevitRebar> rebars = createRebarForCurves(m_curvesV, m_distributionV, offsetV, latV);
                if (rebars.Any()) { vCurves.AddRange(rebars.Select(it => (IList<Curve>)it.getCurves())); }
            }
        }

        /// <summary>
        /// Create free form rebar on surface on both directions
        /// </summary>
        /// <param name="offsetU">offset along U on surface</param>
        /// <param name="offsetV">offset along V on surface</param>
        /// <param name="latU">offset along cover direction for rebar bars on 'U'</param>
        /// <param name="latV">offset along cover direction for rebar bars on 'V'</param>
        /// <returns></returns>
        public List<Rebar> createFreeFormRebarSurface(double offsetU, double offsetV, double latU, double latV)
        {
            return createFreeFormRebarSurface(true, true, offsetU, offsetV, latU, latV);
        }

        /// <summary>
        /// Create free form rebar on surface
        /// </summary>
        /// <param name="createU">create on 'U' direction</param>
        /// <param name="createV">create on 'V' direction</param>
        /// <param name="offsetU">offset along U on surface</param>
        /// <param name="offsetV">offset along V on surface</param>
        /// <param name="latU">offset along cover direction for rebar bars on 'U'</param>
        /// <param name="latV">offset along cover direction for rebar bars on 'V'</param>
        /// <returns></returns>
        public List<Rebar> createFreeFormRebarSurface(bool createU, bool createV, double offsetU, double offsetV, double latU, double latV)
        {
            // Keyed by direction, so at most one free-form bar exists per direction and the
            // constraint loop knows which offset belongs to it.
            Dictionary<RebarSurfaceOrientation.ParametricDirection, Rebar> result = new Dictionary<RebarSurfaceOrientation.ParametricDirection, Rebar>();
            List<IList<Curve>> uCurves;
            List<IList<Curve>> vCurves;
            createFreeFormRebarCurves(createU, createV, offsetU, offsetV, latU, latV, out uCurves, out vCurves);
            if (createU && m_distributionU != null && m_distributionU.isValid)
            {
                // Free-form rebar is created through the surface server identified by
                // RebarSurfaceServer.Guid. The curves just computed are then handed over as the
                // bar set.
                Rebar ffr = Rebar.CreateFreeForm(m_revitDocument, RebarSurfaceServer.Guid, m_distributionU.BarType, m_host);
                if (ffr != null)
                {
                    ffr.GetFreeFormAccessor().SetCurves(uCurves);
                    var valid = ReinforcementHelper.toRebarLayoutRule(m_distributionU.LayoutRule);
                    // The item count passed is NumberOfItems + 1. For a non-Single layout it is at
                    // least 2, so NumberOfItems 0 gives Max(1, 2) = 2, while Single with 0 gives
                    // 1.
                    ReinforcementHelper.setLayoutRule(ffr, valid, valid != RebarLayoutRule.Single ? Math.Max(m_distributionU.NumberOfItems + 1, 2) : m_distributionU.NumberOfItems + 1, m_distributionU.Spacing, 1.0, true, true, true);
                    storeDistributionRule(ffr, m_distributionU, RebarSurfaceOrientation.ParametricDirection.U);
                    result[RebarSurfaceOrientation.ParametricDirection.U] = ffr;
                }
            }
            if (createV && m_distributionV != null && m_distributionV.isValid)
            {
                Rebar ffr = Rebar.CreateFreeForm(m_revitDocument, RebarSurfaceServer.Guid, m_distributionV.BarType, m_host);
                if (ffr != null)
                {
                    ffr.GetFreeFormAccessor().SetCurves(vCurves);
                    var valid = ReinforcementHelper.toRebarLayoutRule(m_distributionV.LayoutRule);
                    ReinforcementHelper.setLayoutRule(ffr, ReinforcementHelper.toRebarLayoutRule(m_distributionV.LayoutRule), valid != RebarLayoutRule.Single ? Math.Max(m_distributionV.NumberOfItems + 1, 2) : m_distributionV.NumberOfItems + 1, m_distributionV.Spacing, 1.0, true, true, true);
                    // The V rule takes the U rule's rotation whenever a U rule exists, and it is
                    // stored that way. The in-memory V rule is changed as well.
                    m_distributionV.Rotation = m_distributionU == null ? m_distributionV.Rotation : m_distributionU.Rotation;
                    storeDistributionRule(ffr, m_distributionV, RebarSurfaceOrientation.ParametricDirection.V);
                    result[RebarSurfaceOrientation.ParametricDirection.V] = ffr;
                }
            }

            // Try to apply constraints
            foreach (var rebar in result)
            {
                // Only custom handles are handled: tag 1 is tied to the base face with the
                // direction's offset, tag 2 to the neighbouring host faces with offset 0, and
                // other tags are left alone.
                RebarConstraintsManager manager = rebar.Value.GetRebarConstraintsManager();
                IList<RebarConstrainedHandle> handles = manager.GetAllHandles();
                if (handles.Count > 0)
                {
                    for (int i = 0; i < handles.Count; ++i)
                    {
                        RebarConstrainedHandle hEdge = handles[i];
                        if (hEdge.IsCustomHandle())
                        {
                            int tag = hEdge.GetCustomHandleTag();
                            switch (tag)
                            {
                                case 1:
                                    double off = rebar.Key == RebarSurfaceOrientation.ParametricDirection.U ? offsetU : offsetV;
                                    // m_faceRef wins over the face's own reference when both are
                                    // present.
                                    RebarConstraint constraint1 = RebarConstraint.Create(hEdge, new List<Reference>() { m_faceRef ?? m_face.Reference }, false, off);
                                    manager.SetPreferredConstraintForHandle(hEdge, constraint1);
                                    break;
                                case 2:
                                    List<Reference> refs = new List<Reference>();
                                    foreach (EdgeArray edgeArray in m_face.EdgeLoops)
                                    {
                                        foreach (Edge edge in edgeArray)
                                        {
                                            // For each edge of the face, the face on the other
                                            // side is picked by comparing hash codes against
                                            // m_face.
                                            Face tmpFace = m_face.GetHashCode() == edge.GetFace(0).GetHashCode() ? edge.GetFace(1) : edge.GetFace(0);
                                            // Faces without a reference, or belonging to another
                                            // element, are skipped so the constraint targets only
                                            // the host.
                                            if (tmpFace.Reference == null || tmpFace.Reference.ElementId.IntegerValue != m_host.Id.IntegerValue) { continue; }
                                            refs.Add(tmpFace.Reference);
                                        }
                                    }
                                    // With no qualifying neighbour faces, the tag-2 handle is left
                                    // without a preferred constraint.
                                    if (refs.Any()) //in very strange situations there are no edges on faces
                                    {
                                        RebarConstraint constraint2 = RebarConstraint.Create(hEdge, refs, false, 0);
                                        manager.SetPreferredConstraintForHandle(hEdge, constraint2);
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }

            // Finish
            return result.Select(it => it.Value).ToList();
        }

        /// <summary>
        /// The rule and its direction are written into the rebar element's own dictionary under
        /// their type keys, so they stay with the element after creation.
        /// </summary>
        private void storeDistributionRule(Rebar ffr, RebarDistributionRule rule, RebarSurfaceOrientation.ParametricDirection dir)
        {
            ElementDictionaryAccess eda = new ElementDictionaryAccess(ffr);
            eda.serializeToDictionary(RebarDistributionRule.Key, rule);
            eda.serializeToDictionary(RebarSurfaceOrientation.Key, new RebarSurfaceOrientation { Directiuon = dir });
        }

        #endregion Revit FreeForm

        #region Support methods

        /// <summary>
        /// Turns each grid curve into RevitRebar wrappers. For each curve it finds the face UV
        /// under the curve midpoint, derives a bar plane normal, applies the offsets, and then
        /// chooses a representation by curve type and segment count.
        /// </summary>
        private List<RevitRebar> createRebarForCurves(List<Curve> curves, RebarDistributionRule rule, double offset, double latOffset = 0, int maxSegments = 1)
        {
            List<RevitRebar> result = new List<RevitRebar>();
            foreach (Curve cv in curves)
            {
                // The distribution path is a bound line from the origin along the bar normal;
                // Line.CreateBound needs m_barNormal to be non-zero.
                Line dLine = Line.CreateBound(XYZ.Zero, m_barNormal);
                double barDiameter = rule.BarType.BarDiameter;
                int numberOfItems = 1;
                double rbSpacing = rule.Spacing;

                // The second argument makes 0.5 a normalized parameter, so tangent and midpoint
                // are taken halfway along the curve whatever its raw parameter range is.
                XYZ cvTangentAtCVCenter = cv.ComputeDerivatives(0.5, true).BasisX.Normalize();
                XYZ curveNormal = m_barNormal; //reset between each bar
                XYZ curveCenter = cv.Evaluate(0.5, true);
                IntersectionResult iResult = m_face.Project(curveCenter);
                UV pt;
                if (iResult != null) { pt = iResult.UVPoint; }
                else
                {
                    //Sometimes project fails, use intersect with edges
                    Line lZ = Line.CreateBound(curveCenter + curveNormal, curveCenter - curveNormal);
                    IntersectionResultArray iArray;
                    SetComparisonResult sr = m_face.Intersect(lZ, out iArray);
                    if (sr != SetComparisonResult.Disjoint)
                    { pt = iArray[0].UVPoint; }
                    else
                    {
                        // When neither projection nor intersection finds the face, the curve is
                        // skipped, so it yields no bar.
                        BrareRio.Debug.rvt_assert(false);
                        continue;
                    }
                }
                if (cv is Line || GeomFunc.isAlmostLine(cv, c_tol, 1.0, c_tol))
                {
                    // For straight curves the normal is face normal × tangent and is left
                    // unnormalized. It lies in the face's tangent plane, across the bar.
                    curveNormal = m_face.ComputeNormal(pt);
                    curveNormal = curveNormal.CrossProduct(cvTangentAtCVCenter);
                }
                else
                {
                    curveNormal = m_face.ComputeNormal(pt).CrossProduct(cvTangentAtCVCenter).Normalize();
                    XYZ cvBarNorm = ReinforcementHelper.assignBarNormal(cv);
                    // For arcs, the arc's own bar normal replaces the computed one unless the two
                    // are parallel.
                    if (cv is Arc && !BrareRio.DBUtils.GeometryHelper.isParallel(cvBarNorm, curveNormal))
                    { curveNormal = cvBarNorm; }
                }
                // first is true only while no bar has been added yet, and last compares hash codes
                // with the final grid curve. Only those bars get the end shift in applyOffset.
                Curve curve = applyOffset(pt, cv, curveNormal, offset, latOffset, !result.Any(), cv.GetHashCode() == curves.Last().GetHashCode());
                RebarShape rbShape = m_shape;
                if (curve is Line || curve is Arc)
                {
                    RevitRebar rb = new RevitRebar(m_revitDocument, m_host, rbShape, rule.BarType, new List<Curve>() { curve }, dLine, curveNormal, barDiameter, numberOfItems, m_layoutRule, rbSpacing, m_style);
                    result.Add(rb);
                }
                else
                {
                    // When in-plane fitting is on and the curve is already planar, the curve is
                    // kept as it is. Otherwise its tessellation points are refitted.
                    bool try_with_plane = m_fittingOps.Try_InPlane && GeomFunc.areCurvesCoplanar(new List<Curve>() { curve }, 0.000001);
                    var apprC = try_with_plane ? curve : GeomFunc.approximateCurve(curve.Tessellate().ToList(), c_tol, m_fittingOps.Try_InPlane, m_fittingOps.InPlane_Tol);

                    List<Curve> tmpBasics = GeomFunc.toBasicCurves(apprC, m_fittingOps.Tol, m_fittingOps.IsRelative);
                    // maxSegments defaults to 1, so only single-segment results go to the ordinary
                    // paths, and anything longer becomes a RevitSingleIRebar.
                    if (tmpBasics.Count <= maxSegments)
                    {
                        // Arcs or non-planar pieces yield one bar per segment rather than one
                        // multi-segment bar.
                        if (tmpBasics.Any(cu => cu is Arc) == true || !GeomFunc.areCurvesCoplanar(tmpBasics, 0.0000000001))
                        {
                            foreach (Curve single in tmpBasics)
                            {
                                RevitRebar rb = new RevitRebar(m_revitDocument, m_host, rbShape, rule.BarType, new List<Curve>() { single }, dLine, curveNormal, barDiameter, numberOfItems, m_layoutRule, rbSpacing, m_style);
                                result.Add(rb);
                            }
                        }
                        else
                        {
                            if (tmpBasics.All(cu => cu is Line))
                            {
                                if (GeomFunc.areCollinear(tmpBasics.Select(cu => cu as Line)))
                                {
                                    //merge/replace
                                    tmpBasics = new List<Curve>() { Line.CreateBound(tmpBasics.First().GetEndPoint(0), tmpBasics.Last().GetEndPoint(1)) };
                                    //update normal
                                    curveNormal = ((tmpBasics.First() as Line).Direction.CrossProduct(m_face.ComputeNormal(pt)));
                                }
                            }
                            RevitRebar rb = new RevitRebar(m_revitDocument, m_host, rbShape, rule.BarType, tmpBasics, dLine, curveNormal, barDiameter, numberOfItems, m_layoutRule, rbSpacing, m_style);
                            result.Add(rb);
                        }
                    }
                    else
                    {
                        // Multi-segment curves go into a RevitSingleIRebar, which takes no shape
                        // or layout rule but does take the fillet option from the fitting
                        // settings.
                        RevitRebar rb = new RevitSingleIRebar(m_revitDocument, m_host, rule.BarType, tmpBasics, dLine, curveNormal, barDiameter, numberOfItems, rbSpacing, m_style, m_fittingOps.IncludeFillet);
                        result.Add(rb);
                    }
                }
            }

            return result;
        }

        //cut curves
        private Curve applyOffset(UV uv, Curve curve, XYZ normal, double offsetZ, double offsetS, bool first, bool last)
        {
            // offsetZ moves the curve along the given normal; a zero offset only clones it, so the
            // grid curve itself is never modified.
            Curve result = BrareRio.Utils.Math.isEqual(offsetZ, 0) ? curve.Clone() : curve.CreateOffset(offsetZ, normal);
            offsetS = Math.Abs(offsetS);
            // Trimming is skipped when offsetS is zero, or when the curve is no longer than three
            // times offsetS. For example, with offsetS 2 a curve of length 5 (≤ 6) stays whole.
            if (BrareRio.Utils.Math.isEqual(offsetS, 0) || result.Length <= 3 * offsetS) { return result; }

            // The end distances become normalized parameters, then raw ones for MakeBound. For
            // length 10 and offsetS 2, the curve keeps the stretch from 2 to 8.
            double from = GeomFunc.getParameterAtDistance(result, offsetS, 0, 1, c_tol);
            double to = GeomFunc.getParameterAtDistance(result, result.Length - offsetS, 0, 1, c_tol);
            result.MakeBound(result.ComputeRawParameter(from), result.ComputeRawParameter(to));

            // Only the first and last bars of a direction are shifted sideways; inner bars are
            // returned trimmed.
            if (!first && !last) { return result; }

            Sof_Face<Face> sFace = new Sof_Face<Face>(m_face);
            UV vc = sFace.projectVector2FaceAt(normal, m_face.Evaluate(uv));
            // The normal is projected into the face's UV space. If one offsetS step along it stays
            // inside the face, the shift is positive; otherwise it is negative, and a null or zero
            // projection also gives negative.
            double csign = vc != null && !vc.IsZeroLength() && sFace.IsInside(uv + vc * offsetS) == true ? 1 : -1;

            // The translation moves the bar by offsetS along the normal scaled by the chosen sign,
            // so the magnitude also scales with the normal's length.
            Transform t = Transform.CreateTranslation(csign * normal * offsetS);
            result = result.CreateTransformed(t);

            return result;
        }

        /// <summary>
        /// Asks the helper for U and V grid curves from the face and both rules, then regenerates
        /// the document and stores the two lists. For element geometry it then re-finds the face by
        /// its stable reference.
        /// </summary>
        private void createUVcurvesOnSurface()
        {
            //get reference as string (usefull)
            string faceRef = (m_face.Reference != null) ? m_face.Reference.ConvertToStableRepresentation(m_revitDocument) : m_faceRef.ConvertToStableRepresentation(m_revitDocument);

            var tcurves = ReinforcementHelper.getSurfaceGridCurvesUV(m_revitDocument, m_face, m_distributionU, m_distributionV, m_faceRef);

            //it seems advisable to regenerate after creation, avoid crush
            m_revitDocument.Regenerate();

            m_curvesU = tcurves.Item1;
            m_curvesV = tcurves.Item2;
            // Only faces taken from element geometry are refreshed. For other faces the original
            // m_face stays in use.
            if (m_isElementGeo) { refreshBaseFace(faceRef); } //try updating face after creation
        }

        /// <summary>
        /// Refresh face of object after creation of curves, in order to work in the new face
        /// </summary>
        /// <param name="faceRef"></param>
        private void refreshBaseFace(string faceRef)
        {
            // References must be computed, or the stable-string match below could not work. Hidden
            // geometry and fine detail widen the set of candidate faces.
            Options op = new Options();
            op.ComputeReferences = true;
            op.IncludeNonVisibleObjects = true;
            op.DetailLevel = ViewDetailLevel.Fine;

            FaceCollector fc = new FaceCollector();
            // Faces are converted from symbol to instance coordinates, so they line up with the
            // host as placed.
            fc.setConvertFromSymbolToInstanceCoordinates(true);

            IList<GeometryObject> faces = fc.collectGeometryObjects(m_host.get_Geometry(op));
            Face referencedFace = null;
            foreach (Face f in faces)
            {
                if (f == null || f.Reference == null) { continue; }
                string tmpRef = f.Reference.ConvertToStableRepresentation(m_revitDocument);
                // A candidate matches when its stable string is contained in the stored one, not
                // only when it is equal. The first match wins.
                if (faceRef.Contains(tmpRef))
                {
                    referencedFace = f;
                    break;
                }
            }

            //normal one didn't work try with analytical model
            if (referencedFace == null)
            {
                // The fallback uses the analytical surface, and is tried only when the analytical
                // model exists, is enabled and is a surface.
                var tam = m_host.GetAnalyticalModel();
                //get face available only if am and actual geometry are enabled
                if (tam != null && tam.IsEnabled() && tam is AnalyticalModelSurface)
                {
                    AnalyticalModelSurface tempASF = tam as AnalyticalModelSurface;
                    Face tf = DBUtils.GeometryHelper.getAnalyticalModelFace(tempASF);
                    if (tf != null && tf.Reference != null)
                    {
                        string tmpRef = tf.Reference.ConvertToStableRepresentation(m_revitDocument);
                        if (faceRef.Contains(tmpRef)) { referencedFace = tf; }
                    }
                }
            }

            // When nothing matches, m_face keeps its previous value with no error raised.
            if (referencedFace != null) { m_face = referencedFace; }
        }

        #endregion Support methods

        #region Curve Family support

        /// <summary>
        /// Create curves using ModelCurve family
        /// </summary>
        private void createCurvesAsFamiliInstances(IEnumerable<Curve> curves)
        {
            // Throws when the family can be neither found nor loaded.
            Tuple<Family, HashSet<FamilySymbol>> ftriple = findCurveFamiliesFamily();
            HashSet<FamilySymbol> fssymbols = ftriple.Item2;

            // First returns whichever symbol the HashSet yields first, with no defined order. The
            // symbol is activated if needed before instances are placed.
            FamilySymbol fs = fssymbols.First();
            if (fs.IsActive == false) { fs.Activate(); }
            Level l = BrareRio.DBUtils.DocumentHelper.getElement<Level>(m_revitDocument, m_host.LevelId);

            foreach (Curve cv in curves)
            {
                // Each curve becomes a beam-type family instance on the host's level, and its
                // location curve is then set to the same curve.
                FamilyInstance fi = m_revitDocument.Create.NewFamilyInstance(cv, fs, l, StructuralType.Beam);
                if (fi != null) { (fi.Location as LocationCurve).Curve = cv; }
            }
        }

        private Tuple<Family, HashSet<FamilySymbol>> findCurveFamiliesFamily()
        {
            string path = @"D:\Eco03\Revit2016\families\CurveFam01.rfa";
            Family f = null;
            //method 1 - enum families
            FilteredElementCollector fc = new FilteredElementCollector(m_revitDocument);
            // Searches the document's families by exact name first; only when none matches is the
            // family loaded from the fixed path.
            fc.OfClass(typeof(Family)).WhereElementIsNotElementType();
            foreach (Family family in fc)
            {
                if (family != null && family.Name == ("CurveFam01")) { f = family; break; }
            }
            //metodo 2 - load from file
            if (f == null) { Family f2 = loadFamily(path); if (f2 != null) { f = f2; } }
            if (f == null) { throw new Exception("Cannot find family."); }

            ISet<ElementId> symbolsId = f.GetFamilySymbolIds();
            HashSet<FamilySymbol> tmpFS = new HashSet<FamilySymbol>();
            // Symbol ids that do not resolve to a FamilySymbol are skipped, so the set may be
            // empty.
            foreach (ElementId id in symbolsId) { FamilySymbol fs = DocumentHelper.getElement<FamilySymbol>(m_revitDocument, id); if (fs != null) { tmpFS.Add(fs); } }

            return Tuple.Create(f, tmpFS);
        }

        private Family loadFamily(string name)
        {
            Family f = null;
            // Loading is attempted only when the file exists; otherwise, or if loading fails, null
            // is returned.
            if (System.IO.File.Exists(name)) { m_revitDocument.LoadFamily(name, out f); }
            return f;
        }

        #endregion Curve Family support
    }
}
