/*
 * Cuts a Revit solid into planar cross-section profiles along a guide curve, and rebuilds profiles
 * or a solid by blending the first and last sections. create binds the element, solid, curve and
 * spacing. getProfiles samples stations on the curve and takes a section at each one: an existing
 * solid face near the curve ends, a cut face in between. Each outer loop is paired with a frame
 * whose origin lies on the curve and whose Z is the section normal. The static helpers thin,
 * reorient or filter such ordered profile lists, most of them by keeping the first section and
 * comparing each later one with the last section kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.DBUtils;
using MathFunc = BrareRio.Utils.Math;

namespace BrareRio.Revit.Geometry
{
    public class SolidAnalyser
    {

        #region local variables

        /// <summary>
        /// Source element of the solid: its type sets m_sourceType, its analytical model can supply
        /// a fixed X axis, and its document is used when a cut must be redone with the opposite
        /// normal.
        /// </summary>
        protected Element m_element;
        protected Solid m_solid;
        private GeometricSource m_sourceType;
        /// <summary>
        /// Guide curve for sampling and projection; create returns null without it, so any instance
        /// it returns has one.
        /// </summary>
        private IGeoCurve m_curve;
        /// <summary>
        /// Maximum spacing between sampled stations; create always replaces the constructor's 1.0.
        /// </summary>
        private double m_interDist;

        /// <summary>
        /// Shared tolerance for collinear-point removal, end-parameter tests and face-normal
        /// parallelism, and the default for several static filters.
        /// </summary>
        private const double c_tol = 0.0001;

        /// <summary>
        /// Kind of element the solid came from, set once in the constructor by defineSourceType.
        /// </summary>
        private enum GeometricSource
        {
            Undefined,
            AdaptiveComponent,
            FreeFormFamily,
            DirectShape,
            Form,
            FreeFormElement
        }

        #endregion local variables

        #region Constructor

        /// <summary>
        /// Private so that instances are built only through create, which also sets the curve and
        /// the spacing.
        /// </summary>
        private SolidAnalyser(Element elem, Solid sd)
        {
            m_element = elem;
            m_solid = sd;
            m_sourceType = defineSourceType(elem);
            m_interDist = 1.0;  // default inter dist
        }

        #endregion Constructor

        #region Static methods

        /// <summary>
        /// Returns null when edge is null. Otherwise the spacing is the caller's value, or
        /// Units.m2ft(0.5) when none is given.
        /// </summary>
        public static SolidAnalyser create(Element elem, Solid sd, IGeoCurve edge, double? defaultInterpolationDistance = null)
        {
            SolidAnalyser ga = new SolidAnalyser(elem, sd);
            ga.m_curve = edge;
            if (ga.m_curve == null)
            {                
                return null;
            }
            ga.m_interDist = defaultInterpolationDistance.HasValue ? defaultInterpolationDistance.Value : BrareRio.Utils.Units.m2ft(0.5);
            return ga;
        }

        #endregion Static methods

        #region Public methods

        public List<SolidProfile> getProfiles()
        {
            return getTargetProfilesFromSolids();
            
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Returns null when no station gives a section, and otherwise one profile per section
        /// whose curves PolyCurve.create accepts. The list can therefore be empty.
        /// </summary>
        private List<SolidProfile> getTargetProfilesFromSolids()
        {
            XYZ optDir = findPredefinedX(m_element);
            DistributionRule dRule = new DistributionRule()
            {
                Distance = m_interDist,
                LayoutRule = SpacingRuleLayout.MaximumSpacing
            };
            // The four lists grow together in createProfilesAlongSolid, so index i of each
            // describes the same station.
            var slicedProfiles = createProfilesAlongSolid(m_solid, m_curve, dRule,out var compParams, out var compNormals, out var compXDirs);
            if (!slicedProfiles.Any())
            {
                return null;
            }
            var csSet = new List<SolidProfile>();
            // The nested Zip calls pair each curve set with its parameter, normal and x direction
            // by position.
            foreach (var pack in slicedProfiles.Zip(compParams.Zip(compNormals.Zip(compXDirs, (n, x) => new { n, x }),
                                                                 (p, d) => new { p, d.n, d.x }),
                                             (set, dt) => new { set, dt.p, dt.n, dt.x }))
            {
                var bnd = PolyCurve.create(pack.set); 
                if (bnd == null)
                {                    
                    BrareRio.Application.Instance.logError("GeometryAnalyser: Profile curves are not contiguous");
                    continue;
                }
                var org = m_curve.evaluate(pack.p);
                var xf = Transform.Identity;
                xf.Origin = org;
                xf.BasisZ = pack.n;
                // When the analytical model gives an axis, that one direction is used as X for
                // every profile, in place of the X found on each section face.
                xf.BasisX = optDir ?? pack.x; // optimal vector
                // Y is rebuilt as Z × X, so the frame stays right-handed whichever X was chosen.
                xf.BasisY = xf.BasisZ.CrossProduct(xf.BasisX).Normalize();
                var profile = new SolidProfile() { Boundary = bnd, XForm = xf };
                csSet.Add(profile);
            }
            return csSet;
        }

        /// <summary>
        /// Returns the normalized local Y axis only for a FamilyInstance whose analytical model is
        /// an AnalyticalModelStick with one curve, and that curve is a Line. Every other case
        /// returns null.
        /// </summary>
        private XYZ findPredefinedX(Element elem)
        {
            if (!(elem is FamilyInstance) || m_sourceType == GeometricSource.AdaptiveComponent )
                return null;
            var node = ((FamilyInstance)elem).GetAnalyticalModel() as AnalyticalModelStick;
            if (node == null)
                return null;
            if (!node.IsSingleCurve ())
            {                
                return null;
            }
            if (!(((Autodesk.Revit.DB.Structure.AnalyticalModel)node).GetCurve() is Line)) { return null; }
            return node.GetLocalCoordinateSystem().BasisY.Normalize();
        }

        /// <summary>
        /// Takes sections of tSolid at points sampled on dCurve by dRule, after collinear points
        /// are dropped. It fills parameters, normals and xDirections in step with the returned
        /// curve sets. Stations that do not project onto the curve, or that give no section, add
        /// nothing to any list.
        /// </summary>
        protected List<List<Curve>> createProfilesAlongSolid(Solid tSolid, IGeoCurve dCurve, DistributionRule dRule, out List<double> parameters, out List<XYZ> normals, out List<XYZ> xDirections)
        {
            var eval_pts = GeomFunc.getCurvePoints(dCurve, dRule); // XYZType
            eval_pts = GeomFunc.removeCollinerarPoints(eval_pts, c_tol);
            var csSet = new List<List<Curve>>();
            parameters = new List<double>();
            normals = new List<XYZ>();
            xDirections = new List<XYZ>();
            foreach (var ev_pt in eval_pts)
            {
                if (!dCurve.project(ev_pt, out double param))  { continue; }
                // Here atStart means a parameter near 1.0 and atEnd a parameter near 0.0. Either
                // one sends the station to getProfileAt instead of a cut.
                bool atStart = MathFunc.isAlmostEqualTo(param, 1.0, c_tol);
                bool atEnd = MathFunc.isAlmostEqualTo(param, 0.0, c_tol);
                // normal at the point with parameter
                var _deriv = dCurve.computeDerivatives(param);
                Plane pln;
                XYZ nrm = null, xdir = null;
                // A zero BasisZ gives no second direction to span the plane. The tangent becomes
                // the normal, and the previous profile's x direction is reused so that
                // neighbouring sections do not twist.
                if (_deriv.BasisZ.IsZeroLength())
                {
                    nrm = _deriv.BasisX.Normalize();
                    if (xDirections.Any())
                    {
                        xdir = xDirections.Last();
                        pln = Plane.CreateByOriginAndBasis(ev_pt, xdir, nrm.CrossProduct(xDirections.Last()).Normalize());
                    }
                    else
                    {
                        // This happens only for the first stored profile, so the plane's own XVec
                        // starts the sequence.
                        pln = Plane.CreateByNormalAndOrigin(nrm, ev_pt);
                        xdir = pln.XVec;
                    }
                }                
                else
                {
                    // The plane is spanned by BasisZ × BasisX and BasisZ, so its normal follows
                    // the tangent direction that the derivatives describe.
                    xdir = _deriv.BasisZ.CrossProduct(_deriv.BasisX).Normalize();
                    pln = Plane.CreateByOriginAndBasis(ev_pt, xdir, _deriv.BasisZ.Normalize());
                    nrm = pln.Normal;
                }

                // At the curve ends the section is an existing face of the solid, found by
                // getProfileAt. Everywhere else the solid is cut by defineProfileAt.
                Tuple<List<Curve>, XYZ, XYZ> profile = (atEnd || atStart) ? getProfileAt(tSolid, pln) : defineProfileAt(tSolid, pln);
                if (profile != null && profile.Item1.Any())
                {
                    // Every station except the one at parameter near 1.0 gets its curves reversed
                    // and their order reversed, which flips the loop's direction. Its face normal
                    // is negated on the next line to match.
                    csSet.Add(atStart? profile.Item1 : profile.Item1.Select(cv=>cv.CreateReversed()).Reverse().ToList());                    
                    parameters.Add(param);
                    normals.Add(atStart ? profile.Item3 : -profile.Item3);
                    xDirections.Add(profile.Item2); 
                }
            }

            // The end correction below needs a neighbour, so zero or one section is returned as
            // is.
            if (csSet.Count < 2)
            {
                return csSet;
            }

            // Make sure that x direction of profiles are correctly defined
            int ls = xDirections.Count - 1;
            // Only the first and last x directions are corrected, each against its direct
            // neighbour: first rotated 90° about its own normal, then negated if the sense still
            // differs. The curve sets are left unchanged.
            if (!GeomFunc.hasSameOrientation(xDirections[0], xDirections[1]))
            {
                xDirections[0] = Transform.CreateRotation(normals[0], Math.PI / 2.0).OfVector(xDirections[0]);
            }
            if (!GeomFunc.hasSameOrientation(xDirections[ls], xDirections[ls-1]))
            {
                xDirections[ls] = Transform.CreateRotation(normals[ls], Math.PI / 2.0).OfVector(xDirections[ls]);
            }

            if (!GeomFunc.hasSameSense(xDirections[0], xDirections[1]))
            {
                xDirections[0] = -xDirections[0];
            }
            if (!GeomFunc.hasSameSense(xDirections[ls], xDirections[ls-1]))
            {
                xDirections[ls] = -xDirections[ls];
            }
            return csSet;
        }

        /// <summary>
        /// Cuts tSolid with the plane and returns the outer curves, the normalized X and the
        /// normalized Z of the cut face. Returns null, with a warning, when no face is found.
        /// </summary>
        private Tuple<List<Curve>, XYZ, XYZ> defineProfileAt(Solid tSolid, Plane plane)
        {
            var tf = GeomFunc.defineFaceAt(tSolid, plane);
            if (tf == null)
            {
                Application.Instance.logWarning("cannot define profile at plane");
                return null;
            }

            // A cut with more than one loop is replaced by the cut taken with the opposite normal,
            // but only when that cut has exactly one loop.
            if(tf.EdgeLoops.Size > 1)
            {
                Face fc = GeomFunc.defineSolidFaceAt(m_element.Document, tSolid, Plane.CreateByNormalAndOrigin(-plane.Normal, plane.Origin));
                if (fc != null && fc.EdgeLoops.Size == 1) { tf = fc; }
            }


            //recover profiles from Face            
            var sofFace = new Sof_Face<Face>(tf);

            // Both frame axes come from the face derivatives at the point that
            // getPointUVonFace(0.5) returns.
            var xform = sofFace.ComputeDerivatives(sofFace.getPointUVonFace(0.5));
            var x = xform.BasisX.Normalize();
            var z = xform.BasisZ.Normalize();
            
            return Tuple.Create(sofFace.OuterCurves, x, z);           
        }


        /// <summary>
        /// Checks run in this order: DirectShape, adaptive FamilyInstance (mapped to
        /// FreeFormFamily), FreeFormElement, Form. Anything else is Undefined.
        /// </summary>
        private static GeometricSource defineSourceType(Element elem)
        {
            if (elem is DirectShape)
            {
                return GeometricSource.DirectShape;
            }        
            if (elem is FamilyInstance && AdaptiveComponentInstanceUtils.IsAdaptiveComponentInstance((FamilyInstance)elem))
            {                
                return GeometricSource.FreeFormFamily;
            }
            if (elem is FreeFormElement)
            {                
                return GeometricSource.FreeFormElement;
            }
            if (elem is Form)
            {                
                return GeometricSource.Form;
            }
            return GeometricSource.Undefined;
        }

        /// <summary>
        /// Picks an existing face of the solid for an end station. Candidates are the faces that
        /// contain the plane origin within GeomFunc_MinTol, or, if there are none, the faces with
        /// the plane's normal.
        /// </summary>
        private static Tuple<List<Curve>,XYZ,XYZ> getProfileAt(Solid tSolid, Plane plane)
        {
            Face sel_fc = null;
            var allPossibleFcs = GeomFunc.findALLsolidFacesWithPoint(tSolid, plane.Origin, GeomFunc.GeomFunc_MinTol);
            if (!allPossibleFcs.Any())
            {
                allPossibleFcs = GeomFunc.findALLsolidFacesWithNormal(tSolid, plane.Normal);
            }
            if (allPossibleFcs.Any())
            {
                // One candidate is used directly. With several, a planar face parallel to the
                // normal within c_tol wins. Failing that, the planar face whose normal is at the
                // smallest angle to it wins.
                if (allPossibleFcs.Count == 1)
                    sel_fc = allPossibleFcs.First();
                else
                {
                    var parFc = allPossibleFcs.Where(fc => fc is PlanarFace).FirstOrDefault(fc => ((fc as PlanarFace).FaceNormal).isParallel(plane.Normal, c_tol));
                    if (parFc != null)
                        sel_fc = parFc;
                    else
                        sel_fc = allPossibleFcs.Where(fc => fc is PlanarFace).OrderBy(
                                                        fc =>
                                                        {
                                                            var _pf = fc as PlanarFace;
                                                            // The plane normal is flipped to the face normal's
                                                            // sense first, so a face pointing the opposite way
                                                            // still counts as aligned.
                                                            var angle = _pf.FaceNormal.AngleTo(GeomFunc.hasSameSense(plane.Normal, _pf.FaceNormal) ? plane.Normal : -plane.Normal);
                                                            return angle;
                                                        }).FirstOrDefault();
                }
            }

            // Only non-planar candidates, or no candidates at all, reach this point.
            if (sel_fc == null)
            {
                return null;
            }

            //recover profiles from Face            
            var sofFace = new Sof_Face<Face>(sel_fc);
            XYZ x, z;
            var xform = sofFace.ComputeDerivatives(sofFace.getPointUVonFace(0.5));
            x = xform.BasisX.Normalize();
            z = xform.BasisZ.Normalize();
            return Tuple.Create(sofFace.OuterCurves, x, z);
        }

        /// <summary>
        /// Returns the edge of the solid that is most parallel to the axis, wrapped by
        /// RvtCurve.create. Each edge's start point is projected onto the axis, and its start
        /// tangent is compared with the axis tangent there, ignoring sense. Edges whose start does
        /// not project are skipped.
        /// </summary>
        public static IGeoCurve getTargetEdgeCurve(Solid solid, IGeoCurve axis)
        {
            List<Tuple<double, Curve>> proj_crvs = new List<Tuple<double, Curve>>();
            foreach(Edge ed in solid.Edges)
            {
                var cv = ed.AsCurve();
                var derivs = ed.ComputeDerivatives(0.0);
                if(axis.project(derivs.Origin, out var param))
                {
                    var axDer = axis.computeDerivatives(param);
                    var angl = axDer.BasisX.AngleTo(GeomFunc.hasSameSense(derivs.BasisX, axDer.BasisX) ? derivs.BasisX : -derivs.BasisX);
                    proj_crvs.Add(Tuple.Create(angl, cv));
                }
            }            
            return RvtCurve.create(proj_crvs.MinBy(it=>it.Item1).Item2);
        }
        /// <summary>
        /// Keeps the first section, then each section whose origin lies farther than
        /// ShortCurveTolerance + tol from the last section kept. Example with threshold T and
        /// origins at 0, 0.4T and 1.2T: the second is dropped, and the third is kept because it is
        /// measured from 0. The list must not be empty, since First throws.
        /// </summary>
        public static List<SolidProfile> preprocessAccordingRevitCurveTolerance(List<SolidProfile> sections, double tol = c_tol)
        {
            List<SolidProfile> filtered = new List<SolidProfile>();            
            filtered.Add(sections.First());
            foreach(var sec in sections.Skip(1))
            {
                if (MathFunc.isGreater(filtered.Last().XForm.Origin.DistanceTo(sec.XForm.Origin),
                                       GeomFunc.ShortCurveTolerance+tol)){
                    filtered.Add(sec);
                }
            }
            return filtered;
        }
        /// <summary>
        /// Same rule as preprocessAccordingRevitCurveTolerance, but the distance threshold is tol
        /// alone.
        /// </summary>
        public static List<SolidProfile> removeAdjacentProfiles(List<SolidProfile> sections, double tol)
        {
            List<SolidProfile> filtered = new List<SolidProfile>();
            filtered.Add(sections.First());
            foreach (var sec in sections.Skip(1))
            {
                if (MathFunc.isGreater(filtered.Last().XForm.Origin.DistanceTo(sec.XForm.Origin), tol))
                {
                    filtered.Add(sec);
                }
            }
            return filtered;
        }
        /// <summary>
        /// Collapses each run of consecutive sections whose Z directions are codirectional within
        /// 0.001 and whose absolute areas match within tol. Only the last section of the run stays.
        /// </summary>
        public static List<SolidProfile> reduceSolidProfiles(List<SolidProfile> sections, double tol = 1e-08)
        {
            List<SolidProfile> filtered = new List<SolidProfile>();            
            filtered.Add(sections.First());
            foreach (var sec in sections.Skip(1))
            {
                if (filtered.Last().XForm.BasisZ.isCodirectional(sec.XForm.BasisZ, 0.001))
                {
                    var px = Math.Abs(filtered.Last().Boundary.Points.ToList().calculateSignedAreaOf3DPlanarPolygon(filtered.Last().XForm.BasisZ));
                    var py = Math.Abs(sec.Boundary.Points.ToList().calculateSignedAreaOf3DPlanarPolygon(sec.XForm.BasisZ));
                    if (MathFunc.isAlmostEqualTo(px, py, tol))
                    {
                        // Example with areas 2, 2, 2, 3 and one direction: the list goes [s0] →
                        // [s1] → [s2] → [s2, s3].
                        filtered[filtered.Count - 1] = sec;
                        continue;
                    }
                }
                filtered.Add(sec);
            }
            // When everything collapses, the input's last section is appended, so at least two
            // entries come back.
            if (filtered.Count == 1)
                filtered.Add(sections.Last());
            return filtered;
        }
        /// <summary>
        /// Works in place. Whenever a section's Z is parallel to its predecessor's Z but points the
        /// other way, that section is flipped. Each comparison uses the predecessor's already
        /// corrected frame, so a flip carries down the list.
        /// </summary>
        public static void checkProfilesOrientation(List<SolidProfile> sections, double tol = 1e-08)
        {
            for (int k = 1; k < sections.Count; k++)
            {
                if (sections[k-1].XForm.BasisZ.isParallel(sections[k].XForm.BasisZ, tol))
                {
                    var op = sections[k - 1].XForm.BasisZ.isCodirectional(sections[k].XForm.BasisZ, tol);
                    if (!op)
                    {
                        // The boundary is reversed together with Z, and Y is recomputed so the
                        // frame stays right-handed with X unchanged.
                        sections[k].Boundary = (PolyCurve)sections[k].Boundary.createReversed();
                        sections[k].XForm.BasisZ = -sections[k].XForm.BasisZ;
                        sections[k].XForm.BasisY = sections[k].XForm.BasisZ.CrossProduct(sections[k].XForm.BasisX).Normalize();
                    }
                }
            }
        }
        /// <summary>
        /// Keeps a section only if none of its boundary curves crosses the plane of the last
        /// section kept. The plane moves forward only when a section is kept.
        /// </summary>
        public static List<SolidProfile> removeSelfIntersectingSections(List<SolidProfile> sections, double tol = c_tol)
        {
            List<SolidProfile> filtered = new List<SolidProfile>();
            filtered.Add(sections.First());
            var plane = Plane.CreateByNormalAndOrigin(filtered.Last().XForm.BasisZ, filtered.Last().XForm.Origin);
            foreach (var sec in sections.Skip(1))
            {
                if (!sec.Boundary.Curves.Any(cv => cv.intersectsPlane(plane)))
                {
                    plane = Plane.CreateByNormalAndOrigin(sec.XForm.BasisZ, sec.XForm.Origin);
                    filtered.Add(sec);
                }
            }
            return filtered;
        }

        /// <summary>
        /// Blends the first and last profiles along a straight skeleton on the global X axis whose
        /// length equals the curve length. The blend is cut at stations sampled on curve by rule,
        /// and each cut is moved onto the real curve. Returns null when either end loop or the
        /// blend solid fails.
        /// </summary>
        public static List<List<Curve>> createProfilesBylinearInterpolation(List<SolidProfile> csSet, IGeoCurve curve, DistributionRule rule)
        {
            double crvl = curve.length();
            var org = XYZ.Zero;  // Always compute in origin
            var bx = XYZ.BasisX;
            var skl = Line.CreateBound(org, bx*crvl);
            var pStart_prof = csSet.First();
            var pEnd_prof = csSet.Last();            
            IList<ICollection<VertexPair>> clsVertsCorresp = new List<ICollection<VertexPair>>();            
            List<SolidProfile> prfs2Loft = new List<SolidProfile>() { pStart_prof, pEnd_prof };
            List<CurveLoop> loft_boundaries = new List<CurveLoop>();
            for (int k = 0; k < 2; k++)
            {
                // Multiply applies mxform first: the profile is turned about its own origin so its
                // normal lies along X, then translated to skeleton end k (0 = start, 1 = end).
                var xform = Transform.CreateTranslation(skl.GetEndPoint(k)-prfs2Loft[k].XForm.Origin);
                if (!prfs2Loft[k].XForm.BasisZ.isParallel(bx))
                {
                    var mxform = GeomFunc.matchTransformation(prfs2Loft[k].XForm.BasisZ, bx, prfs2Loft[k].XForm.Origin);                    
                    xform = xform.Multiply(mxform);
                }
                var inipr = GeomFunc.toCurveLoop(prfs2Loft[k].Boundary.createTransformed(xform));
                if (inipr != null)
                {
                    loft_boundaries.Add(inipr);
                }
            }
            // Both end profiles must convert to curve loops, or no blend is built.
            if (loft_boundaries.Count < 2) { return null; }
            // define intersection paramters
            var pms = new List<double>(2) { 0.0, crvl };            
            List<VertexPair> vpairs = new List<VertexPair>();
            // Vertices are paired by index, j with j, across the two end loops, counted from the
            // first loop.
            for (int j = 0; j < loft_boundaries.First().Count(); j++)
            {
                vpairs.Add(new VertexPair(j, j));
            }
            clsVertsCorresp = new List<ICollection<VertexPair>>(1) { vpairs }; // list with partition

            Solid sld;
            // If the swept blend throws for any reason, a plain loft through the same two loops is
            // used instead.
            try
            {
                sld = GeometryCreationUtilities.CreateSweptBlendGeometry(
                    skl,
                    pms,
                    loft_boundaries,
                    clsVertsCorresp);
            }
            catch
            {
                sld = GeometryCreationUtilities.CreateLoftGeometry(loft_boundaries, new SolidOptions(ElementId.InvalidElementId, ElementId.InvalidElementId));                                
            }
            if (sld == null)
                return null;
            //recover profiles at curve positions
            var resSet = new List<List<Curve>>();
            // Stations here follow the usual sense: atStart is a parameter near 0.0 and atEnd a
            // parameter near 1.0.
            var sl_pts = GeomFunc.getCurvePoints(curve, rule); // XYZType
            sl_pts = GeomFunc.removeCollinerarPoints(sl_pts, c_tol);
            foreach (var slpt in sl_pts)
            {
                if (!curve.project(slpt, out double param)) { continue; }
                bool atStart = MathFunc.isAlmostEqualTo(param, 0.0, c_tol);
                bool atEnd = MathFunc.isAlmostEqualTo(param, 1.0, c_tol);
                double sk_pm = 0;
                bool isEnd = false;
                if (!atStart && !atEnd)
                {
                    // For interior stations, the distance along the curve from parameter 0 is used
                    // as an unnormalized skeleton parameter. Because the skeleton starts at the
                    // origin along X, that distance is the cut's X coordinate.
                    var eventr_param = GeomFunc.computeDistanceInCurve(curve, 0.0, param, 100);
                    sk_pm = skl.Evaluate(eventr_param, false).X;
                }
                else
                {
                    isEnd = param > 0.5;
                    // At either end, the normalized parameter 0 or 1 puts the cut at x = 0 or x =
                    // curve length.
                    sk_pm = skl.Evaluate(isEnd?1.0:0.0, true).X;
                }
                var plane = Plane.CreateByNormalAndOrigin(bx, new XYZ(sk_pm, 0.0, 0.0));
                // find face
                var tf = GeomFunc.defineFaceAt(sld, plane);
                if (tf == null)
                {
                    continue;   
                }

                //recover profiles from Face            
                var sofFace = new Sof_Face<Face>(tf);
                // The end cut is reversed, curves and order, to keep the loop direction consistent
                // with the other cuts.
                var outPrf = isEnd?sofFace.OuterCurves.Select(cv=>cv.CreateReversed()).Reverse().ToList():sofFace.OuterCurves;

                Transform tr;
                var poxy_ls = GeomFunc.projectCurves2Plane(outPrf, out tr);
                var bbXY = new BoundingBox2d(poxy_ls);


                // Each loop is restarted at the vertex closest to the minimum corner of its
                // projected 2D bounding box, so all sections begin at a comparable vertex.
                var prim_pnt = bbXY.min();
                var beg_pnt = poxy_ls.OrderBy(uv => uv.DistanceTo(prim_pnt)).First();
                outPrf = GeomFunc.arrangeWRTpoint(outPrf, tr.Inverse.OfPoint(new XYZ(beg_pnt.U, beg_pnt.V, 0.0))).ToList();

                // As before, Multiply applies mxform first. The cut is rotated about the skeleton
                // point so X turns into the curve tangent, then moved to the sampled curve point.
                Transform xform = Transform.CreateTranslation(slpt-plane.Origin);
                var cvderiv = curve.computeDerivatives(param);
                var oxd = cvderiv.BasisX.Normalize();
                if (!oxd.isParallel(bx))
                {                    
                    var mxform = GeomFunc.matchTransformation(bx, oxd, plane.Origin);                    
                    xform = xform.Multiply(mxform);
                }
                outPrf = outPrf.Select(cv => cv.CreateTransformed(xform)).ToList();
                resSet.Add(outPrf);
            }
            return resSet;
            
            
        }
        
        /// <summary>
        /// Lofts every interpolated profile that CurveLoop.Create accepts into one solid. Returns
        /// null when interpolation gives no profiles. Invalid element ids in SolidOptions leave
        /// material and graphics style unset.
        /// </summary>
        public static Solid createSolidBylinearInterpolation(List<SolidProfile> csSet, IGeoCurve curve, DistributionRule rule)
        {
            List<List<Curve>> cs = createProfilesBylinearInterpolation(csSet, curve, rule);
            if(cs == null || !cs.Any()) { return null; }
            List<CurveLoop> boundaryLst = new List<CurveLoop>();
            foreach (var cl in cs)
            {
                CurveLoop bnd = CurveLoop.Create(cl);
                if (bnd != null)
                {
                    boundaryLst.Add(bnd);
                }
            }
            var sld1 = GeometryCreationUtilities.CreateLoftGeometry(boundaryLst, new SolidOptions(ElementId.InvalidElementId, ElementId.InvalidElementId));
            return sld1;
        }
        #endregion Private methods

    }
}
