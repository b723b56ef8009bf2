/*
 * Creates a series of rebars by copying the centerline profile of one base rebar to sampled
 * stations along a development curve through the host solid. The constructors read the base bar's
 * type, shape, style, hooks, hook orientations, centerline curves and normal. preprocess then
 * builds the host solid, profile plane and development curve, checks the layout, turns the profile
 * to follow the curve, and stores each profile curve relative to the host face cut at that plane.
 * extrapolateRebar cuts the solid at each station, projects the stored curves into that cut, and
 * turns each accepted profile into rebar definitions. m_isPreprocessed records whether preprocess
 * succeeded, and defineExtrapolationProfiles runs preprocess first when it has not.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using BrareRio.DBUtils;
using BrareRio.Revit.ExtensionMethods;
using A = Autodesk.Revit.DB;
using D = BrareRio.DBUtils;
using S = BrareRio.Revit.Geometry;
using SG = BrareRio.Utils;
using SU = BrareRio.Utils;
using ST = BrareRio.Revit.Geometry;
using SR = BrareRio.Revit;
using SX = BrareRio.Revit.ExtensionMethods;

namespace BrareRio.Revit.Reinforcement
{
    public class RebarExtrapolator : RebarInterpolatorBase
    {
        #region FIELDS
        protected ST.IGeoCurve m_dCurve;     // development curve with rebar distribution rule
        private A.Solid m_geoHost;             // host solid geometry
        private ST.Sof_Face<A.Face> m_geoFace;   // plane face geometryon which intersection curves are defined
        private A.Plane m_geoPlane;            // plane which defines extrapolation profile
        private A.Transform m_csys0;             // coordinate trasformation to project profile in host
        /// <summary>
        /// Holds one entry per base centerline curve; findFaceDependencies fills it and succeeds
        /// only when every curve converts, so its count is the number of curves each extrapolated
        /// profile must have.
        /// </summary>
        protected List<RebarCurveInFace> m_extCurves; // profile details to extrapolate

        // extrapolation options
        protected bool m_ortho2path;
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Adds checks on the development curve, host solid and stored profile curves, which are
        /// only set during preprocess, so this is false on a freshly built instance.
        /// </summary>
        public override bool IsValid
        {
            get { return base.IsValid && m_dCurve!= null && m_geoHost != null && m_extCurves != null && m_extCurves.Any(); }
        }
        #endregion

        #region CONSTRUCTOR
        /// <summary>
        /// Leaves m_dCurve null, so defineExtrapolationGeometry derives the development curve from
        /// the host solid; with ortho true the profile is never rotated toward the curve tangent.
        /// </summary>
        public RebarExtrapolator( A.Document revitDoc, RebarDistributionRule rule, A.Structure.Rebar baseBar, bool ortho = true)
            : base(revitDoc, baseBar, rule)
        {
            m_geoHost = null;
            m_dCurve = null;
            m_csys0 = A.Transform.Identity;
            m_ortho2path = ortho;
            extractRebarData();
        }

        /// <summary>
        /// Keeps the supplied curve, which defineExtrapolationGeometry later trims at the profile
        /// plane and may reverse so that it starts at the base bar.
        /// </summary>
        public RebarExtrapolator(A.Document revitDoc, RebarDistributionRule rule, A.Structure.Rebar baseBar, ST.IGeoCurve exCurve, bool ortho)
            :base(revitDoc, baseBar, rule)
        {
            m_rebar_0 =  baseBar;
            m_geoHost = null;
            m_dCurve = exCurve;
            m_csys0 = A.Transform.Identity;
            m_ortho2path = ortho;
            extractRebarData();
        }
        #endregion

        #region IMPLEMENTATION
        /// <summary>
        /// Copies everything the new bars share with the base bar; the per-bar layout rule is
        /// forced to Single because each created rebar holds one profile and the distribution comes
        /// from the development curve.
        /// </summary>
        private void extractRebarData()
        {
            m_host = BrareRio.DBUtils.DocumentHelper.getElement(m_revitDocument, m_rebar_0.GetHostId());

            var typeId = m_rebar_0.GetTypeId();
            m_layout.BarType = BrareRio.DBUtils.DocumentHelper.getElement<A.Structure.RebarBarType>(m_revitDocument, typeId);

            var shapeId = m_rebar_0.GetShapeId();
            m_shape = BrareRio.DBUtils.DocumentHelper.getElement<A.Structure.RebarShape>(m_revitDocument, shapeId);
            m_style = m_shape.RebarStyle;

            m_layoutRule = A.Structure.RebarLayoutRule.Single;
            m_hook = new A.Structure.RebarHookType[2];
            var hkId = m_rebar_0.GetHookTypeId(0);
            // An invalid hook id means that end has no hook, stored as null so setHookAt later
            // receives null for that end.
            m_hook[0] = hkId == A.ElementId.InvalidElementId ? null :
                                    BrareRio.DBUtils.DocumentHelper.getElement<A.Structure.RebarHookType>(m_revitDocument, hkId);
            hkId = m_rebar_0.GetHookTypeId(1);
            m_hook[1] = hkId == A.ElementId.InvalidElementId ? null :
                                    BrareRio.DBUtils.DocumentHelper.getElement<A.Structure.RebarHookType>(m_revitDocument, hkId);
            
            m_orient = new[] { m_rebar_0.GetHookOrientation(0), m_rebar_0.GetHookOrientation(1)};
            
            // Per the Revit signature this takes the first bar position's centerline with hooks
            // and bend radii suppressed, so the profile is a chain of straight and plain curve
            // segments.
            m_curves_0 = m_rebar_0.GetCenterlineCurves(false, true, true, A.Structure.MultiplanarOption.IncludeAllMultiplanarCurves, 0);
            
            var rebarRikeData = new IRebarElement(m_rebar_0);
            m_normal_0 = rebarRikeData.Normal;
            
            IsGeometryValid = false; //for flat bars distributed along a path this is computed later on
        }

        /// <summary>
        /// Runs geometry, then the layout check inside it, then orientation, then face
        /// dependencies; any failure leaves m_isPreprocessed false, so a later
        /// defineExtrapolationProfiles call retries preprocess.
        /// </summary>
        public override bool preprocess()
        {
            m_isPreprocessed = false;
            
            defineExtrapolationGeometry();

            if (!IsGeometryValid || !IsLayoutValid)
                return false;
            
            m_isPreprocessed = preprocessGeometry();

            if (m_isPreprocessed)
                m_isPreprocessed = findFaceDependencies(m_geoPlane);
            
            return m_isPreprocessed;
        }

        /// <summary>
        /// Fixes the host solid, the profile plane through the base bar, and the development curve;
        /// IsGeometryValid turns true only if all three are found.
        /// </summary>
        private void defineExtrapolationGeometry()
        {
            IsGeometryValid = false;

            // define curve support to extrapolate geometry
            m_geoHost = getHostSolid(m_host, m_curves_0.First().GetEndPoint(0), m_dCurve);
            if (m_geoHost == null)
                return;
            
            var profilePoints = m_curves_0.toPolyline();
            // For a profile with more than two vertices the plane origin is the polygon centroid;
            // otherwise the first curve's midpoint at normalized parameter 0.5 is used, e.g. a
            // single straight bar.
            A.XYZ c0 = profilePoints.Count > 2 ? GeometryHelper.calculateCenterOfGravityOfPolygon(profilePoints) : m_curves_0.First().Evaluate(0.5, true);
            A.XYZ normal0 = orientNormal2Solid(c0, m_normal_0, m_geoHost, 3);

            var plane0 = A.Plane.CreateByNormalAndOrigin(normal0.roundAndNormalize(), c0);
            // compute development curve only if null (line, arc, etc.)
            
            var aModel = m_host.GetAnalyticalModel();
            bool isLinear = aModel != null && aModel.IsEnabled() && aModel.IsSingleCurve();
            // Horizontal means the analytical model is enabled, is a single curve, and its two end
            // Z values agree within c_xtol; only then does getElementDevelopmentCurve receive
            // true.
            bool isHorizontal = isLinear && SG.Math.isAlmostEqualTo(aModel.GetCurve().GetEndPoint(0).Z, aModel.GetCurve().GetEndPoint(1).Z, c_xtol);

            if (m_dCurve == null)
                m_dCurve = getElementDevelopmentCurve(m_geoHost, plane0, isHorizontal, 100.0, 4);

            else
            {
                m_dCurve = matchDevelpmentCurve(plane0,  c0, m_dCurve);
                if (m_dCurve == null)
                    return;

                // A supplied curve whose start tangent points the other way from normal0 wins: the
                // plane is rebuilt with that tangent as its normal, keeping c0 as origin.
                if (!ST.GeomFunc.hasSameSense(m_dCurve.computeDerivatives(0).BasisX.roundAndNormalize(), normal0, 1e-11))
                    plane0 = A.Plane.CreateByNormalAndOrigin (m_dCurve.computeDerivatives(0).BasisX.roundAndNormalize(), c0);            }
            
            if (m_dCurve == null)
                return;            

            m_geoPlane = plane0;

            A.Transform dGeom0 = m_dCurve.computeDerivatives(0.0);
            // When the profile need not stay orthogonal to the path, the angle from normal0 to the
            // start tangent is measured about nY; a value above pi has pi taken off, e.g. 3.5 rad
            // becomes about 0.36 rad, roughly 20.5 degrees, and only angles over one degree
            // trigger the rotation by -theta.
            if (!m_ortho2path && !GeometryHelper.isParallel(m_normal_0, dGeom0.BasisX.Normalize()))
            {
                A.XYZ nB = dGeom0.BasisX.Normalize();
                A.XYZ nY = normal0.CrossProduct(nB).Normalize();
                double theta = normal0.AngleOnPlaneTo(nB, nY);
                theta = theta > Math.PI ? theta - Math.PI : theta;
                if (theta > SG.Units.deg2rad(1.0))
                    do4Xform(A.Transform.CreateRotation(nY, -theta));
            }

            IsGeometryValid = true;
            // Runs after IsGeometryValid is set because the spacing checks need m_dCurve's length.
            validateLayoutRule();
        }

        /// <summary>
        /// Accepts Fixed with a positive spacing, MaximumSpacing and Perimeter only if the curve is
        /// at least one spacing long (length 2.0 with spacing 0.5 passes, length 0.3 fails),
        /// NumberEqualSpaces with two or more items, and any other rule as is.
        /// </summary>
        protected override void validateLayoutRule()
        {
            IsLayoutValid = false;

            if (!IsGeometryValid || !m_layout.isValid )
                return;

            switch (m_layout.LayoutRule)
            {
                case A.SpacingRuleLayout.Fixed:            
                    IsLayoutValid = SG.Math.isGreater(m_layout.Spacing, 0);
                    break;

                case A.SpacingRuleLayout.MaximumSpacing:
                case A.SpacingRuleLayout.Perimeter:
                    IsLayoutValid = SG.Math.isGreater(m_layout.Spacing, 0) && (m_dCurve.length() >= m_layout.Spacing);
                    break;

                case A.SpacingRuleLayout.NumberEqualSpaces:
                    IsLayoutValid = m_layout.NumberOfItems >= 2;
                   break;

                default:
                    IsLayoutValid = true;
                    break;
            }
        }

        /// <summary>
        /// Trims the supplied curve so it starts where the profile plane cuts it nearest to p0;
        /// returns null if there is no such cut or it cannot be projected onto the curve.
        /// </summary>
        private S.IGeoCurve matchDevelpmentCurve(A.Plane plane0, A.XYZ p0, S.IGeoCurve dCurve)
        {
            var startPoint = getNearestIntersection(dCurve, plane0, p0, c_tol);
            if (startPoint == null)
                return null;

            double u0;
            var ok = dCurve.project(startPoint, out u0);
            if (!ok)
                return null;

            // A start parameter past the middle means most of the curve lies behind the cut, so
            // the curve is reversed and the cut projected again before the part from that point to
            // parameter 1 is kept.
            if (u0>0.5)
            {
                dCurve = dCurve.createReversed();
                startPoint = getNearestIntersection(dCurve, plane0, p0, c_tol);
                ok = dCurve.project(startPoint, out u0);
                if (!ok)
                    return null;
            }
            var curve = dCurve.createBound(u0, 1);

            return curve;
        }

        /// <summary>
        /// Makes the base profile run the same way as the development curve at its start; it always
        /// returns true once reached.
        /// </summary>
        private bool preprocessGeometry()
        {
            A.Transform dGeom0 = m_dCurve.computeDerivatives(0.0);
            // Reversing the profile means reversing each curve and the list order so the chain
            // stays connected, and swapping hooks and orientations between the two ends; a single
            // curve also swaps Left and Right, since the bar's side flips as well.
            if(!m_normal_0.isCodirectional(dGeom0.BasisX.Normalize()))
            {
                m_normal_0 = -m_normal_0;
                m_curves_0 = m_curves_0.Select(cv=>cv.CreateReversed()).Reverse().ToList();
                m_hook = m_hook.Reverse().ToArray();
                m_orient = m_orient.Reverse().ToArray();

                if ( m_curves_0.Count == 1 )
                    m_orient = m_orient.Select(o => o == A.Structure.RebarHookOrientation.Left ? 
                                        A.Structure.RebarHookOrientation.Right : A.Structure.RebarHookOrientation.Left).ToArray();
                completeRebarCurvesOrientation();
            }
            // extrapolate only visible bars (remove border duplicated if exist)
            removeSelfIntersection (m_curves_0);
            return true;
        }

        private void organizeLoops(A.BoundingBoxXYZ bBox0)
        {
            // sort loops ( crv0 -> bottom loop)
            m_curves_0 = organizeLoops(bBox0, m_curves_0, m_dCurve.getEndPoint(0), m_dCurve is A.Line? (bBox0.Max-bBox0.Min).Normalize() : m_dCurve.computeDerivatives(0.0).BasisY.Normalize());
        }

        /// <summary>
        /// Cuts the host at the profile plane; a cut with several loops is replaced by the solid
        /// face lookup only when that yields a single loop, and a failed lookup fails the step.
        /// </summary>
        private bool findFaceDependencies(A.Plane tPlane)
        {
            var geoFace = BrareRio.Revit.Geometry.GeomFunc.defineFaceAt(m_geoHost, tPlane);
            if (geoFace == null)
                return false;

            // face is made up of multiple loops
            if (geoFace.EdgeLoops.Size > 1)
            {
                // look up the solid face at the plane in an attempt to find the support profile
                var geoFace_i = BrareRio.Revit.Geometry.GeomFunc.defineSolidFaceAt(m_revitDocument, 
									m_geoHost, 
									tPlane, 
									25.0);
                if (geoFace_i == null)
                    return false;
                if (geoFace_i.EdgeLoops.Size == 1)
                    geoFace = geoFace_i;
            }

            m_geoFace = new ST.Sof_Face<A.Face>(geoFace);
            m_csys0 = defineCoordinateSystem(m_geoFace);

            // Curves are stored in the face's local frame via the inverse transform only when the
            // frame is conformal; otherwise they go in with the identity.
            var csys1 = m_csys0.IsConformal ? m_csys0.Inverse : A.Transform.Identity;
            m_extCurves = new List<RebarCurveInFace>();
            foreach (var curve in m_curves_0)
            {
                var cF = new RebarCurveInFace(m_geoFace, curve, m_revitDocument, csys1);
                if (cF.IsValid)
                    m_extCurves.Add(cF);
            }

            // Fails if any base curve could not be related to the face, e.g. four base curves with
            // three valid entries returns false and preprocess fails.
            return m_extCurves.Count == m_curves_0.Count;
        }
        private Dictionary<int, A.Face> getEdgeConstraintFaces(A.Structure.Rebar bar)
        {
            var constraint_i = new Dictionary<int, A.Face>();
            var constraintRefs = getEdgeConstraintReferences(bar);
            if (!constraintRefs.Any())
                return constraint_i;

            // with snoop the most actual references have the right prefix with Elem instead of Rhid
            foreach (var item in constraintRefs)
            {
                var cCode = item.Value.ConvertToStableRepresentation(m_revitDocument);
                var constraint = S.GeomFunc.searchFaceInSolid(m_revitDocument, m_geoHost, cCode);
                if (constraint == null)
                    continue;

                constraint_i[item.Key] = constraint;
            }
            return constraint_i;
        }
        private Dictionary<int, A.Reference> getEdgeConstraintReferences(A.Structure.Rebar bar)
        {
            var constraintMgr = bar.GetRebarConstraintsManager();
            // get rebar constraints
            var constraintRefs = new Dictionary<int, A.Reference>();
            var constraints = constraintMgr.GetAllConstrainedHandles();
            foreach (var constraint in constraints)
            {
                var cType = constraint.GetHandleType();
                if (cType == A.Structure.RebarHandleType.Edge)    // faces can contact rebar without constraints
                {
                    int id = constraint.GetEdgeNumber();
                    var cObj = constraintMgr.GetCurrentConstraintOnHandle(constraint);
                    var objType = cObj.GetConstraintType();
                    // constraints to other rebar have no host face reference
                    if (objType != A.Structure.RebarConstraintType.ToOtherRebar)
                        constraintRefs[id] = cObj.GetTargetHostFaceReference();
                }
            }
            return constraintRefs;
        }

        /// <summary>
        /// On success the three outputs are parallel lists, one profile, curve parameter and plane
        /// normal per station; on any failure they stay null and an error message is shown.
        /// </summary>
        protected bool defineExtrapolationProfiles(out IList<IList<A.Curve>> profileSet, out List<double> parameters, out List<A.XYZ> rebarNormals)
        {
            profileSet = null;
            parameters = null;
            rebarNormals = null;

            if (!A.Structure.RebarHostData.IsValidHost(m_host))
            {
                SR.Common.showErrorMsg($"Invalid Host {m_host.Id}", "Extrapolate Rebar");
                return false;
            }

            // Preprocess runs lazily here, so extrapolateRebar works without a prior preprocess
            // call.
            if (!m_isPreprocessed && !preprocess())
            {
                SR.Common.showErrorMsg("Cannot preprocess rebar geometry", "Extrapolate Rebar");
                return false;
            }
            if (!IsValid)
            {
                SR.Common.showErrorMsg("Input data is not valid", "Extrapolate Rebar");
                return false;
            }            
            profileSet = createProfilesAlongSolid(m_geoHost, m_dCurve, m_layout, out parameters, out rebarNormals);
            if (!profileSet.Any())
            {
                SR.Common.showErrorMsg("Cannot process element geometry", "Extrapolate Rebar");
                return false;
            }

            return true;
        }

        public override List<A.Structure.Rebar> distributeRebar()
        {
            return extrapolateRebar();
        }

        /// <summary>
        /// Returns null when the profiles cannot be built, otherwise the rebars produced from the
        /// definitions made for each station.
        /// </summary>
        public List<A.Structure.Rebar> extrapolateRebar()
        {
            IList<IList<A.Curve>> profileSet;
            List<double> parameters;
            List<A.XYZ> rebarNormals;
            if (!defineExtrapolationProfiles(out profileSet, out parameters, out rebarNormals)) return null;

            List<RevitRebar> revitRebars = createRebarForCurves(profileSet, m_dCurve, parameters, rebarNormals);
            List<A.Structure.Rebar> rebarDefinitions = createRebarFromdefinitions(revitRebars);

            return rebarDefinitions;
        }

        /// <summary>
        /// Station points come from the distribution rule along dCurve; the first is skipped so no
        /// copy is made at the curve start, and points that cannot be projected onto the curve are
        /// skipped too.
        /// </summary>
        protected IList<IList<A.Curve>> createProfilesAlongSolid(A.Solid tSolid, ST.IGeoCurve dCurve, RebarDistributionRule spacingRule,
            out List<double> parameters, out List<A.XYZ> normals)
        {
            var projPoints = ReinforcementHelper.getCurvePoints(dCurve, spacingRule, c_tol, 1000);

            var profileSet = new List<IList<A.Curve>>();
            parameters = new List<double>();
            normals = new List<A.XYZ>();

            var nCurves = m_extCurves.Count;
            foreach (var t in projPoints.Skip(1))
            {
                double u;
                var ok = dCurve.project(t, out u);

                if (!ok)
                    continue;
                var dGeom = dCurve.computeDerivatives(u);
                var nB = dGeom.BasisX.Normalize();
                // The plane normal is the curve tangent passed through xFormRebarNormal, which
                // applies any rotation stored for the non-orthogonal case.
                nB = xFormRebarNormal(nB);
                var plane0 = A.Plane.CreateByNormalAndOrigin(nB, t);
                bool isLastPoint = t.IsAlmostEqualTo(projPoints.Last());
                if (isLastPoint)  // to avoid error in planeface geometry for last profile if lies out of geometry limit
                {
                    var lastPoint = dCurve.evaluate(0.999);
                    plane0 = A.Plane.CreateByNormalAndOrigin(nB, lastPoint);
                }
                var profileCrvs = defineProfileAt(tSolid, plane0);
                if ( (profileCrvs != null) && profileCrvs.Any())
                {
                    // A cut whose curve count differs from m_extCurves is dropped along with its
                    // parameter and normal, so the three lists stay index-aligned.
                    if( profileCrvs.Count == nCurves)
                    {
                        profileSet.Add(profileCrvs);
                        parameters.Add(u);
                        normals.Add(nB);
                    }
                    else
                        BrareRio.Application.Instance.logWarning("RebarExtrapolator: corrupted profile located, it will be excluded from set");
                }
            }
            return profileSet;
        }

        /// <summary>
        /// Builds one station's profile by relating the current cut face's frame to the frame
        /// stored from the base cut and projecting each stored curve into it.
        /// </summary>
        protected override List<A.Curve> defineProfileAt(A.Solid tSolid, A.Plane plane)
        {
            var geoFace = BrareRio.Revit.Geometry.GeomFunc.defineFaceAt(tSolid, plane);
            if (geoFace == null)
            {
                BrareRio.Application.Instance.logWarning("cannot define profile at plane");
                return null;
            }
            // face is made up of multiple loops
            if (geoFace.EdgeLoops.Size > 1)
            {
                // geoface is void, probably, flip normal in an attempt to find the support profile
                var geoFace_i = BrareRio.Revit.Geometry.GeomFunc.defineSolidFaceAt(m_revitDocument, 
					m_geoHost, 
					A.Plane.CreateByNormalAndOrigin(plane.Normal.Negate(), plane.Origin), 
					25.0);
                if (geoFace_i != null)
                    if (geoFace_i.EdgeLoops.Size == 1)
                        geoFace = geoFace_i;
            }

            var geoF1 = new ST.Sof_Face<A.Face>(geoFace);
            var csys1 = defineCoordinateSystem(geoF1);

            var xForm = BrareRio.Revit.Geometry.GeomFunc.matchTransformationWrtZ(m_csys0, csys1);
            var rebarProfile = new List<A.Curve>();
            foreach (var curve in m_extCurves)
            {
                // Projection uses the base bar's diameter and c_tol; a curve that cannot be
                // projected is left out, giving a shorter list that createProfilesAlongSolid then
                // rejects.
                var pCurve = curve.project2Face(geoF1, xForm, m_host, m_rebar_0.GetBendData().BarDiameter, c_tol);
                if (pCurve != null)
                    rebarProfile.Add(pCurve);
            }
            return rebarProfile;
        }

        /// <summary>
        /// Unequal profile and parameter counts give an empty list with an error; a null normal
        /// list becomes a list of nulls so each profile falls back to the normal of its own
        /// polyline.
        /// </summary>
        protected List<RevitRebar> createRebarForCurves(IList<IList<A.Curve>> curves, S.IGeoCurve dCurve, List<double> parameters, List<A.XYZ> rebarNormals = null)
        {
            var revitRebars = new List<RevitRebar>();
            if (curves.Count != parameters.Count)
            {
                BrareRio.Application.Instance.logError("Data inconsistency, number of profiles is not equal than parameters");
                return revitRebars;
            }
            if (rebarNormals == null)
                rebarNormals = new List<A.XYZ>(parameters.Count);
            if (rebarNormals.Count != parameters.Count)
                for (var i = 0; i < parameters.Count; i++)
                    rebarNormals.Add(null);

            // Pairs each profile with its parameter and normal by index; Zip stops at the shortest
            // list.
            foreach (var (set, p, n) in curves.Zip(parameters.Zip(rebarNormals, (p, n) => (p, n)), (set, v) => (set, v.p, v.n)))
            {
                var dGeom = dCurve.computeDerivatives(p);
                // The host axis is a line from the origin along the curve tangent at this
                // profile's parameter.
                var axisHost = A.Line.CreateBound(A.XYZ.Zero, dGeom.BasisX);

                var barDiam = m_layout.BarType.BarDiameter;
                var nCopies = 1;        // this is a single bar
                var spacing = m_layout.Spacing;
                var normal = n ?? set.toPolyline().calculateSurfaceNormal();

                var closedLoop = ST.GeomFunc.toBasicCurves(set, m_fittingOps.Tol, m_fittingOps.IsRelative);

                // If fitting to basic curves keeps the curve count, the profile becomes one rebar,
                // with its ends extended by half a bar diameter when it forms a closed loop;
                // otherwise each fitted curve becomes its own rebar.
                if ( closedLoop.Count == set.Count)
                {
                    if (isLoopClosed(closedLoop))
                        extendLoopBounds(0.5 * barDiam, ref closedLoop);

                    var revitRebar = new RevitRebar(m_revitDocument, m_host,
                                                    m_shape, m_layout.BarType,
                                                    closedLoop,
                                                    axisHost, normal,
                                                    barDiam, nCopies,
                                                    m_layoutRule, spacing,
                                                    m_style);
                    // assign hooks
                    revitRebar.setHookAt(0, m_hook[0], m_orient[0]);
                    revitRebar.setHookAt(1, m_hook[1], m_orient[1]);
                    revitRebars.Add(revitRebar);
                }
                else
                {
                    foreach (var curve in closedLoop)
                    {
                        var revitRebar = new RevitRebar(m_revitDocument, m_host,
                                                    m_shape, m_layout.BarType,
                                                    new List<A.Curve>(1) { curve },
                                                    axisHost, normal,
                                                    barDiam, nCopies,
                                                    m_layoutRule, spacing,
                                                    m_style);
                        // assign hooks
                        revitRebar.setHookAt(0, m_hook[0], m_orient[0]);
                        revitRebar.setHookAt(1, m_hook[1], m_orient[1]);
                        revitRebars.Add(revitRebar);
                    }
                }
            }

            return revitRebars;
        }
        #endregion
    }
}
