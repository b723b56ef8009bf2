/*
 * Builds a railing inside an adaptive-component family from a host curve, either as panels placed
 * one by one between pairs of points or as one panel repeated along a divided path. The
 * constructor prepares the curve (direction and indent), defineLocation turns cross sections or a
 * spacing rule into two-point locations, and placeAdaptiveComponent places them, optionally adding
 * an end post at the final point. Each location carries two points, so consecutive panels share a
 * joint: the end of one is the start of the next. After placement, processModel can rehost every
 * placement point onto faces next to the supplied placement edges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Analysis;
using BrareRio.Revit;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.Utils;
using BrareRio.DBUtils;

using Math = BrareRio.Utils.Math;
using Units = BrareRio.Utils.Units;


namespace BrareRio.Revit.Infra {
    using DB = Autodesk.Revit.DB;
    public class Railing : AdaptiveComponentOnCurve<Railing.RailingLocation> {
        /// <summary>
        /// Half a metre converted to feet, Revit's internal length unit (about 1.64 ft); it is
        /// passed to the location simplification before the repeater host path is built.
        /// </summary>
        protected static readonly double s_minPointDistance = Units.m2ft(0.5);

        /// <summary>
        /// Pairs a panel's start location (the inherited fields, index 0) with its end location
        /// (Other, index 1), which matches the two placement points given to the base class.
        /// </summary>
        public class RailingLocation: AdaptiveComponentLocation {
            /// <summary>
            /// Null when built by the two-argument constructor with a null end; callers must set
            /// index 1 before calling Pt(1), Xform(1) or Parameter(1), which read through it.
            /// </summary>
            AdaptiveComponentLocation Other;
            public RailingLocation() {
                Other = new AdaptiveComponentLocation();
            }
            /// <summary>
            /// Copies a's values into this instance, so later changes to a are not seen here. It
            /// keeps b as given, so b stays shared with the caller.
            /// </summary>
            public RailingLocation(AdaptiveComponentLocation a, AdaptiveComponentLocation b) {
                base.Parameter = a.Parameter;
                base.Pt = a.Pt;
                base.Xform = a.Xform; 
                //
                Other = b;
            }
            /// <summary>
            /// Index 0 returns this object itself, not a copy. Any index other than 0 or 1 returns
            /// null.
            /// </summary>
            public AdaptiveComponentLocation this[int index] {
                get {
                    switch (index) {
                        case 0: {
                                return this;
                            }
                        case 1: {
                                return Other;
                            }
                        default: {
                                return null;
                            }
                    }
                }
                // Setting index 0 copies the three values into the base fields. Index 1 replaces
                // the end reference, and any other index is silently ignored.
                set {
                    switch (index) {
                        case 0: {
                                base.Parameter = value.Parameter;
                                base.Pt = value.Pt;
                                base.Xform = value.Xform;
                                break;
                            }
                        case 1: {
                                Other = value;
                                break;
                            }
                    }
                }
            }
            /// <summary>
            /// Out-of-range indices return null for Xform and Pt and -1 for Parameter, so callers
            /// must check for these results instead of relying on an exception.
            /// </summary>
            public DB.Transform Xform(int idx) {
                switch (idx) {
                    case 0: {
                            return base.Xform;
                        }
                    case 1: {
                            return Other.Xform;
                        }
                    default: {
                            return null;
                        }
                }
            }

            public DB.XYZ Pt(int idx) {
                switch (idx) {
                    case 0: {
                            return base.Pt;
                        }
                    case 1: {
                            return Other.Pt;
                        }
                    default: {
                            return null;
                        }
                }
            }
            public double Parameter(int idx) {
                switch (idx) {
                    case 0: {
                            return base.Parameter;
                        }
                    case 1: {
                            return Other.Parameter;
                        }
                    default: {
                            return -1;
                        }
                }
            }
        };

        /// <summary>
        /// Number of adaptive placement points per panel (start and end); this is the count given
        /// to the base class and checked against each created instance.
        /// </summary>
        private const int c_nPoints = 2;

        /// <summary>
        /// Supplies the spacing layout, item count, distance and justification, both for points
        /// along the curve and for the repeater's divided path.
        /// </summary>
        private DistributionRule m_dRule;
        /// <summary>
        /// Sideways distance of the railing from the curve or cross-section intersection; a value
        /// within c_tol of zero means no shift.
        /// </summary>
        private double m_offset;
        /// <summary>
        /// Trim distance at both curve ends. Without the repeater it shortens the curve in the
        /// constructor; with it, it becomes the divided path's begin and end indent.
        /// </summary>
        private double m_indent;
        private bool m_useRepeter;
        /// <summary>
        /// When true, every created reference point becomes a shape handle, and processModel will
        /// rehost placement points onto faces.
        /// </summary>
        private bool m_shapeHandle;
        /// <summary>
        /// Edges whose neighbouring faces are the rehosting candidates in processModel; null turns
        /// rehosting off.
        /// </summary>
        private List<PlacementEdge> m_edgs;

        public Railing(IGeoCurve curve, List<PlacementEdge> edgs, Tuple<string, string> panel, Tuple<string, string> endPost, List<AxisSection> sections,
            DistributionRule rule, double offset, double indent, bool repeater, bool hostReference)
          : base(curve, panel, sections, c_nPoints, endPost) {
            m_dRule = rule;
            m_offset = offset;
            m_indent = indent;
            m_useRepeter = repeater;
            m_edgs = edgs;
            m_shapeHandle = hostReference;

            // For Left justification the curve is reversed; createComponentHost later turns Left
            // into Right on the divided path, so the two steps belong together.
            if (m_dRule.JustificationRule == DB.SpacingRuleJustification.Left) {
                m_curve = m_curve.createReversed();
            }

            // Only without the repeater is the curve trimmed here. Example: length 10 ft and
            // indent 1 ft keep the part from the parameter at distance 1 ft to the one at 9 ft. A
            // null result from createBound keeps the untrimmed curve.
            if (!m_useRepeter &&
                !Math.isEqual(m_indent, 0.0, c_tol)) {
                var cv = m_curve.createBound(GeomFunc.getParameterAtDistance(m_curve, m_indent, 0, 1.0, c_tol),
                                             GeomFunc.getParameterAtDistance(m_curve, m_curve.length() - m_indent, 0, 1.0, c_tol));
                //
                m_curve = cv ?? m_curve;
            }
        }

        /// <summary>
        /// Finds one point per cross section, then either pairs neighbouring sections or falls back
        /// to points spread along the curve.
        /// </summary>
        protected override List<RailingLocation> defineLocation(List<AxisSection> sections) {
            var locs = new List<Tuple<double, DB.XYZ, AxisSection>>();
            foreach (var cs in sections) {
                var xyz = defineLocationPoint(cs);
                if (xyz == null) {
                    continue;
                }
                locs.Add(Tuple.Create<double, DB.XYZ, AxisSection>(xyz.Item1, xyz.Item2, cs));
            }

            var res = new List<RailingLocation>();
            // Section pairing is used only with the repeater, when every section produced a point
            // and there are at least two. Otherwise, even one missing section switches to the
            // curve-based points.
            if (!m_useRepeter ||
                sections.Count != locs.Count ||
                locs.Count < 2) {
                res = defineLocationsOnCuve();
            }
            else {
                // Consecutive sections form panels: 4 sections give locations 0-1, 1-2 and 2-3, so
                // 3 panels.
                for (int i = 0; i < locs.Count - 1; ++i) {
                    var loc = defineLocation(locs[i], locs[i + 1]);
                    if (loc == null) {
                        continue;
                    }
                    res.Add(loc);
                }
            }
            return res;
        }

        /// <summary>
        /// Spreads points along m_curve with the distribution rule and links each point to the next
        /// one, giving one location per gap.
        /// </summary>
        private List<RailingLocation> defineLocationsOnCuve() {
            //
            var res = new List<RailingLocation>();
            // Points that cannot be projected back onto the curve are skipped below, so the result
            // may have fewer panels than the rule asked for.
            var locs = GeomFunc.getCurvePoints(m_curve, m_dRule, c_tol, 100);
            foreach (var xyz in locs) {
                double par;
                if (m_curve.project(xyz, out par)) {
                    //
                    var xform = m_curve.computeDerivatives(par);
                    // Builds an orthonormal frame from the curve tangent alone; its BasisY gives
                    // the direction of the sideways offset applied next.
                    xform = GeomFunc.createOrthoNormalAxisBasis(xform.BasisX);
                    //
                    var pt = Math.isEqual(m_offset, 0.0, c_tol) ? xyz : xyz + xform.BasisY * m_offset;
                    // The end is left null here and set in the loop below from the following
                    // point.
                    var location = new RailingLocation(new AdaptiveComponentLocation { Parameter = par, Pt = pt, Xform = xform }, null);
                    res.Add(location);
                }
            }
            // Each location's end becomes a copy of its successor's start. Example: 5 points give
            // 4 panels, from point 0 to 1 up to point 3 to 4.
            for (int i = 0; i < res.Count - 1; ++i) {
                res[i][1] = new AdaptiveComponentLocation { Parameter = res[i + 1].Parameter(0), Pt = res[i + 1].Pt(0), Xform = res[i + 1].Xform(0) };
            }
            // Removes the last point, which has no successor and has already become the previous
            // panel's end. With no points at all, the empty list is returned.
            if (res.Count > 0) {
                res.RemoveAt(res.Count - 1);
            }
            return res;
        }

        /// <summary>
        /// Returns the parameter on m_curve where the section is crossed and the point to use
        /// there, or null when the section cannot be used.
        /// </summary>
        private Tuple<double, DB.XYZ> defineLocationPoint(AxisSection cs) {
            //  Intersect...
            var data = cs.Boundary.Curves.
                   Select(it => new { cv = it, loc = m_curve.intersect(it) }).
                   Where(it => it.loc.Any()).
                   ToList();
            //
            if (data.Count < 2) {   //      The cross section should be intersected by two elements. Otherweise there is nothing to connect - pass!
                return null;
            }
            //

            var crv0 = new { cv = data[0].cv, loc = data[0].loc.First() };
            // Only the first intersection of each of the first two crossed boundary curves is
            // used; further curves and intersections are ignored.
            var crv1 = new { cv = data[1].cv, loc = data[1].loc.First() };
            if (!Math.isEqual(crv0.loc.Item1, crv1.loc.Item1, c_tol)) { //    The cross section should be intersected in the cord at same location! Otherweise there is nothing to connect - pass!
                return null;
            }

            // Each intersection point is projected back onto its own boundary curve to get a
            // parameter for the tangent computed below.
            var rst0 = crv0.cv.Project(crv0.loc.Item2);
            if (rst0 == null) {
                return null;
            }
            var rst1 = crv1.cv.Project(crv1.loc.Item2);
            if (rst1 == null) {
                return null;
            }

            //  Get the hold directions of both element ends in cross section
            var dir0 = cs.Xform.Inverse.OfVector(crv0.cv.ComputeDerivatives(rst0.Parameter, false).BasisX).Normalize();
            var dir1 = cs.Xform.Inverse.OfVector(crv1.cv.ComputeDerivatives(rst1.Parameter, false).BasisX).Normalize();
            //  Get end points that cords refer
            var fi0 = crv0.cv.GetEndPoint(0).IsEqual(crv0.loc.Item2, c_tol) ? 0 : 1;
            var fi1 = crv1.cv.GetEndPoint(0).IsEqual(crv1.loc.Item2, c_tol) ? 0 : 1;

            //
            var pt1 = crv0.loc.Item2;
            // With no offset the intersection point itself is the location, and the direction
            // checks below are not needed.
            if (Math.isEqual(m_offset, 0, c_tol)) {
                return Tuple.Create<double, DB.XYZ>(crv0.loc.Item1, pt1);
            }

            // Chooses the boundary curve whose far end sets the offset direction. If the tangents
            // differ and exactly one has the same orientation as local Y, that curve wins.
            // Otherwise the longer curve wins, and on equal lengths the second one.
            DB.XYZ pt2;
            // Both ends at the cross section build a V
            bool samePos = GeomFunc.hasSameOrientation(dir0, dir1, 1e-11);
            //  Elements hold orietnation of z (UP) and the other in -z (DOWN) direction
            if (!samePos && GeomFunc.hasSameOrientation(dir0, DB.XYZ.BasisY, 1e-11) && !GeomFunc.hasSameOrientation(dir1, DB.XYZ.BasisY, 1e-11)) {
                pt2 = crv0.cv.GetEndPoint(fi0 == 0 ? 1 : 0);
            }
            else if (!samePos && GeomFunc.hasSameOrientation(dir1, DB.XYZ.BasisY, 1e-11) && !GeomFunc.hasSameOrientation(dir0, DB.XYZ.BasisY, 1e-11)) {
                pt2 = crv1.cv.GetEndPoint(fi1 == 0 ? 1 : 0);
            }
            else if (crv0.cv.ApproximateLength > crv1.cv.ApproximateLength) { //     Longer - wins :-). Take the other end as pillar reference.                   
                pt2 = crv0.cv.GetEndPoint(fi0 == 0 ? 1 : 0);
            }
            else {
                pt2 = crv1.cv.GetEndPoint(fi1 == 0 ? 1 : 0);
            }

            // Assign the same offset for both cords side
            pt2 = (pt2 - pt1).Normalize() * m_offset + pt1;
            // The point lies m_offset from the intersection toward the chosen far end. Example:
            // intersection (0,0,0), far end (0,0,2) and offset 0.3 give (0,0,0.3).
            return Tuple.Create<double, DB.XYZ>(crv0.loc.Item1, pt2);
        }

        /// <summary>
        /// Uses each section's own transform as the frame of the matching end, so the panel ends
        /// follow the section orientation rather than the curve tangent.
        /// </summary>
        private RailingLocation defineLocation(Tuple<double, DB.XYZ, AxisSection> cs0, Tuple<double, DB.XYZ, AxisSection> cs1) {
            RailingLocation loc = new RailingLocation(
                new AdaptiveComponentLocation { Parameter = cs0.Item1, Pt = cs0.Item2, Xform = cs0.Item3.Xform },
                new AdaptiveComponentLocation { Parameter = cs1.Item1, Pt = cs1.Item2, Xform = cs1.Item3.Xform });
            return loc;
        }

        /// <summary>
        /// Sets the family category to stair railings before placing anything, then picks the
        /// repeater or the per-location placement according to the constructor flag.
        /// </summary>
        protected override List<DB.FamilyInstance> placeAdaptiveComponent(DB.Document fDoc, DB.FamilySymbol symbol,
            List<RailingLocation> locations, DB.FamilySymbol endPost = null) {
            fDoc.OwnerFamily.FamilyCategoryId = new DB.ElementId(DB.BuiltInCategory.OST_StairsRailing);
            if (m_useRepeter) {
                return placeAdaptiveComponentByRepeater(fDoc, symbol, locations, endPost);
            }
            return placeAdaptiveComponentByLocations(fDoc, symbol, locations, endPost);
        }

        /// <summary>
        /// Builds a reference curve with a divided path, places one panel on the path's first nodes
        /// and repeats it. Returns null if either step fails.
        /// </summary>
        private List<DB.FamilyInstance> placeAdaptiveComponentByRepeater(DB.Document fDoc, DB.FamilySymbol symbol, List<RailingLocation> locations, DB.FamilySymbol endPost) {
            var host = createComponentHost(fDoc, locations);
            if (host == null) {
                return null;
            }

            var rst = createComponentInPath(fDoc, symbol, host.Item2, host.Item1, endPost);
            if (rst == null) {
                return null;
            }

            //  Clean up 
            host.Item2.DisplayNodes = false;
            // Node markers, numbers and reference curves of the divided path are hidden after
            // placement.
            host.Item2.DisplayNodeNumbers = false;
            host.Item2.DisplayReferenceCurves = false;
            //
            return rst.Item1;
        }

        /// <summary>
        /// Places one panel on the first two divided-path nodes in curve order, repeats it along
        /// the path and optionally puts an end post on the last node. Returns the placed instances
        /// and the first repeater.
        /// </summary>
        private Tuple<List<DB.FamilyInstance>, DB.ComponentRepeater> createComponentInPath(DB.Document fDoc, DB.FamilySymbol symbol, DB.DividedPath dPath, DB.CurveByPoints cv, DB.FamilySymbol endPost) {
            //
            var item = DB.AdaptiveComponentInstanceUtils.CreateAdaptiveComponentInstance(fDoc, symbol);
            if (item == null) {
                return null;
            }
            // Sets the built-in visibility parameter to 1 when it exists and is writable.
            var parAdaptive = item.get_Parameter(DB.BuiltInParameter.IS_VISIBLE_PARAM);
            if (parAdaptive != null && !parAdaptive.IsReadOnly) {
                parAdaptive.Set(1);
            }

            // An instance with fewer placement points than a panel needs is deleted at once, so no
            // half-placed instance is left behind.
            var rpIds = DB.AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds(item);
            if (rpIds == null || rpIds.Count < m_nPoints) {
                fDoc.Delete(item.Id);
                return null;
            }

            // Fine detail and computed references are requested because every node Reference is
            // needed below to attach the placement points.
            var pts = new List<DB.Point>();
            var geomOptions = new DB.Options {
                ComputeReferences = true,
                DetailLevel = DB.ViewDetailLevel.Fine,
                IncludeNonVisibleObjects = false
            };
            // The path geometry is cast to Point in the foreach, so each node's Coord and
            // Reference can be used directly.
            foreach (DB.Point g in dPath.get_Geometry(geomOptions)) {
                if (g == null) {
                    continue;
                }
                pts.Add(g);
            }

            if (!pts.Any()) {
                return null;
            }

            // The nodes are projected onto the host curve and sorted by parameter; nodes that do
            // not project are dropped, so the geometry order of the path never matters.
            var hostCv = RvtCurve.create(cv.GeometryCurve);
            var p = pts.Select(it => {
                double par;
                if (!hostCv.project(it.Coord, out par)) {
                    return null;
                }
                return new { p = par, pt = it };
            }).Where(it => it != null).ToList();

            if (!p.Any()) {
                return null;
            }

            //  now order by parameter!
            var orderedPts = p.OrderBy(it => it.p).Select(it => it.pt).ToList();
            // At least two ordered nodes are needed: placement point i is tied to node i.
            if (orderedPts.Count < m_nPoints) {
                return null;
            }

            // Each placement point is moved to its node and then constrained to the node
            // reference, so it follows the path when the path changes.
            for (int i = 0; i < m_nPoints; ++i) {
                DB.ElementId rpId = rpIds[i];
                DB.ReferencePoint rp = fDoc.getElement<DB.ReferencePoint>(rpId);
                if (rp == null) {
                    continue;
                }

                rp.Position = orderedPts[i].Coord;

                DB.PointRelativeToPoint constraint = fDoc.Application.Create.NewPointRelativeToPoint(orderedPts[i].Reference);
                rp.SetPointElementReference(constraint);
            }

            //  Can not be repeated automatically.
            if (!DB.ComponentRepeater.CanElementBeRepeated(fDoc, item.Id)) {
                return null;
            }
            //
            var repeater = DB.ComponentRepeater.RepeatElements(fDoc, new List<DB.ElementId> { item.Id });
            // Shared result for the early returns below: when the end post cannot be placed, only
            // the panel instance is returned, with the repeater still created.
            Func<Tuple<List<DB.FamilyInstance>, DB.ComponentRepeater>> onReturn = () => {
                return Tuple.Create(new List<DB.FamilyInstance> { item }, repeater.FirstOrDefault());
            };

            // The end post uses only its first placement point, tied to the last node in parameter
            // order.
            if (endPost == null) {
                return onReturn();
            }

            var iPost = DB.AdaptiveComponentInstanceUtils.CreateAdaptiveComponentInstance(fDoc, endPost);
            if (iPost == null) {
                return onReturn();
            }

            // An end-post instance with no placement points is deleted, and the panel result is
            // still returned.
            rpIds = DB.AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds(iPost);
            if (rpIds == null || rpIds.Count < 1) {
                fDoc.Delete(iPost.Id);
                return onReturn();
            }

            DB.ElementId startRpId = rpIds.First();
            DB.ReferencePoint start = fDoc.getElement<DB.ReferencePoint>(startRpId);
            if (start == null) {
                return onReturn();
            }
            // Moved onto the node before the constraint is set, matching the order used for the
            // panel points.
            start.Position = orderedPts.Last().Coord;

            DB.PointRelativeToPoint  endPostConstraint = fDoc.Application.Create.NewPointRelativeToPoint(orderedPts.Last().Reference);
            start.SetPointElementReference(endPostConstraint);

            //
            return Tuple.Create(new List<DB.FamilyInstance> { item, iPost }, repeater.FirstOrDefault());
        }

        /// <summary>
        /// Creates one reference point per location start plus one for the last location's end,
        /// joins them with a curve and divides it by the spacing rule. Expects at least one
        /// location left after simplification.
        /// </summary>
        private Tuple<DB.CurveByPoints, DB.DividedPath> createComponentHost(DB.Document fDoc, List<RailingLocation> locations) {
            //
            List<DB.ReferencePoint> refPts = new List<ReferencePoint>();
            var pts = new ReferencePointArray();
            // The simplification looks only at each location's start point, so the final end point
            // added below is never removed.
            locations = removeCollinerarLocations(locations, s_minPointDistance);
            foreach (var loc in locations) {
                var rp = fDoc.FamilyCreate.NewReferencePoint(loc.Pt(0));
                rp.ShowNormalReferencePlaneOnly = false;
                rp.CoordinatePlaneVisibility = DB.CoordinatePlaneVisibility.Always;
                //
                var xform0 = new DB.Transform(loc.Xform(0));
                // Each reference point takes its location's frame moved to the point itself, so
                // the point's coordinate system is the section or curve frame at that position.
                xform0.Origin = loc.Pt(0);
                rp.SetCoordinateSystem(xform0);

                //   Make the location point adaptive
                if (m_shapeHandle) {
                    DB.AdaptiveComponentFamilyUtils.MakeAdaptivePoint(fDoc, rp.Id, DB.AdaptivePointType.ShapeHandlePoint);
                }

                //
                refPts.Add(rp);
                pts.Append(rp);
            }

            var rpStart = fDoc.FamilyCreate.NewReferencePoint(locations.Last().Pt(1));
            rpStart.ShowNormalReferencePlaneOnly = false;
            rpStart.CoordinatePlaneVisibility = DB.CoordinatePlaneVisibility.Always;
            //

            var xFormLast = new DB.Transform(locations.Last().Xform(1));
            // The last location's end closes the path; without it the final panel would have no
            // end node.
            xFormLast.Origin = locations.Last().Pt(1);
            rpStart.SetCoordinateSystem(xFormLast);

            //   Make the location point adaptive
            if (m_shapeHandle) {
                DB.AdaptiveComponentFamilyUtils.MakeAdaptivePoint(fDoc, rpStart.Id, DB.AdaptivePointType.ShapeHandlePoint);
            }

            //  Also handle last location
            refPts.Add(rpStart);
            pts.Append(rpStart);


            //  Build a path
            var component = fDoc.FamilyCreate.NewCurveByPoints(pts);
            // Returns null when no curve is built; callers treat null as a failed placement.
            if (component == null) {
                return null;
            }

            // The divided path is created from a reference to the curve element.
            var path = DB.DividedPath.Create(fDoc, new DB.Reference[] { new DB.Reference(component) } );
            if (path == null) {
                return null;
            }

            // Fixed number uses the item count; fixed distance uses the distance and
            // justification; any other layout uses the distance as the maximum spacing.
            path.SpacingRuleLayout = m_dRule.LayoutRule;
            if (m_dRule.LayoutRule == DB.SpacingRuleLayout.FixedNumber) {
                path.FixedNumberOfPoints = m_dRule.NumberOfItems;
            }
            else if (m_dRule.LayoutRule == DB.SpacingRuleLayout.FixedDistance) {
                path.Distance = m_dRule.Distance;
                // The constructor reversed the curve for Left, so Left is passed on as Right;
                // Center and other values pass through unchanged.
                path.SpacingRuleJustification = (m_dRule.JustificationRule == DB.SpacingRuleJustification.Left ? DB.SpacingRuleJustification.Right : m_dRule.JustificationRule);
            }
            else {
                path.MaximumDistance = m_dRule.Distance;
            }
            // Regenerates the document before the indent checks below.
            fDoc.Regenerate();
            //
            if (!Math.isEqual(m_indent, 0.0, c_tol) &&
                path.IsValidBeginningIndent(m_indent) && path.IsValidEndIndent(m_indent)) {
                // The indent is applied only when it is non-zero and valid at both ends; otherwise
                // the path keeps no indent at all.
                path.BeginningIndent = m_indent;
                path.EndIndent = m_indent;
            }

            //
            return Tuple.Create(component, path);
        }

        /// <summary>
        /// Up to two locations are returned unchanged. Longer lists go through
        /// InfraMath.SimplifyInterpolation keyed on each location's start point, and a null result
        /// falls back to the input list.
        /// </summary>
        private static List<RailingLocation> removeCollinerarLocations(List<RailingLocation> locations, double minDistance, double tol = c_tol) {
            //  Just dismiss elements along a line 
            if (locations == null || locations.Count <= 2) {
                return locations;
            }
            //
            var res = InfraMath.SimplifyInterpolation(locations, (items, i) => {
                return items[i].Pt(0);
            }, tol)?.ToList();
            return res ?? locations;
        }

        /// <summary>
        /// Places one panel instance and ties both its placement points to new free reference
        /// points at the location's start and end. With startRef given, the start reuses that
        /// point, which joins this panel to the previous one.
        /// </summary>
        private Tuple<DB.FamilyInstance, List<DB.ReferencePoint>> placeAdaptiveProfile(DB.Document fDoc, DB.FamilySymbol symbol, RailingLocation loc, DB.ReferencePoint startRef = null) {
            var item0 = DB.AdaptiveComponentInstanceUtils.CreateAdaptiveComponentInstance(fDoc, symbol);
            if (item0 == null) {
                return null;
            }

            var parAdaptive = item0.get_Parameter(DB.BuiltInParameter.IS_VISIBLE_PARAM);
            if (parAdaptive != null && !parAdaptive.IsReadOnly) {
                parAdaptive.Set(1);
            }

            // Fewer than two placement points means the instance is deleted and null is returned.
            var rpIds = DB.AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds(item0);
            if (rpIds == null || rpIds.Count < m_nPoints) {
                fDoc.Delete(item0.Id);
                return null;
            }

            var refPts = new List<DB.ReferencePoint>();
            // For i = 0 the location start is used, and for i = 1 its end via Other.
            for (int i = 0; i < m_nPoints; ++i) {
                DB.ElementId rpId = rpIds[i];
                DB.ReferencePoint rp = fDoc.getElement<DB.ReferencePoint>(rpId);
                if (rp == null) {
                    continue;
                }

                // The placement point and the free point get the same frame at the same position,
                // so the constraint below makes the placement point follow the free point.
                var xform0 = new DB.Transform(loc.Xform(i));
                xform0.Origin = loc.Pt(i);
                rp.Position = loc.Pt(i);
                rp.SetCoordinateSystem(xform0);

                //
                DB.ReferencePoint p = (i == 0 && startRef != null) ? startRef : fDoc.FamilyCreate.NewReferencePoint(loc.Pt(i));
                // Planes on the free point are shown at all times.
                p.ShowNormalReferencePlaneOnly = false;
                p.CoordinatePlaneVisibility = DB.CoordinatePlaneVisibility.Always;
                //  same position as param instance - shall no Reference error
                p.SetCoordinateSystem(xform0);

                //   Make the location point adaptive
                if (m_shapeHandle) {
                    DB.AdaptiveComponentFamilyUtils.MakeAdaptivePoint(fDoc, p.Id, DB.AdaptivePointType.ShapeHandlePoint);
                }

                //
                if (p != null) {
                    // Constrains the placement point to the XY plane reference of the free point,
                    // then records the free point for the caller.
                    DB.PointRelativeToPoint constraint = fDoc.Application.Create.NewPointRelativeToPoint(p.GetCoordinatePlaneReferenceXY());
                    rp.SetPointElementReference(constraint);
                    refPts.Add(p);
                }
            }

            // The list holds the start free point first and the end free point last, the order
            // that placeAdaptiveComponentByLocations relies on.
            return Tuple.Create(item0, refPts);
        }

        /// <summary>
        /// Places the panels in order, each starting on the previous successful panel's end point,
        /// then draws a hidden curve through all joints and optionally adds an end post.
        /// </summary>
        private List<DB.FamilyInstance> placeAdaptiveComponentByLocations(DB.Document fDoc, DB.FamilySymbol symbol, List<RailingLocation> locations, DB.FamilySymbol endPost) {
            //  Here we need a local count measure at each pillar
            var profiles = new List<Tuple<DB.FamilyInstance, List<ReferencePoint>>>();
            foreach (var loc in locations) {
                // Panels that fail are skipped, and the next panel then joins onto the last
                // successful one.
                var rst = placeAdaptiveProfile(fDoc, symbol, loc, profiles.Any() ? profiles.Last().Item2.Last() : null);
                if (rst != null) {
                    profiles.Add(rst);
                }
            }

            if (!profiles.Any()) {
                return null;
            }

            // The curve points are each panel's start plus the last panel's end: 3 panels give 4
            // points.
            var rpa = new DB.ReferencePointArray();
            profiles.ForEach(it => rpa.Append(it.Item2.First()));
            rpa.Append(profiles.Last().Item2.Last());

            //  Build a path
            var cv = fDoc.FamilyCreate.NewCurveByPoints(rpa);
            if (cv != null) {
                // The joining curve is hidden by setting the visibility parameter to 0.
                var parLine = cv.get_Parameter(DB.BuiltInParameter.IS_VISIBLE_PARAM);
                if (parLine != null && !parLine.IsReadOnly) {
                    parLine.Set(0);
                }
            }

            // Shared return for the end-post failure paths: the panel instances only, never the
            // post.
            Func<List<DB.FamilyInstance>> onReturn = () => profiles.Select(it => it.Item1).ToList();
            if (endPost == null) {
                return onReturn();
            }

            var item = DB.AdaptiveComponentInstanceUtils.CreateAdaptiveComponentInstance(fDoc, endPost);
            if (item == null) {
                return onReturn();
            }

            var rpIds = DB.AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds(item);
            if (rpIds == null || rpIds.Count < 1) {
                fDoc.Delete(item.Id);
                return onReturn();
            }

            var start = fDoc.getElement<DB.ReferencePoint>(rpIds.First());
            if (start == null) {
                return onReturn();
            }
            // The end post's first placement point is placed at the last location's end and tied
            // to the last panel's end free point.
            start.Position = locations.Last().Pt(1);
            DB.PointRelativeToPoint constraint = fDoc.Application.Create.NewPointRelativeToPoint(new DB.Reference(profiles.Last().Item2.Last()));
            start.SetPointElementReference(constraint);
            //
            return profiles.Select(it => it.Item1).ToList();
        }

        /// <summary>
        /// Returns false when there is no instance, rehosting is off, there are no edges, or no
        /// faces are found. Returns true when there are no placement references or all points were
        /// handled, even those left unhosted.
        /// </summary>
        protected override bool processModel(DB.FamilyInstance instance) {
            if (instance == null || !m_shapeHandle || m_edgs == null) {
                return false;
            }

            var rvtDoc = instance.Document;
            // Regenerates first so that the placement references and geometry read below are up to
            // date.
            rvtDoc.Regenerate(); //     after the export phase, changes are definded but temporary has not be regenerate

            // Each placement reference is resolved to its reference point; points that cannot be
            // resolved are skipped.
            var pts = instance.GetFamilyPointPlacementReferences();
            if (!pts.Any()) {       //  pass!
                return true;
            }

            // The faces are gathered once and shared by all points.
            var faces = getPlacementFaces(rvtDoc);
            if (faces == null) {
                return false;
            }

            //  Find appropriate face 
            foreach (var ph in pts) {
                var loc = rvtDoc.getElement<ReferencePoint>(ph.PointReference);
                if (loc == null) {
                    continue;   //   Without that ref, it is done
                }
                //
                setHostReference(loc, faces);
            }
            return true;
        }

        /// <summary>
        /// Returns the faces next to every edge that matches a placement edge's curve, with
        /// duplicates removed, or null when there are none.
        /// </summary>
        private List<Face> getPlacementFaces(Document rvtDoc) {
            //  For equality check vs analysis curve
            var comparer = new CurveComparer(c_tol, true, 10);
            // References are needed because each face's Reference both serves as its identity and
            // hosts the PointOnFace later.
            var op = new Options {
                ComputeReferences = true,
                IncludeNonVisibleObjects = false
            };

            //  Collect all edges per element - in case that the are multiple 
            var elementEdges = new Dictionary<int, List<Edge>>();
            // Edge geometry is read once per element id and cached, since several placement edges
            // may belong to the same element.
            var faces = m_edgs.
                SelectMany(ed => {
                    List<Edge> edges;
                    if (!elementEdges.TryGetValue(ed.Element.Id.IntegerValue, out edges)) {
                        //  Cache
                        var g = ed.Element.get_Geometry(op);
                        var coll1 = new EdgeCollector { UseInstanceGeometry = false };
                        edges = coll1.collectGeometryObjects(g).Select(g1 => g1 as Edge).ToList();
                        elementEdges[ed.Element.Id.IntegerValue] = edges;
                    }

                    //  find edge
                    var edge = edges.FirstOrDefault(g => comparer.Equals(g.AsCurve(), ed.Curve));
                    // Both faces of a matched edge are candidates. An unmatched edge gives two
                    // nulls, and the filter below drops them.
                    return new Face[] { edge?.GetFace(0), edge?.GetFace(1) };
                }).
                Where(it => it != null && it.Reference != null).
                ToList();
            if (!faces.Any()) {
                return null;
            }
            //  Distinguish *face equality* use reference (face may be copy not equal - id changes)
            faces = faces.DistinctBy(fc => fc.Reference.ConvertToStableRepresentation(rvtDoc)).ToList();
            // Duplicates were removed by the stable reference string, since the same face can come
            // back as different objects.
            return faces;
        }

        /// <summary>
        /// Hosts the point on a candidate face. The first face it projects onto exactly, within
        /// c_tolProjection, wins; failing that, the nearest face that can be projected onto; if
        /// none, the point is left as it is.
        /// </summary>
        private void setHostReference(ReferencePoint pt, List<Face> candidates) {
            //  A false curve cause troubles in case that the location point is not projected to the face.
            //  All locations are defined according the view parameters. The scale may cause invalid locations.
            //  Try to use some *tol*

            //  First try to find an appropriate face - the projected one.

            Face face = candidates.FirstOrDefault(fc => {
                var rst = fc.Project(pt.Position);
                if (rst == null) {
                    return false;
                }

                return Math.isEqual(rst.Distance, 0, c_tolProjection);
            });

            if (face == null) {
                //  No face projectable! May the scale is wrong. Use a tolerance...
                var faces = candidates.Select(fc => new { fc = fc, rst = fc.Project(pt.Position) }).
                                       Where(it => it.rst != null).
                                       ToList();
                if (faces.Any()) {
                    // Falls back to the smallest projection distance, so a point slightly off
                    // every face is still hosted on the closest one.
                    face = faces.MinBy(it => it.rst.Distance).fc;
                }
            }

            if (face == null) {
                return;
            }

            //  Compute
            var rstProj = face.Project(pt.Position);
            // The projection is repeated to get the UV on the chosen face. The point is then
            // re-referenced to that face at that UV, which moves it onto the face.
            PointOnFace pof = pt.Document.Application.Create.NewPointOnFace(face.Reference, rstProj.UVPoint);
            if (pof == null) {
                return;
            }
            //
            pt.SetPointElementReference(pof);
        }
    }
}
