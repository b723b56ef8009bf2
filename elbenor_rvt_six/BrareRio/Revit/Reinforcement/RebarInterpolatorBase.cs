/*
 * Supplies the shared geometry and rebar-building steps that subclasses use to spread a
 * reinforcement bar along a host element; each subclass provides preprocess, distributeRebar and
 * validateLayoutRule. The constructor stores the document, the first bar and the distribution
 * rule, then reads the curve-fitting settings from the document's user dictionary into
 * m_fittingOps. Helpers find the host solid, slice it into profiles and march through it to trace
 * a development curve. Point rows become lines and arcs, then RevitRebar definitions, and finally
 * Revit Rebar, IRebar or container elements. approximateDevelopmentCurve runs preprocess first if
 * it has not run, because the development curve reads m_host, m_curves_0 and m_rebar_0.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using BrareRio.Revit.ExtensionMethods;
using DBUtils = BrareRio.DBUtils;
using Math = BrareRio.Utils.Math;
using Units = BrareRio.Utils.Units;
using CollectionExtensions = BrareRio.CollectionExtensions;

using RvtCurve = BrareRio.Revit.Geometry.RvtCurve;
using PolyCurve = BrareRio.Revit.Geometry.PolyCurve;
using IGeoCurve = BrareRio.Revit.Geometry.IGeoCurve;
using SolidProfile = BrareRio.Revit.Geometry.SolidProfile;
using SolidAnalyser = BrareRio.Revit.Geometry.SolidAnalyser;
using Sof_Face = BrareRio.Revit.Geometry.Sof_Face<Autodesk.Revit.DB.Face>;

using GeomFunc = BrareRio.Revit.Geometry.GeomFunc;
using Common = BrareRio.Revit.Common;
using GeometryExtensions = BrareRio.Revit.ExtensionMethods.GeometryExtensions;
using ConfigRebarCreationItem = BrareRio.Revit.Reinforcement.Dialogs.ConfigRebarCreationWindow.ConfigRebarCreationItem;

namespace BrareRio.Revit.Reinforcement
{
    /// <summary>
    /// Holds the state shared by one interpolation run. Subclasses fill m_host, the curve sets and
    /// the shape during preprocess, before the geometry helpers below are called.
    /// </summary>
    public abstract class RebarInterpolatorBase
    {
        /// <summary>
        /// Document that receives new elements. The constructor also reads the fitting
        /// configuration from it.
        /// </summary>
        protected Document m_revitDocument;     
        /// <summary>
        /// Host element whose geometry is sliced and into which bars are placed. Only subclasses
        /// assign it.
        /// </summary>
        protected Element m_host;

        /// <summary>
        /// Bar the interpolator starts from. The constructor sets it and computeDevelopmentCurve
        /// reads its normal.
        /// </summary>
        protected Rebar m_rebar_0;
        /// <summary>
        /// Optional second bar. The constructor clears it, and when set it is only added to
        /// containers if it is not free form.
        /// </summary>
        protected Rebar m_rebar_1;

        /// <summary>
        /// Curves of the first bar. getRelatedCurvesOrDefault uses its count to tell a past-the-end
        /// index, and computeDevelopmentCurve uses its first curve as the seed point.
        /// </summary>
        protected IList<Curve> m_curves_0;
        protected IList<Curve> m_curves_1;

        protected XYZ m_normal_0;
        protected XYZ m_normal_1;
        
        /// <summary>
        /// Transform applied by xFormRebarNormal. It starts as identity, so normals pass through
        /// unchanged until do4Xform replaces it.
        /// </summary>
        protected Transform m_Xform;
        protected RebarShape m_shape;
        protected RebarLayoutRule m_layoutRule;
        protected RebarStyle m_style;
        /// <summary>
        /// Hook types for the start (index 0) and end (index 1). Both start as null, which
        /// getRelatedCurvesOrDefault treats as "no hook".
        /// </summary>
        protected RebarHookType[] m_hook;
        /// <summary>
        /// Hook orientations for both ends. They start as Left and are re-applied to created bars
        /// that come out differently.
        /// </summary>
        protected RebarHookOrientation[] m_orient;

        /// <summary>
        /// Distribution rule. Its BarType supplies the diameters used for trimming and fillet
        /// radii, and its Spacing is passed to every bar built from it.
        /// </summary>
        protected RebarDistributionRule m_layout;

        /// <summary>
        /// Tight tolerance for point sampling, section preprocessing and region tests.
        /// </summary>
        protected const double c_tol = 1e-8;
        /// <summary>
        /// Looser tolerance: the retry tolerance for plane intersections, and the limit for
        /// collinearity, on-face distance and self-intersection checks.
        /// </summary>
        protected const double c_xtol = 1e-4;
        /// <summary>
        /// Integer category ids. A DirectShape host whose category id is in this set has its
        /// several solids lofted into one by getHostSolid.
        /// </summary>
        private static readonly HashSet<int> s_bridgeCategories = new HashSet<int>
        {
            -2001320,
            -2000151,
            -2001300,
            -2001336,
            -2001354,
            -2006137,
            -2006134,
            -2006133,
            -2006135,
            -2006131,
            -2006136,
            -2001330,
            -2006130,
            -2006138,
            -2006132
        };

        /// <summary>
        /// Treats two bars as equal when the start points of their first curves almost coincide.
        /// </summary>
        protected class RebarPointEqualityComparer : IEqualityComparer<RevitRebar>
        {
            public RebarPointEqualityComparer() { }
            
            public bool Equals(RevitRebar a, RevitRebar b)
            {
                return a.getCurves().First().GetEndPoint(0).IsAlmostEqualTo(b.getCurves().First().GetEndPoint(0));
            }

            /// <summary>
            /// Every bar hashes to 0, so every element falls in the same bucket and matching rests
            /// on Equals alone.
            /// </summary>
            public int GetHashCode(RevitRebar elem) { return 0; }
        }

        /// <summary>
        /// Same start-point test as above, applied to the bar carried in the pair's Second member;
        /// the int in First plays no part.
        /// </summary>
        protected class RebarPointEqualityComparerIncId : IEqualityComparer<BrareRio.Revit.SofPair<int, RevitRebar> >
        {
            public RebarPointEqualityComparerIncId() { }

            public bool Equals(BrareRio.Revit.SofPair<int, RevitRebar> a, BrareRio.Revit.SofPair<int, RevitRebar> b)
            {
                return a.Second.getCurves().First().GetEndPoint(0).IsAlmostEqualTo(b.Second.getCurves().First().GetEndPoint(0));
            }

            public int GetHashCode(BrareRio.Revit.SofPair<int, RevitRebar> elem) { return 0; }
        }

        /// <summary>
        /// Chooses which axes of a base plane act as the dependent and independent directions in
        /// defineDependentPlanes.
        /// </summary>
        protected enum R3plane
        {
            XY = 0,
            YZ = 1,
            ZX = 2
        }

        /// <summary>
        /// Fitting settings read from the document configuration: absolute or relative tolerance,
        /// in-plane fitting and fillet inclusion.
        /// </summary>
        protected CurveFitting m_fittingOps;

        /// <summary>
        /// Set by subclasses once preprocess succeeds. reset and the constructor clear it, and
        /// approximateDevelopmentCurve checks it before running preprocess again.
        /// </summary>
        protected bool m_isPreprocessed;
        public abstract bool preprocess();

        public abstract List<Rebar> distributeRebar();
        protected abstract void validateLayoutRule();

        public bool IsGeometryValid { get; protected set; }
        public bool IsLayoutValid { get; protected set; }
        /// <summary>
        /// Valid only when both validity flags are set, a shape is chosen and the layout rule is
        /// Single, the value the constructor assigns.
        /// </summary>
        public virtual bool IsValid { get { return IsGeometryValid && IsLayoutValid && m_shape != null && m_layoutRule == RebarLayoutRule.Single; }  }

        /// <summary>
        /// Leaves both validity flags false and the shape null, so IsValid stays false until a
        /// subclass fills them in. A null rule is replaced by a default RebarDistributionRule.
        /// </summary>
        public RebarInterpolatorBase(Document revitDoc, Rebar barA, RebarDistributionRule rule = null)
        {
            m_revitDocument = revitDoc;

            m_rebar_0 = barA;
            m_rebar_1 = null;

            m_isPreprocessed = false;
            IsGeometryValid = false;
            IsLayoutValid = false;

            m_layoutRule = RebarLayoutRule.Single;
            m_shape = null;
            m_style = RebarStyle.Standard;

            m_hook = new RebarHookType[2];
            m_orient = new RebarHookOrientation[] { RebarHookOrientation.Left, RebarHookOrientation.Left };
            
            m_Xform = Transform.Identity;

            m_layout = rule ?? new RebarDistributionRule();

            // Runs last, because it needs m_revitDocument to be assigned already.
            setCurveFittingOptions();
        }
        
        /// <summary>
        /// Loads the stored configuration item, falling back to a default item when none is stored.
        /// With relative fitting it uses the level-of-detail value as the tolerance; otherwise it
        /// uses the raw absolute tolerance.
        /// </summary>
        private void setCurveFittingOptions()
        {
            var document = m_revitDocument;
            var getter = new DBUtils.UserDictionaryAccess(document);
            
            ConfigRebarCreationItem cfgDictionary;
            getter.deserializeFromDictionary<ConfigRebarCreationItem>(ConfigRebarCreationItem.Sof_Key, out cfgDictionary);
            if (cfgDictionary == null) { cfgDictionary = new ConfigRebarCreationItem(); }

            m_fittingOps.IsRelative = cfgDictionary.CurveApproximation.UseRel;
            m_fittingOps.Tol = m_fittingOps.IsRelative ? cfgDictionary.CurveApproximation.LOD : cfgDictionary.CurveApproximation.RawAbsoluteTol;
            m_fittingOps.Try_InPlane = cfgDictionary.CurveApproximation.TryInPlane;
            m_fittingOps.InPlane_Tol = cfgDictionary.CurveApproximation.RawInPlaneTol;
            m_fittingOps.IncludeFillet = cfgDictionary.IncludeFillets;
        }

        /// <summary>
        /// Returns the plane intersection closest to origin, or null. The stated tolerance is tried
        /// first and c_xtol second, so a curve that only grazes the plane within 1e-4 still yields
        /// a point.
        /// </summary>
        protected XYZ getNearestIntersection(Curve curve, Plane plane, XYZ origin, double tol = 1e-10)
        {
            Debug.Assert(curve != null);
            var allIntersection = DBUtils.CurveGeometryHelper.findAllplaneIntersection(curve, plane, tol);
            if (allIntersection.Any() == false) { allIntersection = DBUtils.CurveGeometryHelper.findAllplaneIntersection(curve, plane, c_xtol); }
            if (allIntersection.Any() == false) { return null; }

            if (allIntersection.Count == 1)
            {
                return allIntersection.FirstOrDefault();
            }

            // MinBy picks the single closest point, despite the variable's name.
            var sortedPts = allIntersection.MinBy(pt => pt.DistanceTo(origin));

            return sortedPts;
        }

        /// <summary>
        /// Dispatches on the concrete curve kind. Any IGeoCurve other than RvtCurve or PolyCurve
        /// raises NotImplementedException.
        /// </summary>
        protected XYZ getNearestIntersection(IGeoCurve curve, Plane plane, XYZ origin, double tol = 1e-10)
        {
            if (curve is RvtCurve) { return getNearestIntersection((curve as RvtCurve).BaseCurve, plane, origin, tol); }

            if (curve is PolyCurve) { return getNearestIntersection(curve as PolyCurve, plane, origin, tol); }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Takes the nearest hit of each segment, then the nearest of those. Null means no segment
        /// met the plane.
        /// </summary>
        protected XYZ getNearestIntersection(PolyCurve curve, Plane plane, XYZ origin, double tol = 1e-10)
        {
            var allIntersection = new List<XYZ>();
            foreach (var cv in curve.Curves)
            {
                var spt = getNearestIntersection(cv, plane, origin, tol);
                if (spt != null) { allIntersection.Add(spt); }
            }
            if (allIntersection.Any() == false) { return null; }

            var sortedPts = allIntersection.MinBy(pt => pt.DistanceTo(origin));
            return sortedPts;
        }
                
        /// <summary>
        /// Clears preprocessing and geometry validity, then runs preprocess again; IsLayoutValid
        /// keeps its value.
        /// </summary>
        public virtual void reset()
        {
            m_isPreprocessed = false;
            IsGeometryValid = false;
            preprocess();
        }

        /// <summary>
        /// A shape counts as 3D when it has a multiplanar definition or is an arc-defined spiral.
        /// </summary>
        protected bool is3dBar(RebarShape sp)
        {
            var shapeDef = sp.GetRebarShapeDefinition() as RebarShapeDefinitionByArc;
            bool is3d = sp.GetMultiplanarDefinition() != null || (shapeDef != null && shapeDef.Type == RebarShapeDefinitionByArcType.Spiral);

            return is3d;
        }

        /// <summary>
        /// Trims a bar chain whose first and last curves cross near its own ends. Chains of two or
        /// fewer curves are left alone.
        /// </summary>
        protected void removeSelfIntersection(IList<Curve> curves)
        {
            if (curves.Count <= 2) { return; }
            var firstCv = curves.First();
            var lastCv = curves.Last();

            IntersectionResultArray ipoints;
            var resultSet = firstCv.Intersect(lastCv, out ipoints);
            if (resultSet != SetComparisonResult.Disjoint)
            {
                // Uses only the first intersection. U is its parameter on the first curve and V
                // its parameter on the last.
                var iResult = ipoints[0];
                double distFirstCrv = (curves.First().GetEndPoint(0)).DistanceTo(iResult.XYZPoint);
                double distlastCrv = (curves.Last().GetEndPoint(1)).DistanceTo(iResult.XYZPoint);

                // Trims only when the crossing lies within one bar diameter of both the chain
                // start and the chain end. For example, with a 0.04 ft diameter, a crossing 0.03
                // ft from each end qualifies and one 0.05 ft away does not.
                if (Math.isLessOrEqual(distFirstCrv, m_layout.BarType.BarDiameter) && Math.isLessOrEqual(distlastCrv, m_layout.BarType.BarDiameter))
                {
                    // MakeBound changes the curve objects held in the list, so the caller's list
                    // is updated in place.
                    curves.First().MakeBound(iResult.UVPoint.U, curves.First().GetEndParameter(1));
                    curves.Last().MakeBound(curves.Last().GetEndParameter(0), iResult.UVPoint.V);
                }
            }
        }

        /// <summary>
        /// Closes an open chain into a loop in the plane of normal. It returns null when neither a
        /// straight nor an arced closure avoids the inner curves.
        /// </summary>
        protected IList<Curve> makeCloseProfile(IList<Curve> curves, XYZ normal, BoundingBoxXYZ bBox)
        {
            XYZ firstPt = curves.First().GetEndPoint(0);
            XYZ lastPt = curves.Last().GetEndPoint(1);
            // Middle curves exclude the first and last ones, because only these can be crossed by
            // a closing segment.
            List<Curve> middleCurve = curves.Take(curves.Count - 1).Skip(1).ToList();
            var returnCurve = new List<Curve> { curves.First() };
            // Closing segment from the chain end back to its start.
            var fillLength = Line.CreateBound(lastPt, firstPt);

            if (curves.Count == 1)
            {
                var arc = curves.First() as Arc;
                if (arc != null)
                {
                    returnCurve.Add(fillLength);
                    return returnCurve;
                }
                var ln = curves.First() as Line;
                if (ln != null)
                {
                    // A lone line is closed into a triangle. For a line of length 2, the apex lies
                    // 2 units from its midpoint, perpendicular to the line within the plane.
                    var cvln = ln.Evaluate(0.5, true);
                    var dir = ln.Direction.CrossProduct(normal).Normalize();
                    var mppt = cvln + dir * ln.Length;
                    returnCurve.Add(Line.CreateBound(ln.GetEndPoint(1), mppt));
                    returnCurve.Add(Line.CreateBound(mppt, ln.GetEndPoint(0)));
                    return returnCurve;
                }
            }
            if (curves.Count == 2)
            {
                returnCurve.Add(curves.Last());
                returnCurve.Add(fillLength);
                return returnCurve;
            }

            // A straight closure is used only when it touches none of the middle curves.
            bool doesLineCrossMidCurve = middleCurve.Any(cv => cv.Intersect(fillLength) != SetComparisonResult.Disjoint);
            if (doesLineCrossMidCurve == false)
            {
                returnCurve.AddRange(middleCurve);
                returnCurve.Add(curves.Last());
                returnCurve.Add(fillLength);
                return returnCurve;
            }

            // here crosses with arc
            Plane pl = Plane.CreateByNormalAndOrigin(normal, firstPt);
            // Bulge direction is perpendicular to the chord within the plane, and the bounding-box
            // Max length is the offset of the arc's middle point.
            var dirPt = (lastPt - firstPt).CrossProduct(normal).Normalize();
            var midPt = DBUtils.GeometryHelper.orthoProjectIntoPlane(pl, ((lastPt + firstPt) * 0.5 + dirPt * bBox.Max.GetLength())); 
            Arc filletArc = Arc.Create(lastPt, firstPt, midPt);
            bool doesArcCrossMidCurve = middleCurve.Any(cv => cv.Intersect(filletArc) != SetComparisonResult.Disjoint);
            if (doesArcCrossMidCurve == false)
            {
                returnCurve.AddRange(middleCurve);
                returnCurve.Add(curves.Last());
                returnCurve.Add(filletArc);
                return returnCurve;
            }
            return null;
        }
                
        /// <summary>
        /// Closed means the chain start and end coincide. Fewer than two curves never count as
        /// closed.
        /// </summary>
        protected bool isLoopClosed(IList<Curve> loop)
        {
            if (loop.Count < 2) { return false; }

            XYZ firstPt = loop.First().GetEndPoint(0);
            XYZ lastPt = loop.Last().GetEndPoint(1);
            return firstPt.IsAlmostEqualTo(lastPt);
        }

        /// <summary>
        /// Lengthens the first line backwards and the last line forwards by dist, replacing the
        /// list entries. Arcs or other curve kinds at the ends keep their length.
        /// </summary>
        protected void extendLoopBounds(double dist, ref List<Curve> bCurves)
        {
            var cv1 = bCurves[0];
            if (cv1 is Line)
            {
                bCurves[0] = Line.CreateBound(cv1.GetEndPoint(0) - (cv1 as Line).Direction * dist, cv1.GetEndPoint(1));
            }

            cv1 = bCurves[bCurves.Count - 1];
            if (cv1 is Line)
            {
                bCurves[bCurves.Count - 1] = Line.CreateBound(cv1.GetEndPoint(0), cv1.GetEndPoint(1) + (cv1 as Line).Direction * dist);
            }
        }

        /// <summary>
        /// Chooses the largest-area face whose normal matches, wrapped as Sof_Face. It returns null
        /// if the face's plane through its mid point lies more than 1e-3 from basePt.
        /// </summary>
        protected Sof_Face defineProfileFromFace(Solid tSolid, XYZ basePt, XYZ normal)
        {
            var fc = GeomFunc.findALLsolidFacesWithNormal(tSolid, normal);
            if (fc.Any() == false)
            {
                Application.Instance.logWarning("solid does not contain face with normal pointing to the given direction");
                // When only the opposite normal matches, the largest such face is returned without
                // the distance check to basePt.
                fc = GeomFunc.findALLsolidFacesWithNormal(tSolid, -normal);
                if (fc.Any() == true)
                {
                    return new Sof_Face(fc.MaxBy(fcl => fcl.Area));
                }
                Application.Instance.logWarning("cannot define profile at plane");
                return null;
            }
            var chFace = fc.MaxBy(fcl => fcl.Area);

            var tfc = new Sof_Face(chFace);
            var fPlane = Plane.CreateByNormalAndOrigin(tfc.Normal, tfc.getPointXYZonFace(0.5));
            if (Math.isGreater(DBUtils.GeometryHelper.distanceToPlane(fPlane, basePt), 1e-3))
            {
                return null;
            }

            return tfc;
        }

        /// <summary>
        /// Slices the solid with the plane and returns the outer loop of the cut, oriented to agree
        /// with the plane normal. It returns null when no face can be cut.
        /// </summary>
        virtual protected List<Curve> defineProfileAt(Solid tSolid, Plane plane)
        {
            Face fc = GeomFunc.defineFaceAt(tSolid, plane);

            if (fc == null)
            {
                Application.Instance.logWarning("cannot define profile at plane");
                return null;
            }

            // A cut with holes is swapped for a cut with the opposite normal when that one has a
            // single loop; otherwise the holed face is kept.
            if (fc.EdgeLoops.Size > 1)
            {
                var otherFc = GeomFunc.defineSolidFaceAt(m_revitDocument, tSolid, Plane.CreateByNormalAndOrigin(-plane.Normal, plane.Origin), 25);
                if (otherFc != null && otherFc.EdgeLoops.Size == 1)
                {
                    fc = otherFc;
                }
            }

            var rfc = new Sof_Face(fc);

            var crtProf = rfc.OuterCurves;

            //slicing can violate the face normal, so we need to adapt it
            var prfNormal = DBUtils.GeometryHelper.calculateSurfaceNormal(DBUtils.CurveGeometryHelper.toPolyline(crtProf));
            if (DBUtils.GeometryHelper.isCodirectional(plane.Normal, prfNormal) == false)
            {
                // Reversing each curve and also the order of the list keeps the chain continuous
                // while flipping its direction.
                crtProf = crtProf.Select(cv => cv.CreateReversed()).Reverse().ToList();
            }

            return crtProf;
        }

        /// <summary>
        /// Drops curves whose midpoints lie on the face within c_xtol.
        /// </summary>
        protected void removeCurvesInFace(IList<Curve> set, Face tFae)
        {
            var idx = new List<int>();
            for (var i = 0; i < set.Count; i++)
            {
                var cv = set[i];
                var mpt = cv.Evaluate(0.5, true);
                var rs = tFae.Project(mpt);
                if (rs != null && Math.isAlmostEqualTo(rs.Distance, 0.0, c_xtol)) { idx.Add(i); }   // cover pipe wall thickness
            }

            if (!idx.Any()) { return; }

            // Removes from the highest index down, so earlier removals do not shift indices still
            // waiting to be removed.
            var sorted = idx.OrderByDescending(it => it);
            sorted.ForEach(it => { set.RemoveAt(it); });
        }

        /// <summary>
        /// Builds one or more RevitRebar definitions per profile; parameters[i] gives where on
        /// dCurve profile i sits. A count mismatch between profiles and parameters logs an error
        /// and yields an empty list.
        /// </summary>
        protected List<RevitRebar> createRebarForCurves(IList<IList<Curve>> curves, Curve dCurve, List<double> parameters, List<XYZ> rebarNormals = null)
        {
            var retBars = new List<RevitRebar>();

            if (curves.Count != parameters.Count)
            {
                Application.Instance.logError("Data inconsistency, number of profiles is not equal than parameters");
                return retBars;
            }
            if (rebarNormals == null) { rebarNormals = new List<XYZ>(parameters.Count); }

            if (rebarNormals.Count != parameters.Count)
            {
                // When normals are missing or miscounted, nulls are appended. For 5 parameters and
                // 2 given normals the list grows to 7; Zip pairs the 2 normals with the first
                // profiles and nulls with the rest.
                for (int i = 0; i < parameters.Count; i++) { rebarNormals.Add(null); }
            }

            foreach (var group in curves.Zip(parameters.Zip(rebarNormals, (p,n) => new { p, n }), (set, v) => new { set, v.p, v.n }))
            {
                // Non-normalized derivative at p; its BasisX tangent sets the bar's start
                // direction line from the origin.
                var tr = dCurve.ComputeDerivatives(group.p, false);
                Line lnStrng = Line.CreateBound(XYZ.Zero, tr.BasisX);

                var barDiameter = m_layout.BarType.BarDiameter;
                var barQty = 1;
                var barSpcing = m_layout.Spacing;
                // A null normal is computed from the profile polyline.
                var barNormal = group.n ?? DBUtils.GeometryHelper.calculateSurfaceNormal(DBUtils.CurveGeometryHelper.toPolyline(group.set));

                // A profile whose curves all survive fitting unchanged in count becomes one bar.
                // Otherwise each fitted curve becomes its own single-curve bar with the same
                // hooks.
                var basiCurves = GeomFunc.toBasicCurves(group.set, m_fittingOps.Tol, m_fittingOps.IsRelative);
                if (basiCurves.Count == group.set.Count)
                {
                    RevitRebar bar = new RevitRebar(m_revitDocument, m_host, m_shape, m_layout.BarType, basiCurves, lnStrng, barNormal, barDiameter, barQty, m_layoutRule, barSpcing, m_style);

                    bar.setHookAt(0, m_hook[0], m_orient[0]);
                    bar.setHookAt(1, m_hook[1], m_orient[1]);

                    retBars.Add(bar);
                }
                else
                {
                    foreach (var cbar in basiCurves)
                    {
                        RevitRebar bar = new RevitRebar(m_revitDocument, m_host, m_shape, m_layout.BarType, new List<Curve> { cbar }, lnStrng, barNormal, barDiameter, barQty, m_layoutRule, barSpcing, m_style);

                        bar.setHookAt(0, m_hook[0], m_orient[0]);
                        bar.setHookAt(1, m_hook[1], m_orient[1]);

                        retBars.Add(bar);
                    }
                }
            }

            return retBars;
        }

        /// <summary>
        /// Open chains are returned as given. Closed loops are rearranged relative to a point
        /// pushed from p0 along v0 by the bounding-box diagonal length, so that point lies outside
        /// the box.
        /// </summary>
        protected IList<Curve> organizeLoops(BoundingBoxXYZ bBox, IList<Curve> curves, XYZ p0, XYZ v0)
        {
            if (isLoopClosed(curves) == false) { return curves; }

            var vdist = (bBox.Max - bBox.Min).GetLength() * v0;
            var pt = p0 + vdist;
            var retval = GeomFunc.arrangeWRTpoint(curves, pt);

            return retval;
        }

        /// <summary>
        /// Gathers every solid of the host, including invisible geometry, in instance coordinates.
        /// It returns null if there is none.
        /// </summary>
        protected Solid getHostSolid(Element host, XYZ ptRef = null, IGeoCurve axis = null)
        {
            var options = new Options();
            options.IncludeNonVisibleObjects = true;  // def = false
            options.ComputeReferences = true;
            
            var solidCollector = new DBUtils.SolidCollector();
            solidCollector.setConvertFromSymbolToInstanceCoordinates(true);           
            var solids = solidCollector.collectGeometryObjects(host.get_Geometry(options));
            
            if (!solids.Any()) { return null; }

            var retVal = (Solid)null;

            // A DirectShape host with more than two solids, a category in the set and a given axis
            // is first lofted into one solid, with a minimum profile spacing of Units.m2ft(0.5).
            if (host is DirectShape && solids.Count > 2 && axis != null)
            {
                if (s_bridgeCategories.Contains(host.Category.Id.IntegerValue))
                {
                    retVal = combineSolids(solids.Select(sl => sl as Solid), axis, Units.m2ft(0.5));
                }
            }

            if (retVal != null) { return retVal; }

            // Otherwise it takes the largest-volume solid, preferring those that contain ptRef
            // when ptRef is given and at least one does.
            if (ptRef == null)
            {
                retVal = solids.MaxBy(sl => (sl as Solid).Volume) as Solid;
            }
            else
            {
                var intersected = solids.Where(sd => (sd as Solid).contains(ptRef));
                if (intersected.Any())
                {
                    retVal = intersected.MaxBy(sl => (sl as Solid).Volume) as Solid;
                }
                else
                {
                    retVal = solids.MaxBy(sl => (sl as Solid).Volume) as Solid;
                }
            }
            
            return retVal;
        }

        /// <summary>
        /// Lofts one solid from section profiles taken from several solids along cvRef. It returns
        /// null when fewer than two profiles exist or every loft attempt fails.
        /// </summary>
        protected Solid combineSolids(IEnumerable<Solid> solids, IGeoCurve cvRef, double? minSpacing = null)
        {
            var collect = new List<SolidProfile>();
            foreach (var sld in solids)
            {
                var sidePln = SolidAnalyser.getTargetEdgeCurve(sld, cvRef);
                if (sidePln != null)
                {
                    var tmp = SolidAnalyser.create(m_host, sld, sidePln);
                    var pfs = tmp.getProfiles();
                    if (pfs != null && pfs.Any())
                    {
                        collect.AddRange(pfs);
                    }
                }
            }

            if (collect.Count < 2) { return null; }

            var withVals = collect.Select(it =>
            {
                double t;
                // Each profile origin is moved onto cvRef at its projected parameter t. Profiles
                // that do not project are dropped, and the rest are sorted by t so the loft runs
                // along the curve.
                if (!cvRef.project(it.XForm.Origin, out t)) { return null; }
                it.XForm.Origin = cvRef.evaluate(t);
                return new { t, cs = it };
            }).Where(it => it != null).ToList();

            if (!withVals.Any()) { return null; }

            var profs = withVals.OrderBy(it => it.t).Select(it => it.cs).ToList();

            // Profiles are adjusted for curve tolerance, thinned to the minimum spacing when
            // given, and stripped of self-intersecting sections before lofting.
            var finalSet = SolidAnalyser.preprocessAccordingRevitCurveTolerance(profs, c_tol);
            if (minSpacing != null) { finalSet = SolidAnalyser.removeAdjacentProfiles(finalSet, minSpacing.Value); }

            collect = SolidAnalyser.removeSelfIntersectingSections(finalSet, c_xtol);

            Solid retVal = null;
            try
            {
                var listProfiles = collect.Select(cs => GeomFunc.toCurveLoop(cs.Boundary)).Where(it => it != null).ToList();
                if (!listProfiles.Any()) { return null; }

                retVal = GeometryCreationUtilities.CreateLoftGeometry(listProfiles, new SolidOptions(ElementId.InvalidElementId, ElementId.InvalidElementId));
            }
            catch (Exception e)
            {
                BrareRio.Application.Instance.logError("RebarInterpolatorBase: cannot generate Solid from profiles. " + e.Message);
                retVal = null;
                try
                {
                    // Second attempt after the loft throws: the reduced profile set, with its
                    // orientation checked, is lofted again. A second failure is logged and gives
                    // null.
                    var reduced = SolidAnalyser.reduceSolidProfiles(collect, 0.1);
                    SolidAnalyser.checkProfilesOrientation(reduced, c_xtol);
                    collect = reduced;

                    var listProfiles = collect.Select(cs => GeomFunc.toCurveLoop(cs.Boundary)).Where(it => it != null).ToList();
                    if (!listProfiles.Any()) { return null; }

                    retVal = GeometryCreationUtilities.CreateLoftGeometry(listProfiles, new SolidOptions(ElementId.InvalidElementId, ElementId.InvalidElementId));
                }
                catch (Exception er)
                {
                    BrareRio.Application.Instance.logError("RebarInterpolatorBase: cannot generate Solid from reduced profiles. " + er.Message);
                    retVal = null;
                }                
            }
            return retVal;
        }

        /// <summary>
        /// Traces the host's centre line from bPlane. Coarse runs in the XY and YZ modes pick the
        /// mode that goes furthest, and a fine run in that mode gives the curve.
        /// </summary>
        protected PolyCurve getElementDevelopmentCurve(Solid tSolid, Plane bPlane, bool inPlane = false, double nSubSet = 100.0, int prec = 4)
        {
            // Passed as nSubSet, so a coarse step is the half-width diagonal divided by 20, or by
            // 40 on the retry.
            var degMax = 20.0;
            var minPath = getElementDevelopmentPath(tSolid, bPlane, true, R3plane.XY, degMax, prec);
            var minPath2 = getElementDevelopmentPath(tSolid, bPlane, true, R3plane.YZ, degMax, prec);
            if (minPath == null || minPath2 == null)
            {
                Application.Instance.logError("Cannot define Element Development Curve");
                return null;
            }
            // Equal counts cannot tell the modes apart, so both are rerun at the finer 40
            // subdivisions.
            if (minPath.Count == minPath2.Count)
            {
                degMax = 40.0;
                minPath = getElementDevelopmentPath(tSolid, bPlane, true, R3plane.XY, degMax, prec);
                minPath2 = getElementDevelopmentPath(tSolid, bPlane, true, R3plane.YZ, degMax, prec);
            }

            // Picks the mode with more points; a tie goes to XY.
            var dependencyVector = minPath.Count >= minPath2.Count ? R3plane.XY : R3plane.YZ;
            
            var expPath = getElementDevelopmentPath(tSolid, bPlane, true, dependencyVector, nSubSet, prec);
            expPath = GeomFunc.removeCollinerarPoints(expPath, c_xtol);
            if (expPath.Count < 2)
            {
                Application.Instance.logError("Cannot define Element Development Curve");
                return null;
            }

            if (inPlane && expPath.Any())
            {
                Plane indPl, depPl;
                // The out values are bound in the order indPl, depPl, so indPl receives the
                // method's first output. For XY its normal is bPlane.YVec, and the path is
                // flattened onto the plane through bPlane.Origin with that normal.
                defineDependentPlanes(bPlane, out indPl, out depPl, dependencyVector);

                var zeroPlane = Plane.CreateByNormalAndOrigin(indPl.Normal, bPlane.Origin);
                expPath = expPath.Select(pt => DBUtils.GeometryHelper.orthoProjectIntoPlane(zeroPlane, pt)).ToList();
            }
            

            var retVal = PolyCurve.create(expPath);

            var other = dependencyVector == R3plane.XY ? minPath : minPath2;
            var otherPolyCurve = PolyCurve.create(other);
            // The coarse path replaces the fine one when it is more than 5% longer. For example, a
            // fine length of 10 and a coarse length of 10.6 gives 10.5 < 10.6, so the coarse curve
            // is used.
            if (otherPolyCurve != null && Math.isLess(retVal.length() * 1.05, otherPolyCurve.length())) { retVal = otherPolyCurve; }

            return retVal;
        }

        /// <summary>
        /// Variant of getElementDevelopmentPath: the first step goes straight along the plane
        /// normal without slicing, rounding uses 8 digits, and the turn test compares against the
        /// current direction.
        /// </summary>
        protected List<XYZ> getElementDevelopmentPath_os(Solid tSolid, Plane bPlane, bool inPlane = false, R3plane plane = R3plane.XY, double nSubSet = 100.0)
        {
            var expPath = new List<XYZ>();

            var loadBBbox = tSolid.GetBoundingBox();
            // Step length in model units. For a half-width diagonal of 5 and nSubSet 100, each
            // step is 0.05.
            var deltaVector = loadBBbox.halfwidth(true).GetLength() / nSubSet;

            var profileFace = GeomFunc.defineFaceAt(tSolid, bPlane);
            if (profileFace == null) { return null; }

            var targetPFace = new Sof_Face(profileFace);
            var currPt = getTargetCenterOfGravity(targetPFace, bPlane.Origin);
            var rnd = 8;
            var prevWay = bPlane.Normal.roundAndNormalize(rnd);
            var currWay = prevWay;

            Plane depPlane, indPlane;
            defineDependentPlanes(bPlane, out depPlane, out indPlane, plane);

            bool repeatFirstStep = false;
            do
            {
                if (loadBBbox.contains(currPt) == false) { break; }
                expPath.Add(currPt);
                var projectPt = currPt + deltaVector * currWay;
                if (loadBBbox.contains(projectPt) == false) { break; }

                // The flag is off only on the first pass, so only that step skips slicing.
                if (repeatFirstStep == false)
                {
                    repeatFirstStep = !repeatFirstStep;
                    currPt = projectPt;
                    prevWay = currWay;
                    continue;
                }

                var newSup = inPlane == true ? DBUtils.GeometryHelper.orthoProjectIntoPlane(depPlane, currWay).roundAndNormalize(rnd) : prevWay;
                if (newSup.IsZeroLength()) { break; }
                var midPlane = Plane.CreateByNormalAndOrigin(newSup, projectPt);
                var solidFace = GeomFunc.defineFaceAt(tSolid, midPlane);
                if (solidFace == null) { break; }

                var newPFace = new Sof_Face(solidFace);
                var newPt = getTargetCenterOfGravity(newPFace, projectPt);

                XYZ fSup;
                if (expPath.Count < 2) { fSup = ((newPt - currPt).roundAndNormalize(rnd)); }
                else
                {
                    fSup = ((newPt - expPath[expPath.Count - 2]) / (2 * deltaVector));
                    fSup = fSup.roundAndNormalize(rnd);
                }

                if (isFollowingDirection(fSup, currWay, 1.0471974464768425) == false) { break; }

                currPt += deltaVector * fSup;
                currWay = fSup;
                prevWay = currWay;

                if (expPath.Count > nSubSet * 10) { Common.showInfoMsg("too many points!", "Rebar Extrapolator", ""); break; }

            } while (true);

            return expPath;
        }

        /// <summary>
        /// Marches from the centroid of the cut at bPlane. Each step slices the solid perpendicular
        /// to the current direction and steers toward the centroid of the new cut, stopping when
        /// the path leaves the bounding box, the cut fails or the path turns too sharply.
        /// </summary>
        protected List<XYZ> getElementDevelopmentPath(Solid tSolid, Plane bPlane, bool inPlane = false, R3plane plane = R3plane.XY, double nSubSet = 100.0, int prec = 4)
        {
            var expPath = new List<XYZ>();

            var loadBBbox = tSolid.GetBoundingBox();
            var deltaVector = loadBBbox.halfwidth(true).GetLength() / nSubSet;

            var profileFace = GeomFunc.defineFaceAt(tSolid, bPlane);
            if (profileFace == null) { return null; }

            var targetPFace = new Sof_Face(profileFace);
            var currPt = getTargetCenterOfGravity(targetPFace, bPlane.Origin);
            var prevWay = bPlane.Normal.roundAndNormalize(prec);
            var currWay = prevWay;

            do
            {
                if (loadBBbox.contains(currPt) == false) { break; }
                expPath.Add(currPt);
                var projectPt = currPt + deltaVector * currWay;
                if (loadBBbox.contains(projectPt) == false) { break; }                

                Plane depPlane, indPlane;
                defineDependentPlanes(bPlane, out depPlane, out indPlane, plane);
                // With inPlane, the direction is projected into the dependent plane through the
                // origin, which removes its component along that plane's normal. A direction along
                // that normal projects to zero and ends the march.
                var newSup = inPlane == true ? DBUtils.GeometryHelper.orthoProjectIntoPlane(depPlane, currWay).roundAndNormalize(prec) : prevWay;
                if (newSup.IsZeroLength()) { break; }
                var midPlane = Plane.CreateByNormalAndOrigin(newSup, projectPt);
                var solidFace = GeomFunc.defineFaceAt(tSolid, midPlane);
                if (solidFace == null) { break; }

                var newPFace = new Sof_Face(solidFace);
                var newPt = getTargetCenterOfGravity(newPFace, projectPt);

                XYZ fSup;
                // With fewer than two points the step points straight to the new centroid. After
                // that it is a central difference from the point two back, over twice the step
                // length, then rounded and normalized.
                if (expPath.Count < 2) { fSup = ((newPt - currPt).roundAndNormalize(prec)); }
                else
                {
                    fSup = ((newPt - expPath[expPath.Count - 2]) / (2 * deltaVector));
                    fSup = fSup.roundAndNormalize(prec);
                }

                // Stops when the new direction is not close enough to the previous one per
                // isFollowingDirection.
                if (isFollowingDirection(fSup, prevWay, 1.0471974464768425) == false) { break; }

                currPt += deltaVector * fSup;
                prevWay = fSup;
                currWay = fSup;

                // Caps the path at ten times nSubSet points, 1000 for the default 100, and shows a
                // message when reached.
                if (expPath.Count > nSubSet * 10) { Common.showInfoMsg("too many points!", "Rebar Extrapolator", ""); break; }

            } while (true);

            return expPath;
        }
        
        /// <summary>
        /// Builds origin-centred planes used to project directions. XY gives a dependent normal
        /// along YVec and an independent one along XVec; YZ and any other value swap them.
        /// </summary>
        private void defineDependentPlanes(Plane bPlane, out Plane depPlane, out Plane indPlane, R3plane planeK = R3plane.XY)
        {
            switch (planeK)
            {
                case R3plane.XY:
                        {
                            depPlane = Plane.CreateByNormalAndOrigin(bPlane.YVec, XYZ.Zero);
                            indPlane = Plane.CreateByNormalAndOrigin(bPlane.XVec, XYZ.Zero);
                            break;
                        }
                case R3plane.YZ:
                        {
                            depPlane = Plane.CreateByNormalAndOrigin(bPlane.XVec, XYZ.Zero);
                            indPlane = Plane.CreateByNormalAndOrigin(bPlane.YVec, XYZ.Zero);
                            break;
                        }
                default:
                        {
                            depPlane = Plane.CreateByNormalAndOrigin(bPlane.XVec, XYZ.Zero);
                            indPlane = Plane.CreateByNormalAndOrigin(bPlane.YVec, XYZ.Zero);
                            break;
                        }
            }
        }

        /// <summary>
        /// Returns the point the march steers to. It is the whole-face centroid when the face has
        /// no holes or when each inner loop's first point lies in the outer region; otherwise it is
        /// the centroid of the first loop, outer loop first, that contains searchPt.
        /// </summary>
        private XYZ getTargetCenterOfGravity(Sof_Face tFace, XYZ searchPt)
        {
            if (tFace.InnerCurves.Any() == false || tFace.InnerCurves.All(loop => DBUtils.CurveGeometryHelper.isPointInPlanarRegion(loop.First().GetEndPoint(0), tFace.OuterCurves, null, c_tol))) { return tFace.calculateFaceCoG(); }

            List<Curve> tLoop = null;

            var allLoops = new List<List<Curve>>();
            allLoops.Add(tFace.OuterCurves);
            tFace.InnerCurves.ForEach(lp => allLoops.Add(lp));

            foreach (var loop in allLoops)
            {
                if (DBUtils.CurveGeometryHelper.isPointInPlanarRegion(searchPt, loop, null, c_tol) == true)
                {
                    tLoop = loop;
                    break;
                }
            }
            
            // When no loop contains searchPt, a warning is logged and the whole-face centroid is
            // used.
            if (tLoop == null)
            {
                BrareRio.Application.Instance.logWarning("Rebar Extrapolator: Not any face Loop found at target point");
                return tFace.calculateFaceCoG();
            }
            var tPolyLine = DBUtils.CurveGeometryHelper.toPolyline(tLoop);
            var coG = DBUtils.GeometryHelper.calculateCenterOfGravityOfPolygon(tPolyLine);
            return coG;
        }

        /// <summary>
        /// True when the angle between the vectors is at most π/2 minus tol. With the default
        /// tolerance the first test passes for angles up to about 0.5236 rad.
        /// </summary>
        protected static bool isFollowingDirection(XYZ v0, XYZ v1, double tol = 1.0471974464768425)
        {
            var ang = v0.AngleTo(v1);
            return (ang <= System.Math.PI / 2 - tol || ang >= 3 * System.Math.PI / 2 + tol);
        }

        /// <summary>
        /// Vectors are only transformed when m_Xform is not identity, which spares the call in the
        /// default case.
        /// </summary>
        protected virtual XYZ xFormRebarNormal(XYZ biNormal)
        {
            if (m_Xform.IsIdentity == false)
            {
                biNormal = m_Xform.OfVector(biNormal);
            }
            return biNormal;
        }

        protected virtual void do4Xform(Transform xForm)
        {
            m_Xform = xForm;
        }

        /// <summary>
        /// Turns definitions into Revit bars. Definitions with complex curves become DirectShape
        /// model curves and IRebar definitions are created in the host; neither kind is added to
        /// the returned list.
        /// </summary>
        protected List<Rebar> createRebarFromdefinitions(List<RevitRebar> barDefnitions)
        {
            List<Rebar> retVal = new List<Rebar>();
            foreach (var defBar in barDefnitions)
            {
                if (defBar.hasComplexCurves() == true)
                {
                    // here we have to call the reinforcement as DirectShape
                    GeomFunc.createModelCurvesAsDirectShape(defBar.getCurves(), m_revitDocument);
                }
                else
                {
                    Rebar bar;
                    if (defBar is RevitSingleIRebar)
                    {
                        IRebarElement irbElem = (defBar as RevitSingleIRebar).createIRebarInHost(null, null);
                        bar = null;
                    }
                    else { bar = defBar.createRebarInHost(m_host); }
                    if (bar != null)
                    {
                        // Hook orientations are re-applied after creation when the created bar
                        // differs from m_orient.
                        if (bar.GetHookOrientation(0) != m_orient[0]) { bar.SetHookOrientation(0, m_orient[0]); }
                        if (bar.GetHookOrientation(1) != m_orient[1]) { bar.SetHookOrientation(1, m_orient[1]); }

                        retVal.Add(bar);
                    }
                }
            }

            return retVal;
        }
        
        /// <summary>
        /// Only when includeGeneratingBars is true are the generating bars added to the container,
        /// and only those that are not free form.
        /// </summary>
        protected List<RebarContainer> createRebarContainerFromdefinitions(List<RevitRebar> barDefnitions, IGeoCurve dCurve = null, bool includeGeneratingBars = false, RebarDistributionRule rule = null)
        {
            var existent = new List<Rebar>();
            if (includeGeneratingBars == true)
            {
                if (m_rebar_0 != null && m_rebar_0.IsRebarFreeForm() != true) { existent.Add(m_rebar_0); }
                if (m_rebar_1 != null && m_rebar_1.IsRebarFreeForm() != true) { existent.Add(m_rebar_1); }
            }

            return ReinforcementHelper.createRebarContainer(m_host, barDefnitions, existent, dCurve, rule);
        }

        /// <summary>
        /// Fits each point row into curves, then breaks every curve into rebar-friendly segments,
        /// giving one curve list per row.
        /// </summary>
        protected List<List<Curve>> approximateAndSimplyfyCurves(List<List<XYZ>> longApproximation)
        {
            var approxCurves = GeomFunc.approximateCurves(longApproximation, c_tol, m_fittingOps.Try_InPlane, m_fittingOps.InPlane_Tol);

            var rebarCurves = new List<List<Curve>>();
            foreach (var tCurve in approxCurves)
            {
                var curSimpl = simplifyRebarCurve(tCurve);

                rebarCurves.Add(curSimpl);
            }

            return rebarCurves;
        }

        /// <summary>
        /// Lines and arcs pass through as they are; any other curve kind goes to toBasicCurves with
        /// the configured tolerance.
        /// </summary>
        protected List<Curve> simplifyRebarCurve(Curve tCurve)
        {
            var curSimpl = new List<Curve>();
            if (tCurve is Line || tCurve is Arc)
            {
                curSimpl.Add(tCurve);
            }
            else
            {
                var listRebarCurves = GeomFunc.toBasicCurves(new List<Curve> { tCurve }, m_fittingOps.Tol, m_fittingOps.IsRelative);
                curSimpl.AddRange(listRebarCurves);
            }
            return curSimpl;
        }

        virtual protected void completeRebarCurvesOrientation()
        {

        }

        /// <summary>
        /// Maps each transverse curve index to the longitudinal bars running through the matching
        /// curve of every profile. Indices that yield no curves or no bars are left out of the
        /// result.
        /// </summary>
        protected Dictionary<int, List<RevitRebar>> defineLongitudinalRebar(Dictionary<int, Curve> trnasCurves, IList<IList<Curve>> profSet, List<XYZ> normals, RebarDistributionRule layoutTrans, bool considerFillet=false)
        {
            var retVal = new Dictionary<int, List<RevitRebar>>();

            foreach (var tCurve in trnasCurves)
            {
                var extentCurves = extendTrnasverselyThroughProfiles(new Tuple<int, Curve>(tCurve.Key, tCurve.Value), profSet, normals, considerFillet, layoutTrans);

                if (extentCurves != null && extentCurves.Any())
                {
                    // return a list with RevitRebar with just one curve.
                    // adds the posibility to have a longitudinal bar with bend and dim definition
                    var rebarList = createRebarForCurves(extentCurves, layoutTrans, RebarStyle.Standard, 1);
                    if (rebarList.Any())
                    {
                        retVal[tCurve.Key] = rebarList;
                    }
                    
                }
            }

            return retVal;
        }

        /// <summary>
        /// Turns each curve chain into bar definitions. Chains longer than maxSegments become one
        /// IRebar; chains with arcs or non-coplanar curves become one bar per curve; the rest
        /// become a single bar.
        /// </summary>
        protected List<RevitRebar> createRebarForCurves(List<List<Curve>> curves, RebarDistributionRule layoutTrans, RebarStyle style = RebarStyle.Standard, int maxSegments = 1)
        {
            var retBars = new List<RevitRebar>();

            var barDiameter = layoutTrans.BarType.BarDiameter;
            var barQty = 1;
            var barSpcing = layoutTrans.Spacing;

            foreach (var cLoop in curves)
            {
                var barNormal = ReinforcementHelper.assignBarNormal(cLoop);
                var lnStrng = Line.CreateBound(XYZ.Zero, barNormal);

                if (cLoop.Count > maxSegments)
                {
                    RevitSingleIRebar iBar = new RevitSingleIRebar(m_revitDocument, m_host, layoutTrans.BarType, cLoop, lnStrng, barNormal, barDiameter, barQty, barSpcing, style, m_fittingOps.IncludeFillet);
                    retBars.Add(iBar);
                    continue;
                }
                var containsArc = cLoop.Any(cu => cu is Arc);
                // Despite its name this holds the coplanarity result, so false means the curves
                // are not coplanar.
                var anyNoPlanar = GeomFunc.areCurvesCoplanar(cLoop);
                if (containsArc || anyNoPlanar == false)
                {
                    foreach (var curve in cLoop)
                    {
                        if (curve is Arc || curve is Line)
                        {
                            barNormal = ReinforcementHelper.assignBarNormal(curve);
                            lnStrng = Line.CreateBound(XYZ.Zero, barNormal);
                        }
                        RevitRebar tmpBar = new RevitRebar(m_revitDocument, m_host, m_shape, layoutTrans.BarType, new List<Curve> { curve }, lnStrng, barNormal, barDiameter, barQty, m_layoutRule, barSpcing, style);
                        retBars.Add(tmpBar);
                    }
                    continue;
                }

                var curveSet = cLoop;
                var anyNonLine = cLoop.Any(cu => cu as Line == null);
                if (anyNonLine == false)
                {
                    // All-line chains that are collinear merge into one line from the first start
                    // point to the last end point.
                    var mergeLines = GeomFunc.areCollinear(cLoop.Select(cu => cu as Line));
                    if (mergeLines == true)
                    {
                        curveSet = new List<Curve> { Line.CreateBound(cLoop.First().GetEndPoint(0), cLoop.Last().GetEndPoint(1)) };
                    }
                }

                // it fits in one bar
                RevitRebar bar = new RevitRebar(m_revitDocument, m_host, m_shape, layoutTrans.BarType, curveSet, lnStrng, barNormal, barDiameter, barQty, m_layoutRule, barSpcing, style);
                retBars.Add(bar);
            }
            return retBars;
        }

        /// <summary>
        /// Builds longitudinal curves through the curve at index tCv.Item1 of every profile. It
        /// returns null unless each profile has such a curve.
        /// </summary>
        private List<List<Curve>> extendTrnasverselyThroughProfiles(Tuple<int, Curve> tCv, IList<IList<Curve>> profSet, List<XYZ> normals, bool considerFillet, RebarDistributionRule layoutTrans)
        {
            var crtCurves = getRelatedCurvesFromProfiles(tCv.Item1, profSet);
            if (crtCurves.Any() == false || crtCurves.Count != profSet.Count) { return null; }

            // transverse specific set-up
            var layout = toFixNumber(layoutTrans, tCv.Item2);
            var allPts = subdivideCurves(layout, crtCurves);

            if (considerFillet)
            {
                allPts = matchPoints2filletArc(allPts, tCv, crtCurves, profSet, normals);
            }

            // After transposing, row k holds the k-th point of every profile, which is the path of
            // one longitudinal bar.
            var transPts = allPts.Transpose();  // transpose to group by vertical
            if (transPts.Count >= 2)
            {
                // First and last rows are dropped according to the rule, but only when at least
                // two rows exist.
                if (layoutTrans.IncludeLast == false) { transPts.RemoveAt(transPts.Count - 1); }
                if (layoutTrans.IncludeFirst == false) { transPts.RemoveAt(0); }
            }

            var curves = approximateAndSimplyfyCurves(transPts); // since longitudinal bars follows the profile

            return curves;
        }

        /// <summary>
        /// Moves the end points of a line segment onto the bend arcs it shares with its
        /// neighbouring lines, keeping the inner points. It returns the input when the segment is
        /// not a line, has fewer than two points or has no neighbours.
        /// </summary>
        private List<XYZ> matchPoints2filletArc(List<XYZ> ptsInCurve, Curve current, Curve prev = null, Curve next = null)
        {
            // cannot match
            if (ptsInCurve.Count < 2 || current as Line == null || (prev == null && next == null)) { return ptsInCurve; }
            var bgPt = ptsInCurve.First();
            var edPt = ptsInCurve.Last();

            if (prev != null && prev as Line != null)
            {
                bgPt = mathcPoint2filletArc(bgPt, prev as Line, current as Line);
            }
            if (next != null && next as Line != null)
            {
                edPt = mathcPoint2filletArc(edPt, current as Line, next as Line);
            }

            List<XYZ> retPts = new List<XYZ>();
            retPts.Add(bgPt);
            if (ptsInCurve.Count > 2)
            {
                retPts.AddRange(ptsInCurve.Skip(1).Take(ptsInCurve.Count - 2));
            }
            retPts.Add(edPt);
            return retPts;
        }

        private XYZ mathcPoint2filletArc(XYZ pt, Line ln0, Line ln1)
        {
            // Bend radius is half of (stirrup bend diameter minus bar diameter). For 0.2 and 0.04
            // that gives 0.08.
            var fArc = GeomFunc.roundIntersection(ln0, ln1, (m_layout.BarType.StirrupTieBendDiameter - m_layout.BarType.BarDiameter) * 0.5);
            if (fArc == null) { return pt; }

            var arc = fArc.FirstOrDefault(cv => cv is Arc) as Arc;
            // Probe line from the point toward the arc centre. The result is the first point where
            // it meets the arc.
            var mln = Line.CreateUnbound(pt, (arc.Center - pt).Normalize());
            IntersectionResultArray results;
            var res = mln.Intersect(arc, out results);
            // The original point is kept when the probe line misses the arc.
            if (res != SetComparisonResult.Overlap) { return pt; }

            return results[0].XYZPoint;
        }

        /// <summary>
        /// Samples each curve by the layout, at most 100 points per curve.
        /// </summary>
        protected List<List<XYZ>> subdivideCurves(RebarDistributionRule layout, List<Curve> curves)
        {
            var retVal = new List<List<XYZ>>();

            foreach (var cvs in curves)
            {
                retVal.Add(ReinforcementHelper.getCurvePoints(cvs, layout, c_tol, 100));
            }

            return retVal;
        }

        /// <summary>
        /// Rewrites a non-fixed-number rule as a fixed number taken from sampling tCurve. Fixed
        /// distance with 12 sample points gives max(12 − 2, 2) = 10 items; spacing is the distance
        /// between the first two samples, or 0 with fewer than two.
        /// </summary>
        private RebarDistributionRule toFixNumber(RebarDistributionRule layout, Curve tCurve)
        {
            if (layout.LayoutRule == SpacingRuleLayout.FixedNumber) { return layout; }

            var ptPath = ReinforcementHelper.getCurvePoints(tCurve, layout, c_tol, 1000);

            var nlayout = new RebarDistributionRule();
            nlayout.LayoutRule = SpacingRuleLayout.FixedNumber;
            nlayout.NumberOfItems = layout.LayoutRule == SpacingRuleLayout.FixedDistance ? System.Math.Max(ptPath.Count - 2, 2) : ptPath.Count;
            nlayout.Rotation = 0.0;
            nlayout.Spacing = ptPath.Count >= 2 ? ptPath[0].DistanceTo(ptPath[1]) : 0.0;
            nlayout.BarType = layout.BarType;
            return nlayout;
        }

        /// <summary>
        /// Profiles too short for the index are skipped, so the result may be shorter than profSet;
        /// the caller treats that as failure.
        /// </summary>
        private List<Curve> getRelatedCurvesFromProfiles(int tCv, IList<IList<Curve>> profSet)
        {
            var crvs = profSet.Select(it => { if (tCv >= it.Count) { return null; } return it[tCv]; }).Where(it => (it != null));
            return crvs.ToList();
        }

        /// <summary>
        /// For an index before the first curve or past m_curves_0's count, hook-direction lines
        /// stand in when that end has a hook. Otherwise it returns one entry per profile, null
        /// where the index is out of range, keeping the list aligned.
        /// </summary>
        private List<Curve> getRelatedCurvesOrDefault(int tCv, IList<IList<Curve>> profSet, List<XYZ> normals)
        {
            var collStrng = default(List<Curve>);
            if (tCv < 0 && m_hook[0] != null)   // so hooks are defined
            {
                collStrng = computeHookOrientationCurves(0, profSet, normals);
            }
            else if (tCv >= m_curves_0.Count && m_hook[1] != null)   // so hooks are defined
            {
                collStrng = computeHookOrientationCurves(1, profSet, normals);
            }
            else
            {
                collStrng = profSet.Select(it => { if (tCv < 0 || tCv >= it.Count) { return null; } return it[tCv]; }).ToList();
            }
            return collStrng;
        }

        /// <summary>
        /// Fillet-matches each profile's point list using its neighbouring curves. A list whose
        /// count changes keeps its original points.
        /// </summary>
        private List<List<XYZ> > matchPoints2filletArc(List<List<XYZ>> ptsInCurves, Tuple<int, Curve> tCv, List<Curve> currentCvs, IList<IList<Curve>> profSet, List<XYZ> normals)
        {
            var retVal = new List<List<XYZ>>();
            
            var prvCvs = getRelatedCurvesOrDefault(tCv.Item1 - 1, profSet, normals);
            var nxtCvs = getRelatedCurvesOrDefault(tCv.Item1 + 1, profSet, normals);
                        
            var asmbl = currentCvs.Zip(prvCvs.Zip(nxtCvs, (p, n) => new { p, n }), (c, x) => new { c, n = x.n, p = x.p });
            var pointsWithCurves = ptsInCurves.Zip(asmbl, (pts, cvs) => new { pts, c = cvs.c, p = cvs.p, n = cvs.n });

            foreach (var it in pointsWithCurves)
            {
                var filletPts = matchPoints2filletArc(it.pts, it.c, it.p, it.n);
                if (filletPts != null && filletPts.Count == it.pts.Count) { retVal.Add(filletPts); }
                else { retVal.Add(it.pts); }
            }
            
            return retVal;
        }

        /// <summary>
        /// For each profile, builds a line from the chosen end that turns the end tangent by a
        /// quarter turn about the profile normal (positive for Left). Its length equals the end
        /// curve's length.
        /// </summary>
        private List<Curve> computeHookOrientationCurves(int idx, IList<IList<Curve>> profSet, List<XYZ> normals)
        {
            var returnCurve = new List<Curve>();
            foreach (var it in profSet.Zip(normals, (set, n) => new {set, n}))
            {
                var deltaAngle = (m_orient[idx] == RebarHookOrientation.Left ? 1 : -1) * (System.Math.PI / 2);
                var trnsfrm = Transform.CreateRotation(it.n, deltaAngle);
                Curve cvStrng = (idx == 0.0 ? it.set.First() : it.set.Last());
                var tr = cvStrng.ComputeDerivatives(idx == 0.0 ? 0.0 : 1.0, true);
                var baseDir = tr.BasisX.Normalize();
                var newDir = trnsfrm.OfVector(baseDir);
                Line lnString = Line.CreateBound(cvStrng.GetEndPoint(idx), cvStrng.GetEndPoint(idx) + newDir * cvStrng.Length);
                returnCurve.Add(lnString);
            }
            return returnCurve;
        }

        /// <summary>
        /// Normalized frame of the face at uv, defaulting to the face's mid point.
        /// </summary>
        protected Transform defineCoordinateSystem(Sof_Face tFace, UV pt = null)
        {
            var uv = pt ?? tFace.getPointUVonFace(0.5);
            var tr = tFace.ComputeDerivatives(uv);
            return tr.normalize();
        }

        /// <summary>
        /// Runs preprocess first when needed and returns null if preprocess fails.
        /// </summary>
        public PolyCurve approximateDevelopmentCurve(bool project2Plane = false)
        {
            if (!m_isPreprocessed)
            {
                if (!preprocess()) { return null; }
            }

            return computeDevelopmentCurve(project2Plane);
        }

        /// <summary>
        /// Seeds the trace at the centroid of the first bar's polyline (or its first curve's
        /// midpoint for two points or fewer), with the bar normal turned to point into the host.
        /// </summary>
        protected PolyCurve computeDevelopmentCurve(bool project2Plane = false)
        {
            var tSolid = getHostSolid(m_host, m_curves_0.First().GetEndPoint(0));
            if (tSolid == null) { return null; }

            // define axis direction
            var pts = DBUtils.CurveGeometryHelper.toPolyline(m_curves_0);
            var denPt = pts.Count > 2 ? DBUtils.GeometryHelper.calculateCenterOfGravityOfPolygon(pts) : m_curves_0.First().Evaluate(0.5, true);
            var tir = new IRebarElement(m_rebar_0);
            var nRecal = orientNormal2Solid(denPt, tir.Normal, tSolid, 3);   
            var nPlane = Plane.CreateByNormalAndOrigin(nRecal.roundAndNormalize(8), denPt);
            var elemCv = getElementDevelopmentCurve(tSolid, nPlane, project2Plane, nSubSet: 100.0, prec: 6);

            return elemCv;
        }

        /// <summary>
        /// Flips the normal so it points into the host. A box in the normal's own frame encloses
        /// the tessellated edges, and points p0 ± normal·i, for i from 1 to iterations, are tested
        /// against it.
        /// </summary>
        static protected XYZ orientNormal2Solid(XYZ p0, XYZ normal, Solid geoHost, int iterations = 3)
        {
            var refPt = p0 + normal;
            var coorSys = GeomFunc.createOrthoNormalSystem(normal);
            var testBox = new BoundingBoxXYZ();
            
            var slPts = new List<XYZ>();
            foreach (var edge in geoHost.Edges)
            {
                slPts.AddRange((edge as Edge).Tessellate());
            }
            testBox.Max = coorSys.Inverse.OfPoint(slPts.First());
            testBox.Min = testBox.Max;
            testBox.Transform = coorSys;
            foreach (var pn in slPts.Skip(1))
            {
                GeometryExtensions.insert(testBox, pn, false);
            }

            var insideAlong = testBox.contains(refPt) == true;
            // When this flag is set, test points must also lie inside the solid, not just inside
            // the box.
            var isHollow = !GeomFunc.isHollowSolid(geoHost) && geoHost.contains(geoHost.ComputeCentroid()) == false;
            for (var i = 1; i <= iterations; i++)
            {
                refPt = p0 + normal * i;
                insideAlong = testBox.contains(refPt) == true && (isHollow == true ? geoHost.contains(refPt) : true);
                var refPt2 = p0 - normal * i;
                var insideAgainst = testBox.contains(refPt2) == true && (isHollow == true ? geoHost.contains(refPt2) : true);
                // Stops at the first step where either side leaves the box. The last along-normal
                // result then decides: for example, an outside point at i = 1 returns −normal.
                if (insideAgainst == false || insideAlong == false) { break; }
            }
            return insideAlong == true ? normal : -normal;
        }


        /// <summary>
        /// Rotates the curves about cg so that normal lines up with axis, or with its opposite when
        /// the two do not share a sense. matchxForm is the inverse rotation about the world origin.
        /// </summary>
        protected IList<Curve> orientCurvesTo(IList<Curve> curves, XYZ normal, XYZ cg, XYZ axis, out Transform matchxForm)
        {
            XYZ strgPt = axis;
            var ctPt = normal.CrossProduct(strgPt).Normalize();
            var dtAngle = GeomFunc.hasSameSense(normal, strgPt, 1e-11) ? normal.AngleOnPlaneTo(strgPt, ctPt) : normal.AngleOnPlaneTo(strgPt, ctPt) - System.Math.PI;
            var newXform = Transform.CreateRotationAtPoint(ctPt, dtAngle, cg);
            var rebarSpec = curves.Select(cv => cv.CreateTransformed(newXform)).ToList();
            matchxForm = Transform.CreateRotation(ctPt, -dtAngle);
            return rebarSpec;
        }

        /// <summary>
        /// Same rotation when the inverse transform is not needed.
        /// </summary>
        protected IList<Curve> orientCurvesTo(IList<Curve> curves, XYZ normal, XYZ cg, XYZ axis)
        {
            Transform newXform;
            return orientCurvesTo(curves, normal, cg, axis, out newXform);
        }
    }
}
