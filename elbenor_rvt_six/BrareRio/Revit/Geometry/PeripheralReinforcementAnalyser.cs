/*
 * Splits a planar face bounded by straight lines into four-sided confined regions and turns them
 * into offset closed bar curves, plus open U-shaped paths extruded along a direction.
 * createPeripheralReinforcementCurves must run first: it builds regions from the outer loop,
 * replaces every region that contains an inner loop's centroid with regions cut against that loop,
 * offsets each region inward and moves it along the face normal, and stores the result. The
 * createPependicular… and createSubRegions… methods then read only that stored list. A geometric
 * HashSet shared across the region building stops outer boundary lines from being reused by more
 * than one region.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using BrareRio.DBUtils;
using BrareRio.Utils;

namespace BrareRio.Revit.Geometry
{
    /// <summary>
    /// Holds one face and the regions last computed from it; the constructors only validate curve
    /// types, and all geometry work happens on later calls.
    /// </summary>
    public class PeripheralReinforcementAnalyser
    {
        Document m_revitDocument = null;
        Sof_Face<Face> m_sFace = null;
        /// <summary>
        /// Stays true after construction, because a rejected face throws instead of returning an
        /// instance.
        /// </summary>
        bool m_isValid = false;

        /// <summary>
        /// Empty until createPeripheralReinforcementCurves runs, then replaced wholesale by its
        /// offset and translated loops.
        /// </summary>
        List<List<Curve>> m_confinedRegions = null;

        /// <summary>
        /// Constructor that receives document and a face
        /// </summary>
        /// <param name="revitDocument"></param>
        /// <param name="tFace"></param>
        public PeripheralReinforcementAnalyser(Document revitDocument, Face tFace)
        {
            m_revitDocument = revitDocument;
            // Wraps the raw face so both constructors read the outer and inner loops the same way.
            m_sFace = new Sof_Face<Face>(tFace);
            m_confinedRegions = new List<List<Curve>>();
            m_isValid = true;

            //lets chek if the wall contains curves
            if (m_sFace.OuterCurves.Any(cv => !(cv is Line) && !(cv is Arc)))
            {
                // The exception is raised only when both the outer loop and at least one inner
                // loop hold a curve that is neither a Line nor an Arc; if only one side has such a
                // curve, construction succeeds.
                if(m_sFace.InnerCurves.Any(set => set.Any(cv => !(cv is Line) && !(cv is Arc))))
                {
                    m_isValid = false;
                    throw new ArgumentException("PeripheralReinforcementAnalyser can be only constructed from Lines and Arcs");
                }
            }
        }

        /// <summary>
        /// Constructor that receives document and a Sof_Face
        /// </summary>
        /// <param name="revitDocument"></param>
        /// <param name="tFace"></param>
        public PeripheralReinforcementAnalyser(Document revitDocument, Sof_Face<Face> tFace)
        {
            m_revitDocument = revitDocument;
            m_sFace = tFace;
            m_confinedRegions = new List<List<Curve>>();
            m_isValid = true;

            //lets chek if the wall contains curves
            if (m_sFace.OuterCurves.Any(cv => !(cv is Line) && !(cv is Arc)))
            {
                if (m_sFace.InnerCurves.Any(set => set.Any(cv => !(cv is Line) && !(cv is Arc))))
                {
                    m_isValid = false;
                    throw new ArgumentException("PeripheralReinforcementAnalyser can be only constructed from Lines and Arcs");
                }
            }
        }

        public bool IsValid
        {
            get { return m_isValid; }
        }

        public bool HasConfinedRegions
        {
            get { return m_confinedRegions != null && m_confinedRegions.Any(); }
        }

        public List<List<Curve>> ConfinedRegions
        {
            get { return m_confinedRegions; }
        }

        /// <summary>
        /// Create closed curves for peripheral reinforcement type
        /// </summary>
        /// <param name="offset"></param>
        public void createPeripheralReinforcementCurves(double offset)
        {
            //if invalid dont do anything
            if (!m_isValid)
                return;

            // Clearing first means a call that yields no regions leaves an empty list rather than
            // the previous results.
            if (HasConfinedRegions)
                m_confinedRegions.Clear();

            List<List<Curve>> profile0 = createConfinedRegions();

            //we need to position the regions
            XYZ normal = m_sFace.Normal;
            // Moves every loop a distance of offset against the face normal; for example, offset
            // 0.1 and normal (0,0,1) shift each curve by (0,0,-0.1).
            Transform xForm = Transform.CreateTranslation(-normal * offset);

            List<List<Curve>> retSets = new List<List<Curve>>();
            foreach (var set in profile0)
            {
                //Let's create
                RebarPolyCurve sByProducer = new RebarPolyCurve(set, normal);

                //let create the rectangle shaped bar curves
                bool exclusion = sByProducer.preProcessCurves(offset, true);
                // The RebarPolyCurve is prepared with the same offset, so the loops come out inset
                // from the region before they are translated.
                List<Curve> rectSet0 = sByProducer.produceOffsetCurves().ToList();
                // Orientation is fixed before translation so every stored loop runs the same way
                // relative to the normal.
                rectSet0 = orientCurves2normal(rectSet0, normal);

                List<Curve> rectSet1 = rectSet0.Select(cv => cv.CreateTransformed(xForm)).ToList();
                retSets.Add(rectSet1);
            }

            m_confinedRegions = retSets;
        }

        /// <summary>
        /// Computes the loop's signed area as seen along -normal; a negative area reverses each
        /// curve and the order of the list, so the loop still closes head to tail but runs the
        /// other way, and a non-negative area returns the input list itself.
        /// </summary>
        List<Curve> orientCurves2normal(List<Curve> set01, XYZ normal)
        {
            IList<XYZ> allPts = CurveGeometryHelper.toPolyline(set01);
            double area = GeometryHelper.calculateSignedAreaOf3DPlanarPolygon(allPts, -normal);
            List <Curve> set02 = area < 0.0 ? set01.Select(cv => cv.CreateReversed()).Reverse().ToList() : set01;
            return set02;
        }

        /// <summary>
        /// Create closed Regions perpendicular for peripheral reinforcement type along the wall or the reinforcement axis
        /// </summary>
        /// <param name="depth"></param>
        /// <returns></returns>
        public List<Tuple<List<Curve>, XYZ>> createPependicularUregionWithPath(double depth)
        {
            //if invalid dont do anything
            if (!m_isValid || !HasConfinedRegions)
                return null;

            return createOrientedRegions(m_confinedRegions, depth);
        }

        /// <summary>
        /// Create closed Regions perpendicular for peripheral reinforcement type along the wall or the reinforcement axis
        /// </summary>
        /// <param name="depth"></param>
        /// <returns></returns>
        public List<List<Curve>> createPependicularUregions(double depth)
        {
            //if invalid dont do anything
            if (!m_isValid || !HasConfinedRegions)
                return null;

            // Same paths as the WithPath variant, with the direction vectors dropped.
            return createOrientedRegions(m_confinedRegions, depth).Select(set => set.Item1).ToList();
        }

        /// <summary>
        /// Create closed Regions parallel for peripheral reinforcement type along the wall or the reinforcement axis
        /// </summary>
        /// <param name="normal"></param>
        /// <param name="depth"></param>
        /// <returns></returns>
        public List<List<Curve>> createSubRegionsInDirection(XYZ normal, double depth)
        {
            //if invalid dont do anything
            if (!m_isValid || !HasConfinedRegions)
                return null;

            // The supplied direction is normalized, so depth is a true length along it regardless
            // of the vector's magnitude.
            return createOrientedRegions(m_confinedRegions, depth, normal.Normalize()).Select(set => set.Item1).ToList();
        }

        /// <summary>
        /// Create closed Regions parallel for peripheral reinforcement type along the wall or the reinforcement axis
        /// </summary>
        /// <param name="normal"></param>
        /// <param name="depth"></param>
        /// <returns></returns>
        public List<Tuple<List<Curve>, XYZ>> createSubRegionsInDirectionWithPath(XYZ normal, double depth)
        {
            //if invalid dont do anything
            if (!m_isValid || !HasConfinedRegions)
                return null;

            // Unlike the perpendicular variants, every region is extruded along this one fixed
            // direction rather than its own surface normal.
            return createOrientedRegions(m_confinedRegions, depth, normal.Normalize());
        }

        List<Tuple<List<Curve>, XYZ>> createOrientedRegions(List<List<Curve>> confinedRegions, double depth, XYZ normal = null)
        {
            List<Tuple<List<Curve>, XYZ>> subRegions = new List<Tuple<List<Curve>, XYZ>>();
            foreach (var confinedRegion in confinedRegions)
            {
                // With no direction given, each region uses the normal computed from its own
                // polyline, so regions lying in different planes each get their own extrusion
                // direction.
                XYZ dblNormal = normal == null ? GeometryHelper.calculateSurfaceNormal(CurveGeometryHelper.toPolyline(confinedRegion)) : normal;

                var rg = createPependicularRegions(confinedRegion, dblNormal, depth);
                if (rg != null)
                    subRegions.Add(rg);
            }

            return subRegions;
        }

        /// <summary>
        /// Expects a rectangle-like loop of at least two curves: the shortest one becomes the base
        /// of the U, and its two endpoints are pushed depth along normal to form the legs.
        /// </summary>
        Tuple<List<Curve>, XYZ> createPependicularRegions(List<Curve> confinedRegion, XYZ normal, double depth)
        {
            // Sorting by length picks a short side; for a 1 x 4 rectangle the two sides of length
            // 1 come first.
            List<Curve> orderedCurves = confinedRegion.OrderBy(rg => rg.Length).ToList();
            var cv0 = orderedCurves.FirstOrDefault();// as it is rectangle
            XYZ pt0 = cv0.GetEndPoint(0);
            XYZ pt1 = cv0.GetEndPoint(1);
            XYZ pt2 = pt0 + normal * depth;
            XYZ pt3 = pt1 + normal * depth;

            List<Curve> retSet = new List<Curve>();
            // Legs run pt2→pt0 and pt1→pt3 so the path reads leg, base, leg continuously from one
            // free end to the other.
            retSet.Add(Line.CreateBound(pt2, pt0));
            retSet.Add(cv0);
            retSet.Add(Line.CreateBound(pt1, pt3));

            var cv1 = orderedCurves[1];
            // Midpoint of the second-shortest curve minus midpoint of the base; in a 1 x 4
            // rectangle this is the opposite short side, giving a vector of length 4 across the
            // region.
            XYZ dir = cv1.Evaluate(0.5, true) - cv0.Evaluate(0.5, true);

            return Tuple.Create(retSet, dir);
        }

        List<List<Curve>> createConfinedRegions()
        {
            List<List<Curve>> retSets = new List<List<Curve>>();
            List<Curve> outer = m_sFace.OuterCurves;
            List<List<Curve>> inner = m_sFace.InnerCurves;

            bool hasInner = inner.Any();
            // Any arc, in the outer loop or in an inner loop, yields an empty result, so regions
            // are only built from faces made entirely of lines.
            if (outer.Any(cv => !(cv is Line)) || hasInner && inner.Any(set => set.Any(cv => !(cv is Line))))
            {
                //do nothing but return empty set because not implemented yet
                return retSets;
            }

            // Fewer than three outer curves cannot enclose an area, so nothing is built.
            if (outer.Count < 3)
                return retSets;

            //now we need to define the right bounds for the upper and lower bounds
            CurveInSectionEqualityComparer ic = new CurveInSectionEqualityComparer(m_revitDocument);
            // The comparer matches curves by midpoint and length, so a curve is recognised as used
            // even when a different Curve object describes the same line.
            HashSet<Curve> alreadyUsed = new HashSet<Curve>(ic);
            retSets = defineBoundaryConfinedRegion(outer, ref alreadyUsed);

            if (hasInner && retSets.Any())
            {
                foreach (var inSet in inner)
                {
                    //we need to make a bounding out of it
                    IList<XYZ> pts = CurveGeometryHelper.toPolyline(inSet);

                    // An inner loop is assigned to an outer region by its centroid, so a loop
                    // whose centroid falls outside every region is ignored.
                    XYZ pt = GeometryHelper.calculateCenterOfGravityOfPolygon(pts);

                    //lets find the one the closed polygon that is centered at
                    //create closed bound regions
                    List<int> toEraseIdx = new List<int>();
                    List<List<Curve>> dblSets = new List<List<Curve>>();

                    for (int i = 0; i < retSets.Count; i++)
                    {
                        var outset = retSets[i];
                        bool isInside = CurveGeometryHelper.isPointInPlanarRegion(pt, outset);
                        if (isInside)
                        {
                            // Regions are rebuilt from the containing region's sides, bounded by
                            // the inner loop instead of the outer boundary.
                            dblSets.AddRange(defineBoundaryConfinedRegion(outset, ref alreadyUsed, inSet));

                            //prepare to erase retSets[i]; alternative to this and previous statement can be used foreach loop over every item contained in confinedRegion
                            // and a single for loop, i.e., nonstop if in a previous cicle a region gets tagges as tobeErased       
                            toEraseIdx.Add(i);
                        }
                    }

                    if (toEraseIdx.Any())
                    {
                        // Removing from the highest index down keeps lower indices valid; with
                        // indices [0, 2], index 2 is removed first and index 0 still points at the
                        // right region.
                        toEraseIdx = toEraseIdx.OrderByDescending(it => it).ToList();
                        foreach (int it in toEraseIdx)
                            retSets.RemoveAt(it);

                        //append this sets
                        retSets.AddRange(dblSets);
                    }
                }
            }

            return retSets;
        }

        /// <summary>
        /// Tries to build one region per side of the loop, using that side with its neighbours; a
        /// side is skipped when its midpoint lies within 1e-08 of a curve of a region already made
        /// in this call.
        /// </summary>
        List<List<Curve>> defineBoundaryConfinedRegion(List<Curve> outer, ref HashSet<Curve> alreadyUsed, List<Curve> inner = null)
        {
            List<List<Curve>> retSets = new List<List<Curve>>();

            //walk what is the farest to that curve
            for (int i = 0; i < outer.Count; i++)
            {
                //previous
                int idx_0 = i == 0 ? outer.Count - 1 : i - 1;
                // Neighbours wrap around the loop; with four curves, side 0 pairs with sides 3 and
                // 1 and side 3 pairs with sides 2 and 0.
                int idx_2 = i == outer.Count - 1 ? 0 : i + 1;
                XYZ mid = outer[i].Evaluate(0.5, true);
                bool alreadyInserted = retSets.Any(crv => crv.Any(cv => BrareRio.Utils.Math.isAlmostEqualTo(cv.Distance(mid), 0.0, 1e-08)));
                if (!alreadyInserted)
                {
                    // For the outer loop the same loop bounds the region; for an inner loop the
                    // neighbour sides are trimmed against the inner loop's curves instead.
                    List<Curve> rectFace = inner == null ? createClosedLoopAlong(outer, outer[i], outer[idx_0], outer[idx_2], ref alreadyUsed, false) : createClosedLoopAlong(inner, outer[i], outer[idx_0], outer[idx_2], ref alreadyUsed, true);
                    if (rectFace != null && rectFace.Any())
                    {
                        retSets.Add(rectFace);
                    }
                }
            }

            return retSets;
        }

        /// <summary>
        /// Outer-loop regions need all three sides unused and the region centroid inside the loop;
        /// inner-loop regions skip both tests and never touch alreadyUsed.
        /// </summary>
        List<Curve> createClosedLoopAlong(List<Curve> allCurves, Curve current, Curve prev, Curve next, ref HashSet<Curve> alreadyUsed, bool innerLoops)
        {
            List<Curve> rectFace = null;
            if (innerLoops)
            {
                rectFace = createRegionFromCurves_intLoops(allCurves, current as Line, prev as Line, next as Line);
            }
            else
            {
                if (!alreadyUsed.Contains(prev) && !alreadyUsed.Contains(next) && !alreadyUsed.Contains(current))
                {
                    rectFace = createRegionFromCurves_outLoops(allCurves, current as Line, prev as Line, next as Line);
                    if (rectFace != null)
                    {
                        //test wether the referecias are inside the geometry
                        IList<XYZ>  rpts = CurveGeometryHelper.toPolyline(rectFace);
                        XYZ rpt = GeometryHelper.calculateCenterOfGravityOfPolygon(rpts);
                        // A region whose centroid falls outside the outline is dropped, and its
                        // neighbour sides are marked used so no later side builds a region on
                        // them.
                        if(!CurveGeometryHelper.isPointInPlanarRegion(rpt, allCurves))
                        {
                            alreadyUsed.Add(prev);
                            alreadyUsed.Add(next);
                            rectFace = null;
                        }
                        else
                        {
                            alreadyUsed.Add(current);
                            alreadyUsed.Add(prev);
                            alreadyUsed.Add(next);
                        }
                    }
                }
            }

            return rectFace;
        }

        /// <summary>
        /// Trims cv1 where it meets lines parallel to cv0 placed through the start of each loop
        /// curve; cv0 is first extended by its own length at each end, so a side of length 2 from
        /// (0,0) to (2,0) becomes (-2,0) to (4,0) with midpoint (1,0).
        /// </summary>
        Curve getBoundCurve_intLoops(int idx, List<Curve> loop, Line cv0, Curve cv1)
        {
            //extend from the previous and next direction
            XYZ dir = cv0.Direction;
            XYZ offset = dir * (cv0.Length);
            Line cvExt = Line.CreateBound(cv0.GetEndPoint(0) - offset, cv0.GetEndPoint(1) + offset);
            XYZ pt = cvExt.Evaluate(0.5, true);

            //walk over every curve in the inner set
            //find the intersections to find the bounds in 
            List<double> ts = new List<double>();
            foreach (var cv in loop)
            {
                XYZ p = cv.GetEndPoint(0);
                // The extended line is moved so its midpoint sits at this curve's start point,
                // giving one parallel cutting line per curve of the loop.
                Transform xform = Transform.CreateTranslation(p - pt);
                Curve extOther = cvExt.CreateTransformed(xform);
                IntersectionResultArray intRes;
                SetComparisonResult setRes = cv1.Intersect(extOther, out intRes);

                if (setRes != SetComparisonResult.Disjoint)
                {
                    foreach (IntersectionResult ir in intRes)
                    {
                        if (ir != null && ir.UVPoint != null)
                        {
                            // The U values are used as parameters on cv1 in the trimming below.
                            ts.Add(ir.UVPoint.U);
                        }
                    }
                }
            }

            if (ts.Any())
            {
                // Cloning keeps the caller's curve untouched by MakeBound.
                cv1 = cv1.Clone();
                // For idx 0 the start is cut back to the largest hit, keeping [max, end];
                // otherwise the end is cut to the smallest hit, keeping [start, min]. Hits beyond
                // the curve are clamped, and a cut within 1e-06 of the end parameter is skipped.
                if (idx == 0)
                {
                    double e1 = cv1.GetEndParameter(1);
                    double si = System.Math.Min(ts.Max(), e1);
                    if (!BrareRio.Utils.Math.isAlmostEqualTo(e1, si, 1e-06))
                        cv1.MakeBound(si, e1);
                }
                else
                {
                    double e0 = cv1.GetEndParameter(0);
                    double so = System.Math.Max(ts.Min(), e0);
                    if (!BrareRio.Utils.Math.isAlmostEqualTo(e0, so, 1e-06))
                        cv1.MakeBound(e0, so);
                }
            }

            return cv1;
        }

        /// <summary>
        /// Builds the region's four sides in order: cv0, next, the closing side cv2, then prev.
        /// </summary>
        List<Curve> createRegionFromCurves_intLoops(List< Curve> inner, Line cv0, Line prev, Line next)
        {
            List<Curve> pSet = new List<Curve>();

            //lets create region with cv0 to be as a composing side
            prev = getBoundCurve_intLoops(0, inner, cv0, prev) as Line;
            next = getBoundCurve_intLoops(1, inner, cv0, next) as Line;

            //create the missing side
            XYZ pt0 = next.GetEndPoint(1);
            XYZ pt2 = prev.GetEndPoint(0);
            Line cv2 = Line.CreateBound(pt0, pt2);
            pSet.Add(cv0);
            pSet.Add(next);
            pSet.Add(cv2);
            pSet.Add(prev);

            return pSet;
        }
        
 
        /// <summary>
        /// Same parallel-line trimming as the inner-loop version, applied to the curves of the
        /// outer loop.
        /// </summary>
        Curve getBoundCurve_outLoops(int idx, List<Curve> outer, Line cv0, Curve cv1)
        {
            //extend from the previous and next direction
            XYZ dir = cv0.Direction;
            XYZ offset = dir * (cv0.Length);
            Line cvExt = Line.CreateBound(cv0.GetEndPoint(0) - offset, cv0.GetEndPoint(1) + offset);
            XYZ pt = cvExt.Evaluate(0.5, true);

            //walk over every curve in the inner set
            //find the intersections to find the bounds in 
            List<double> ts = new List<double>();
            foreach (var cv in outer)
            {
                //move them individual to make it more precise
                XYZ p = cv.GetEndPoint(0);
                Transform xform = Transform.CreateTranslation(p - pt);
                Curve extOther = cvExt.CreateTransformed(xform);
                IntersectionResultArray intRes;
                SetComparisonResult setRes = cv1.Intersect(extOther, out intRes);

                if (setRes != SetComparisonResult.Disjoint)
                {
                    foreach (IntersectionResult ir in intRes)
                    {
                        if (ir != null && ir.UVPoint != null)
                        {
                            ts.Add(ir.UVPoint.U);
                        }
                    }
                }
            }

            if (ts.Any())
            {
                cv1 = cv1.Clone();
                if (idx == 0)
                {
                    double e1 = cv1.GetEndParameter(1);
                    double si = System.Math.Min(ts.Max(), e1);
                    if (!BrareRio.Utils.Math.isAlmostEqualTo(e1, si, 1e-06))
                        cv1.MakeBound(si, e1);
                }
                else
                {
                    double e0 = cv1.GetEndParameter(0);
                    double so = System.Math.Max(ts.Min(), e0);
                    if (!BrareRio.Utils.Math.isAlmostEqualTo(e0, so, 1e-06))
                        cv1.MakeBound(e0, so);
                }
            }

            return cv1;
        }

        /// <summary>
        /// Builds a four-sided region on cv0 from its two neighbours, trimming them against the
        /// remaining outer curves and returning null when the resulting sides intersect too often.
        /// </summary>
        List<Curve> createRegionFromCurves_outLoops(List<Curve> Allcurves, Line cv0, Line rot_0, Line rot_1)
        {
            List<Curve> pSet = new List<Curve>();
            XYZ tP0 = cv0.Evaluate(0.5, true);
            XYZ tP1 = rot_0.Evaluate(0.5, true);
            XYZ tP2 = rot_1.Evaluate(0.5, true);
            // Curves whose midpoints coincide with cv0 or either neighbour are excluded, so the
            // three sides are not trimmed against themselves.
            List<Curve> inner = Allcurves.Where(cv =>
            {
                XYZ p = cv.Evaluate(0.5, true);
                return !p.IsAlmostEqualTo( tP0 ) && !p.IsAlmostEqualTo(tP1) && !p.IsAlmostEqualTo(tP2);
            }).ToList();

            // When the two neighbours are parallel but of unequal length, the shorter one is
            // lengthened to the longer one's extent before trimming.
            if (GeometryHelper.isParallel(rot_0.Direction, rot_1.Direction) && !BrareRio.Utils.Math.isEqual(rot_0.Length, rot_1.Length))
            {
                if(rot_0.Length > rot_1.Length)
                    rot_1 = extendCurveFollowing(0, rot_1, rot_0);
                else
                    rot_0 = extendCurveFollowing(1, rot_0, rot_1);
            }

            //lets create region with cv0 to be as a composing side
            rot_0 = getBoundCurve_outLoops(0, inner, cv0, rot_0) as Line;
            rot_1 = getBoundCurve_outLoops(1, inner, cv0, rot_1) as Line;

            //create the missing side
            XYZ pt0 = rot_1.GetEndPoint(1);
            XYZ pt2 = rot_0.GetEndPoint(0);
            Line cv2 = Line.CreateBound(pt0, pt2);
            pSet.Add(cv0);
            pSet.Add(rot_1);
            pSet.Add(cv2);
            pSet.Add(rot_0);

            //test wether sample lines form the outset they are almost all parallel
            Dictionary<Curve, List<double>> pBox = CurveGeometryHelper.calculateAllIntersections(pSet);
            // The region is discarded when the intersection map lists more than two values for any
            // of its four sides.
            if (pBox.Any(ss => ss.Value.Count > 2))
                pSet = null;
          
            return pSet;
        }

        /// <summary>
        /// Returns a line along tCurve whose span equals other's length projected onto it, anchored
        /// at tCurve's start (idx 0) or end (idx 1); if either projection fails, tCurve is returned
        /// unchanged.
        /// </summary>
        Line extendCurveFollowing(int idx, Line tCurve, Line other)
        {
            
            // The scale factor is at least 2 and grows with other's length, so the extended line
            // covers other's projection; for tCurve of length 1 and other of length 3 the factor
            // is max(2, 6) = 6.
            Line extCv = extendCurve(tCurve, System.Math.Max(2, 2 * other.Length / tCurve.ApproximateLength)) as Line;
            XYZ mid = extCv.Evaluate(0.5, true);
            XYZ mid1 = other.Evaluate(0.5, true);
            // Centring a copy of other on the extended line lets both of its endpoints project
            // inside the extended span.
            Transform xRef = Transform.CreateTranslation(mid - mid1);
            Curve cvOther = other.CreateTransformed(xRef);


            List<double> ts = new List<double>();
            IntersectionResult intRes = extCv.Project(cvOther.GetEndPoint(0));
            if (intRes != null)
                ts.Add(intRes.Parameter);

            intRes = extCv.Project(cvOther.GetEndPoint(1));
            if (intRes != null)
                ts.Add(intRes.Parameter);

            if (ts.Count < 2)
                return tCurve;

            // Bounding between the smaller and larger projected parameters trims the extended line
            // to other's projected length, whichever way other runs.
            extCv.MakeBound(ts.Min(), ts.Max());

            //move so that they match exactly
            Transform fMove = idx == 0 ? Transform.CreateTranslation(tCurve.GetEndPoint(0) - extCv.GetEndPoint(0)) : Transform.CreateTranslation(tCurve.GetEndPoint(1) - extCv.GetEndPoint(1));
            extCv = extCv.CreateTransformed(fMove) as Line;
            return extCv;
        }
      
        /// <summary>
        /// Extend curve for the intersection analysis
        /// </summary>
        /// <param name="ln"></param>
        /// <param name="sk"></param>
        /// <returns></returns>
        static Curve extendCurve(Line ln, double sk = 2.0)
        {

            XYZ mid = ln.Evaluate(0.5, true);
            Transform xForm = Transform.Identity;
            // ScaleBasis scales about the origin, so the midpoint moves too: with sk 2 the line
            // (1,0)-(3,0) becomes (2,0)-(6,0), whose midpoint 4 is shifted back to 2, giving
            // (0,0)-(4,0).
            xForm = xForm.ScaleBasis(sk);

            Curve other = ln.CreateTransformed(xForm);
            XYZ otherPt = other.Evaluate(0.5, true);

            if (!mid.IsAlmostEqualTo(otherPt))
            {
                Transform mv = Transform.CreateTranslation((mid - otherPt));
                other = other.CreateTransformed(mv);
            }

            return other;
        }



        /// <summary>
        /// Compares curves by geometry so alreadyUsed recognises the same boundary line across
        /// separately created Curve objects.
        /// </summary>
        public class CurveInSectionEqualityComparer : IEqualityComparer<Curve>
        {
            Document m_revitDocument = null;
            double m_localTol;
            public CurveInSectionEqualityComparer(Document revitDoc, double tol  = 1e-08)
            {
                m_localTol = tol;
                m_revitDocument = revitDoc;
            }

            public bool Equals(Curve x, Curve y)
            {
                //lets test if the reference points match
                XYZ px = x.Evaluate(0.5, true);
                XYZ py = y.Evaluate(0.5, true);

                // Curves count as equal only when both midpoint and approximate length agree
                // within the tolerance; direction is not compared.
                return px.IsAlmostEqualTo(py, m_localTol) && BrareRio.Utils.Math.isAlmostEqualTo(x.ApproximateLength, y.ApproximateLength, m_localTol);
            }

            public int GetHashCode(Curve a)
            {
                // Curves without a Reference all hash to 0, so sets tell them apart only through
                // Equals.
                if(a.Reference == null)
                    return 0;

                // The hash comes from the Reference's stable representation in this document, so
                // it depends on the Reference rather than on geometry.
                string secId = a.Reference.ConvertToStableRepresentation(m_revitDocument);
                return secId.GetHashCode();
            }
        }
    }
}
