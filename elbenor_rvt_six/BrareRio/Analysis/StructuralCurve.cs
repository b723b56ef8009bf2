/*
 * Represents a structural member as an axis curve interpolated through an ordered list of cross
 * sections, with optional lists of interior sections that describe holes. The constructor
 * preprocesses the sections, builds the axis and records the station range, and every later
 * geometry request reads those sections. There are two output paths. createSolidGeometry and
 * createSolidGeometryBySegments build Revit solids from the outer sections and subtract solids
 * built from each interior loop. createAdaptiveGeometry fills a family document with reference
 * points, a centre line, loaded parametric profile families and loft forms. Both paths fall back
 * through chains of retries that extend, reduce, reverse or segment the sections when Revit
 * rejects a shape, and setAsInteriorLoop and appendToInteriorLoop fill the interior loop lists
 * before geometry is requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using BrareRio.DBUtils;
using BrareRio.Revit;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.Infra;
using static BrareRio.Analysis.Import.CabdModel;

namespace BrareRio.Analysis
{
    public partial class StructuralCurve : BrareRio.Revit.Geometry.IGeoCurve
    {
        /// <summary>
        /// Bit values can be combined; the solid and adaptive paths test SectionVariable with
        /// HasFlag to choose linear interpolation over plain lofting.
        /// </summary>
        [Flags]
        public enum StructualType : int
        {
            None = -1,
            Centric = 0,
            Excentric = 1,
            Truss = 2,
            Cable = 4,
            Beam = 256,
            Column = 512,
            SectionDerived = 1024,
            SectionVariable = 4096,
        }

        protected int m_id;
        protected int m_subId;
        protected int m_matId;
        protected string m_axisId;
        /// <summary>
        /// Combination of StructualType flags, cast from the constructor's integer argument; Beam
        /// by default.
        /// </summary>
        protected StructuralCurve.StructualType m_type;
        /// <summary>
        /// Outer cross sections ordered along the axis; left null when the public constructor
        /// receives fewer than two sections.
        /// </summary>
        protected List<AxisSection> m_sections;
        /// <summary>
        /// Axis curve interpolated through the sections; IsValid, linearInterpolation and every
        /// IGeoCurve member of this class read it.
        /// </summary>
        protected BrareRio.Revit.Geometry.IGeoCurve m_curve;
        /// <summary>
        /// Store a list of interior regions. Specially used whenever the system have holes.
        /// Each location of the interior loop is linked to external region boundary.
        /// Each item of the array corresponds to an interior region. Each region is defined by a list of locations.
        /// E.g.
        /// List<AxisSection> locations
        /// locations[0].m_interiorLoops.Count == 3
        /// locations[0].m_interiorLoops[0].Count == locations[8].m_interiorLoops[0].Count == locations[15].m_interiorLoops[0].Count
        /// where locations[0].m_interiorLoop[0] is a loop connected to locations[0].m_points
        /// </summary>
        private List<List<AxisSection>> m_innerLoops;

        /// <summary>
        /// tolerance used in internal procedures
        /// </summary>
        protected const double c_tol = 0.0001;
        protected const int c_maxLoops = 50;

        /// <summary>
        /// Span from the lowest to the highest section station; null when construction stopped
        /// early, which the Range property turns into an empty interval.
        /// </summary>
        protected Interval m_range;

        /// Consistency test returns true if a curve and at least two sections are available
        private bool IsConsisten { get { return m_curve != null && m_sections != null && m_sections.Count >= 2; } }

        /// <summary>
        /// Has at least one pair of adjacent sections where one is completely included in the other.
        /// </summary>
        public bool? HasDegeneracies { get; set; }

        /// <summary>
        /// provide a collection of locatioons for editing.
        /// Subclasses may redefine the source of the locations.
        /// </summary>
        protected virtual IEnumerable<SectionLocation> Locations
        {
            // Each stored AxisSection is cast to SectionLocation through Cast, which throws if an
            // item is not of that type.
            get { return m_sections.Cast<SectionLocation>(); }
        }

        #region C(s)-tor factories
        /// <summary>
        /// Stores the identifiers and casts the integer type to StructualType. With null or fewer
        /// than two sections it returns right after that, leaving sections, axis, interior loops
        /// and range null, so IsConsisten reports false.
        /// </summary>
        public StructuralCurve(List<AxisSection> sections, int id = 0, int elemType = (int)StructualType.Beam, int matId = 0, string axisId = "", int subId = 0)
        {
            m_id = id;
            m_subId = subId;
            m_matId = matId;
            m_axisId = axisId;
            m_type = (StructualType)elemType;
            HasDegeneracies = null;

            if (sections == null || sections.Count < 2)
            {
                return;
            }

            // Sections are normalised against c_tol before being stored, and the stored list is
            // what later geometry and station queries use.
            m_sections = StructuralHelper.preprocessAccordingRevitCurveTolerance(sections, c_tol);

            // The axis is interpolated from the list exactly as the caller passed it in.
            m_curve = StructuralHelper.createInterpolationCurve(sections);

            // init iloop
            m_innerLoops = new List<List<AxisSection>>();

            // init range for segmentation
            m_range = Interval.create(m_sections.Min(sc => sc.Station), m_sections.Max(sc => sc.Station));
        }

        /// <summary>
        /// protected c-tor to help clone
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="curve"></param>
        /// <param name="intrvl"></param>
        protected StructuralCurve(string axis, BrareRio.Revit.Geometry.IGeoCurve curve, BrareRio.Revit.Interval intrvl, int elemType = (int)StructualType.Beam, int id = 0, int subId = 0, int matId = 0)
        {
            // Starts with empty section and interior loop lists and takes the axis curve and range
            // as given; with no sections IsConsisten stays false until sections are added.
            m_axisId = axis;
            m_id = id;
            m_subId = subId;
            m_matId = matId;
            m_type = (StructualType)elemType;
            HasDegeneracies = null;
            m_sections = new List<AxisSection>();

            m_innerLoops = new List<List<AxisSection>>();

            m_curve = curve;
            m_range = intrvl;
        }
        #endregion

        public List<AxisSection> Sections { get { return m_sections; } }
        public List<List<AxisSection>> InnerLoops { get { return m_innerLoops; } }

        /// <summary>
        /// Property to get ID
        /// </summary>
        public string Id
        {
            get
            {
                // A non-zero sub id is appended with a dash: id 12 and subId 3 give "12-3", while
                // subId 0 gives "12".
                if (m_subId != 0)
                {
                    return string.Format("{0}-{1}", m_id, m_subId);
                }
                return m_id.ToString();
            }
        }

        public int MaterialId { get { return m_matId; } }
        public string AxisId { get { return m_axisId; } }

        /// <summary>
        /// Unlike Id, this returns the bare m_id without the sub id.
        /// </summary>
        public int SlnId { get { return m_id; } }

        /// <summary>
        /// Test of validity of crossections along the axis. Section position must be orthogonal to the centerline direction.
        /// </summary>
        /// <returns></returns>
        public virtual bool IsValid()
        {
            // Without an axis or without at least two sections, the check fails immediately.
            if (!IsConsisten)
            {
                return false;
            }

            // Every section origin must project onto the axis, and the axis tangent at the
            // projected parameter must not be orthogonal to the section normal; one failing
            // section makes the whole result false.
            var valid = m_sections.All(sc =>
            {
                var success = m_curve.project(sc.Origin, out var param);
                if (!success)
                {
                    return false;
                }

                var centreLineDir = m_curve.computeDerivatives(param).BasisX.Normalize();

                return !DBUtils.GeometryHelper.isOrthogonal(centreLineDir, sc.Normal);
            });

            return valid;
        }

        /// <summary>
        /// Retrieve the element type that is generally defined in ACIS format.
        /// This value indicates how the element axis can be defined as a straight line or must be derived from
        /// the section or profiles;
        /// </summary>
        public StructuralCurve.StructualType ElmentType { get { return m_type; } }

        /// <summary>
        /// return the axis longitudinal range where sections are defined.
        /// </summary>
        public Interval Range { get { return m_range ?? Interval.empty(); } }

        /// <summary>
        /// Converts the interpolated axis into a Revit Curve with the same tolerances that
        /// createSolidGeometryBySwept uses.
        /// </summary>
        public Curve approximateCurve()
        {
            return m_curve.toCurve(1e-08, false, 0.001);
        }

        public BrareRio.Revit.Geometry.IGeoCurve getBasisCurve()
        {
            return m_curve.clone();
        }

        /// <summary>
        /// Retrieve the origin of the section with the lowest (idx 0) or highest (idx 1) station.
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
        public XYZ getEndStation(int idx)
        {
            // idx 0 selects the section with the smallest station and idx 1 the largest, so the
            // sections need not be stored in station order; any other idx gives null.
            if (idx != 0 && idx != 1)
            {
                return null;
            }
            else if (idx != 0)
            {
                return m_sections.MaxBy(sc => sc.Station).Origin;
            }
            else
            {
                return m_sections.MinBy(sc => sc.Station).Origin;
            }
        }

        #region creation of solid geometry related to the structural line

        /// <summary>
        /// Returns the outer boundaries in section order, followed by the boundaries of each
        /// interior loop in loop order, or null when fewer than two sections are stored.
        /// </summary>
        public List<Revit.Geometry.PolyCurve> createSectionGeometry(bool includeInteriorLoops = true)
        {
            if (!IsConsisten)
            {
                return null;
            }

            var retval = m_sections.Select(sc => sc.Boundary).ToList();
            if (!includeInteriorLoops)
            {
                return retval;
            }

            foreach (var loop in m_innerLoops)
            {
                retval.AddRange(loop.Select(sc => sc.Boundary));
            }
            return retval;
        }

        /// <summary>
        /// Builds the outer solid, then subtracts each interior loop in turn. Each loop gets up to
        /// three attempts: as stored, after extendInteriorLoop, and finally with sections removed
        /// one at a time. A loop that fails every attempt is logged and skipped, so the remaining
        /// loops still cut.
        /// </summary>
        public Solid createSolidGeometry(SolidOptions op)
        {
            var solid = createSolidGeometry(m_sections, op);

            // With no outer solid, or no interior loops, there is nothing to subtract.
            if (solid == null || !m_innerLoops.Any())
            {
                return solid;
            }

            foreach (var loop in m_innerLoops)
            {
                try
                {
                    // create the interior loop
                    var sldLp = createSolidGeometry(loop, op);
                    if (sldLp == null)
                    {
                        continue;
                    }

                    // cut the solid form the interior loop
                    var cutOp = BooleanOperationsUtils.ExecuteBooleanOperation(solid, sldLp, BooleanOperationsType.Difference);
                    // A difference is kept only when it is non-null with positive volume, so a cut
                    // that would consume the whole solid leaves the previous solid in place.
                    if (cutOp != null && Utils.Math.isGreater(cutOp.Volume, 0.0))
                    {
                        solid = cutOp;
                    }
                }
                catch
                {
                    // try here to repair interior loop
                    Application.Instance.logWarning(string.Format("interior loop could not be substracted form SLN {0}.", m_id));

                    try
                    {
                        // if extending it does not works, interior loop is not valid
                        extendInteriorLoop(loop);

                        // create the interior loop
                        var sldLp = createSolidGeometry(loop, op);
                        if (sldLp == null)
                        {
                            continue;
                        }

                        // cut the solid form the interior loop
                        var cutOp = BooleanOperationsUtils.ExecuteBooleanOperation(solid, sldLp, BooleanOperationsType.Difference);
                        if (cutOp != null && Utils.Math.isGreater(cutOp.Volume, 0.0))
                        {
                            solid = cutOp;
                        }
                        Application.Instance.logMessage(string.Format("interior loop was extended and substracted form SLN {0}", m_id));
                    }
                    catch
                    {
                        try
                        {
                            // reduce loop cross sections
                            Application.Instance.logWarning(string.Format("Fail to create solid from interior loops {0}. Loop set will be reduced.", m_id));
                            Solid sldLp = null;

                            // At most 20 removals, and never so many that fewer than two sections
                            // remain: a loop of 5 sections allows 3 attempts, while a loop of 2
                            // allows none.
                            var nIt = Math.Min(20, loop.Count - 2);
                            // Works on a copy, so the stored loop keeps all of its sections.
                            var optloop = new List<AxisSection>(loop);
                            for (var ii = 0; ii < nIt; ii++)
                            {
                                try
                                {
                                    // Pairs each section with its successor and records the
                                    // station gap between them.
                                    var optset = optloop.Incremental((it0, it1) =>
                                    {
                                        var d = it1.Station - it0.Station;
                                        return new { sec = it1, d };
                                    }).ToList();

                                    // Dropping the last pair protects the final section, and the
                                    // first section is never the second item of a pair, so both
                                    // end sections always survive.
                                    optset.RemoveAt(optset.Count - 1);
                                    // The section that closes the smallest gap is removed. For
                                    // example, stations 0, 1, 1.2 and 3 give gaps 1, 0.2 and 1.8;
                                    // the last gap is discarded, and the section at 1.2 is
                                    // removed.
                                    var p = optset.MinBy(it => it.d);

                                    optloop.Remove(p.sec);

                                    sldLp = createSolidGeometry(optloop, op);
                                    // Stops at the first reduced loop that yields a solid; a throw
                                    // resets sldLp to null and the next removal is tried.
                                    if (sldLp != null)
                                    {
                                        break;
                                    }
                                }
                                catch
                                {
                                    sldLp = null;
                                }
                            }

                            var cutOp = BooleanOperationsUtils.ExecuteBooleanOperation(solid, sldLp, BooleanOperationsType.Difference);
                            if (cutOp != null && Utils.Math.isGreater(cutOp.Volume, 0.0))
                            {
                                solid = cutOp;
                            }
                        }
                        catch
                        {
                            Application.Instance.logError(string.Format("interior loop could not be substracted form SLN {0}.", m_id));
                        }
                    }
                }
            }

            return solid;
        }

        /// <summary>
        /// Builds one loft per pair of consecutive outer sections, unioned where possible, then
        /// subtracts every segment piece of each interior loop from every outer piece. A cut is
        /// kept only when it leaves positive volume.
        /// </summary>
        public List<Solid> createSolidGeometryBySegments(SolidOptions op)
        {
            var solids = createSolidGeometryBySegments(m_sections, op);

            // A missing or empty outer result, or the absence of interior loops, returns the
            // pieces unchanged.
            if (solids == null || !solids.Any() || !m_innerLoops.Any())
            {
                return solids;
            }

            foreach (var loop in m_innerLoops)
            {
                var lset = createSolidGeometryBySegments(loop, op);
                if (lset != null)
                {
                    for (var ii = 0; ii < solids.Count; ii++)
                    {
                        foreach (var lit in lset)
                        {
                            // cut the solid form the interior loop
                            var cutOp = BooleanOperationsUtils.ExecuteBooleanOperation(solids[ii], lit, BooleanOperationsType.Difference);
                            if (cutOp != null && Utils.Math.isGreater(cutOp.Volume, 0.0))
                            {
                                solids[ii] = cutOp;
                            }
                        }
                    }
                }
            }

            return solids;
        }

        /// <summary>
        /// More than two sections of a SectionVariable member go through linearInterpolation;
        /// everything else, including any two-section set, is lofted directly.
        /// </summary>
        private Solid createSolidGeometry(List<AxisSection> csSet, SolidOptions op)
        {
            if (m_type.HasFlag(StructualType.SectionVariable) && csSet.Count > 2)
            {
                return createSolidGeometryByLinearInterpolation(csSet, op);
            }
            else
            {
                return createSolidGeometryByLoft(csSet, op);
            }
        }

        /// <summary>
        /// Replaces each section's boundary with the loop computed by linearInterpolation, pairing
        /// sections and loops by position, then lofts through those loops. The sections in csSet
        /// are modified in place.
        /// </summary>
        private Solid createSolidGeometryByLinearInterpolation(List<AxisSection> csSet, SolidOptions op)
        {
            var loops = linearInterpolation(csSet);

            if (loops == null)
            {
                return null;
            }

            foreach (var it in csSet.Zip(loops, (cs, loop) => new { cs, loop }))
            {
                it.cs.updateBoundary(it.loop, false);
            }

            var curveLoops = new List<CurveLoop>();
            foreach (var loop in loops)
            {
                // Loops that come back null from CurveLoop.Create are left out of the loft.
                var cl = CurveLoop.Create(loop);
                if (cl != null)
                {
                    curveLoops.Add(cl);
                }
            }
            var solid = GeometryCreationUtilities.CreateLoftGeometry(curveLoops, op);
            return solid;
        }

        /// <summary>
        /// Computes a boundary for every section by blending between the first and last sections
        /// only. Both end sections are moved onto a straight line along X that has the axis curve's
        /// length, and a solid is swept-blended between them (or lofted if that throws). Each
        /// section's boundary is read back as the planar face of that solid at the section's
        /// distance along the axis, then moved back to the section's own origin and orientation.
        /// Returns null when an end profile or the blended solid cannot be built.
        /// </summary>
        private List<List<Curve>> linearInterpolation(List<AxisSection> csSet)
        {
            // create transform to local crosssection
            var cLen = m_curve.length();
            var centreLine_DirX = XYZ.BasisX;
            // The straight reference line runs from the origin to (cLen, 0, 0), so a distance
            // along the real axis maps to an X coordinate.
            var centreLine = Line.CreateBound(XYZ.Zero, centreLine_DirX * cLen);

            var csRefSet = new List<AxisSection>() { csSet.First(), csSet.Last() };
            var crossSections = new List<CurveLoop>();

            for (var ii = 0; ii < 2; ii++)
            {
                var cs = csRefSet[ii];
                // Index 0 moves the first section to the line start and index 1 moves the last
                // section to the line end.
                var xform = Transform.CreateTranslation(centreLine.GetEndPoint(ii) - cs.Origin);
                if (!DBUtils.GeometryHelper.isParallel(cs.Normal, centreLine_DirX))
                {
                    var mxform = Revit.Geometry.GeomFunc.matchTransformation(cs.Normal, centreLine_DirX, cs.Origin);
                    // Multiply applies mxform first: the section is rotated about its origin until
                    // its normal points along X, then translated onto the line end.
                    xform = xform.Multiply(mxform);
                }

                var cloop = cs.Boundary.createTransformed(xform).toCurveLoop();
                if (cloop != null)
                {
                    crossSections.Add(cloop);
                }
            }

            if (crossSections.Count < 2)
            {
                return null;
            }

            var Parameters = new List<double>(2) { 0, cLen };

            //
            //  note how the cross sections must be defined by a single perimeter. this is a requirement in the revit
            //  sweep blend algorithm. additionally each cross section must have the same number of sweep curves. this is true unless
            //  changes in number of curves is intentional RVT will map one curve to all those in the other (1 to 2)
            //
            var vertices = new List<VertexPair>();
            for (var ii = 0; ii < crossSections.First().Count(); ii++)
            {
                vertices.Add(new VertexPair(ii, ii));
            }
            var vertexSet = new List<ICollection<VertexPair>>(1) { vertices };

            Solid solid;
            try
            {
                solid = GeometryCreationUtilities.CreateSweptBlendGeometry(centreLine, Parameters, crossSections, vertexSet);
            }
            catch
            {
                // If the swept blend throws, a plain loft between the two end profiles is used,
                // with solid options that carry invalid element ids.
                solid = GeometryCreationUtilities.CreateLoftGeometry(crossSections, new SolidOptions(ElementId.InvalidElementId, ElementId.InvalidElementId));
            }
            if (solid == null)
            {
                return null;
            }

            var retval = new List<List<Curve>>();
            foreach (var cs in csSet)
            {
                // Sections whose origin does not project onto the axis get no loop, so the
                // returned list can be shorter than csSet.
                if (!m_curve.project(cs.Origin, out double cParam))
                {
                    continue;
                }

                XYZ csPoint;
                var intPoint = false;
                // cParam is compared with 0 and 1 using c_tol, treating it as a normalised
                // parameter. Interior sections are placed at their arc length from the axis start,
                // so a section halfway along a 10-unit axis lands at X = 5.
                if (!Utils.Math.isEqual(cParam, 0.0, c_tol) && !Utils.Math.isEqual(cParam, 1.0, c_tol))
                {
                    var csDist = GeomFunc.computeDistanceInCurve(m_curve, 0.0, cParam);
                    csPoint = centreLine.Evaluate(csDist, false);
                }
                else
                {
                    // End sections are evaluated exactly at the line's normalised ends, and the
                    // end near 1 is flagged so that its face curves are reversed.
                    intPoint = cParam > 0.5;
                    csPoint = centreLine.Evaluate(intPoint ? 1 : 0, true);
                }

                var cen = Plane.CreateByNormalAndOrigin(centreLine_DirX, csPoint);

                // The blended solid is cut by a plane normal to X at csPoint to find the face
                // there; sections without such a face are skipped.
                var csFace = GeomFunc.defineFaceAt(solid, cen);
                if (csFace == null)
                {
                    continue;
                }

                var csFc = new Sof_Face<Face>(csFace);
                // At the far end the face curves are reversed both individually and in order,
                // flipping the loop direction to match the other sections.
                var csCurves = intPoint ? csFc.OuterCurves.Select(cv => cv.CreateReversed()).Reverse().ToList() : csFc.OuterCurves;
                var projectedCurves = GeomFunc.projectCurves2Plane(csCurves, out Transform proj);

                // In the projected 2D loop, the vertex nearest the bounding box's lower corner
                // becomes the start point, so every returned loop begins at a comparable corner
                // and the lofted curves line up.
                var bbx = new BoundingBox2d(projectedCurves);
                var min = bbx.min();

                var csPoint2 = projectedCurves.OrderBy(uv => uv.DistanceTo(min)).First();

                csCurves = GeomFunc.arrangeWRTpoint(csCurves, proj.Inverse.OfPoint(new XYZ(csPoint2.U, csPoint2.V, 0.0))).ToList();

                var xForm = Transform.CreateTranslation(cs.Origin - csPoint);

                if (!DBUtils.GeometryHelper.isParallel(cs.Normal, centreLine_DirX))
                {
                    // Reverses the earlier mapping: X is rotated onto the section normal about
                    // csPoint, then csPoint is translated to the section origin.
                    var mxform = Revit.Geometry.GeomFunc.matchTransformation(centreLine_DirX, cs.Normal, csPoint);
                    xForm = xForm.Multiply(mxform);
                }

                csCurves = csCurves.Select(cv => cv.CreateTransformed(xForm)).ToList();
                retval.Add(csCurves);
            }
            return retval;
        }

        /// <summary>
        /// Sweeps between the first and last section boundaries along the approximated axis. A
        /// single section serves as both ends, and an empty set, or boundaries that do not convert,
        /// give null.
        /// </summary>
        private Solid createSolidGeometryBySwept(List<AxisSection> csSet, SolidOptions op)
        {
            var bs = m_curve.toCurve(1e-08, false, 0.001);

            var loops = csSet.Take(1).Concat(csSet.Skip(csSet.Count - 1))
                        .Select(cs => cs.Boundary.toCurveLoop())
                        .Where(it => it != null).ToList();
            if (!loops.Any())
            {
                return null;
            }

            // sweep profile
            var parameters = new List<double>(2) { bs.ComputeRawParameter(0.0), bs.ComputeRawParameter(1.0) };

            //
            //  note how the cross sections must be defined by a single perimeter. this is a requirement in the revit
            //  sweep blend algorithm. additionally each cross section must have the same number of sweep curves. this is true unless
            //  changes in number of curves is intentional RVT will map one curve to all those in the other (1 to 2)
            //
            var vertices = new List<VertexPair>();
            for (var ii = 0; ii < loops.First().Count(); ii++)
            {
                vertices.Add(new VertexPair(ii, ii));
            }
            var vertexSet = new List<ICollection<VertexPair>>(1) { vertices };


            var solid = GeometryCreationUtilities.CreateSweptBlendGeometry(bs, parameters, loops, vertexSet, op);
            return solid;
        }

        /// <summary>
        /// Runs it passes over every outer and interior section, removing collinear segments from
        /// each boundary and rebuilding the boundary from the remaining curves; each pass works on
        /// the result of the previous one. With it at 0 or below, nothing changes.
        /// </summary>
        public void reduceCrossSectionGeometry(int it = 2)
        {
            for (var ii = 0; ii < it; ii++)
            {
                // to brute force (in this case two standard error message cannot create sweeps with extra limit points and collinear seg.
                foreach (var cs in m_sections)
                {
                    cs.Boundary.removeCollinerarSegments();
                    cs.updateBoundary(cs.Boundary.Curves.ToList(), false);
                }

                foreach (var itermList in m_innerLoops)
                {
                    foreach (var cs in itermList)
                    {
                        cs.Boundary.removeCollinerarSegments();
                        cs.updateBoundary(cs.Boundary.Curves.ToList(), false);
                    }
                }
            }
        }

        /// <summary>
        /// Lofts through all boundaries that convert to a curve loop and drops those that do not;
        /// returns null when none convert.
        /// </summary>
        private Solid createSolidGeometryByLoft(List<AxisSection> csSet, SolidOptions op)
        {
            //
            //  note how the cross sections must be defined by a single perimeter. this is a requirement in the revit
            //  sweep blend algorithm. additionally each cross section must have the same number of sweep curves. this is true unless
            //  changes in number of curves is intentional RVT will map one curve to all those in the other (1 to 2)
            //
            var loops = csSet.Select(cs => cs.Boundary.toCurveLoop()).Where(it => it != null).ToList();

            if (!loops.Any())
            {
                return null;
            }

            var solid = GeometryCreationUtilities.CreateLoftGeometry(loops, op);

            return solid;
        }

        /// <summary>
        /// Lofts each consecutive pair of sections separately, and a pair with a boundary that does
        /// not convert yields no piece. The pieces are then unioned into one solid, skipping any
        /// union that is null or has no volume. If a union throws, the unjoined pieces are returned
        /// instead; the result is null when no piece was built.
        /// </summary>
        private List<Solid> createSolidGeometryBySegments(List<AxisSection> csSet, SolidOptions op)
        {
            var solids = csSet.Incremental((it0, it1) => new List<CurveLoop>() { it0.Boundary.toCurveLoop(), it1.Boundary.toCurveLoop() })
                                    .Select(set =>
                                    {
                                        if (!set.All(lp => lp != null))
                                        {
                                            return null;
                                        }
                                        return GeometryCreationUtilities.CreateLoftGeometry(set, op);
                                    }).Where(it => it != null);
            if (!solids.Any())
            {
                return null;
            }

            // boolean operations!
            var union = new List<Solid>();
            try
            {
                var sldResult = solids.First();
                foreach (var it in solids.Skip(1))
                {
                    var unionOp = BooleanOperationsUtils.ExecuteBooleanOperation(sldResult, it, BooleanOperationsType.Union);
                    if (unionOp != null && Utils.Math.isGreater(unionOp.Volume, 0.0))
                    {
                        sldResult = unionOp;
                    }
                }
                union.Add(sldResult);
            }
            catch (Exception ex)
            {
                Application.Instance.logWarning(string.Format("Cannot compute Solid Union for SLN {0}. {1}", m_id, ex.Message));
                union = solids.ToList();
            }

            return union;
        }

        #endregion


        /// <summary>
        /// determine whether the current structural curve is defining an internal loop for other set. 
        /// Both set must have orthogonal plane with origins and boundaries spatially aligned
        /// to provide a set of loops/
        /// </summary>
        /// <returns></returns>
        public bool definesInteriorLoop(StructuralCurve other)
        {
            // Beyond matching origins, every boundary point of other's section must lie in the
            // planar region of this curve's section at the same index, tested in that section's
            // plane with a 1e-08 tolerance. Pairing stops at the shorter list.
            if (!hasSameLocation(other))
            {
                return false;
            }

            var val = m_sections.Zip(other.m_sections, (a, b) => new { a, b })
                         .All(it => it.b.Boundary.Points.All(pt => DBUtils.CurveGeometryHelper.isPointInPlanarRegion(pt, it.a.Boundary.Points.ToList(), it.a.Normal, 1e-08)));

            return val;
        }

        public bool hasSameLocation(StructuralCurve other)
        {
            // Origins are compared pairwise by index within c_tol. Extra sections in the longer
            // list are not checked, and an empty list on either side gives true.
            var val = m_sections.Zip(other.Sections, (a, b) => new { a, b })
                                .All(it => it.a.Origin.IsEqual(it.b.Origin, c_tol));

            return val;
        }

        /// <summary>
        /// Takes other's section list as a new interior loop, then clears other's axis and sections
        /// so other no longer passes IsConsisten. If the first existing loop has matching end
        /// stations and end areas within 0.01, and other's start or end boundary point lies inside
        /// that loop, other counts as a duplicate: it is still emptied, but nothing is added. Only
        /// the first loop is compared.
        /// </summary>
        public void setAsInteriorLoop(StructuralCurve other)
        {
            var locations = other.m_sections;

            if (m_innerLoops.Any() &&
                Utils.Math.isEqual(locations.First().Station, m_innerLoops[0].First().Station, 0.01) &&
                Utils.Math.isEqual(locations.Last().Station, m_innerLoops[0].Last().Station, 0.01) &&
                Utils.Math.isEqual(locations.First().area(), m_innerLoops[0].First().area(), 0.01) &&
                Utils.Math.isEqual(locations.Last().area(), m_innerLoops[0].Last().area(), 0.01))
            {
                var loop = m_innerLoops[0];

                if (DBUtils.CurveGeometryHelper.isPointInPlanarRegion(locations.First().Boundary.Points.First(),
                                                                       loop.First().Boundary.Curves.ToList()) ||
                   DBUtils.CurveGeometryHelper.isPointInPlanarRegion(locations.Last().Boundary.Points.First(),
                                                                      loop.Last().Boundary.Curves.ToList()))
                {
                    other.m_curve = null;
                    other.m_sections = null;
                    return;
                }
            }
            m_innerLoops.Add(locations);

            other.m_curve = null;
            other.m_sections = null;
        }

        /// <summary>
        /// With an index, missing loops are created empty up to that index (index 2 on an empty set
        /// adds three lists), the sections are appended, and the loop is re-normalised with c_tol.
        /// Without an index, the sections join the loop whose last section's first node matches
        /// their first section's first node, skipping that shared section. Otherwise they start a
        /// new loop, and the caller's list itself becomes that loop.
        /// </summary>
        public void appendToInteriorLoop(List<AxisSection> interior, int? loopIdx = null)
        {
            if (loopIdx != null)
            {
                while (m_innerLoops.Count <= loopIdx.Value)
                {
                    m_innerLoops.Add(new List<AxisSection>());
                }

                m_innerLoops[loopIdx.Value].AddRange(interior);
                m_innerLoops[loopIdx.Value] = StructuralHelper.preprocessAccordingRevitCurveTolerance(m_innerLoops[loopIdx.Value], c_tol);
                return;
            }

            if (!m_innerLoops.Any())
            {
                m_innerLoops.Add(interior);
                return;
            }

            // get matches
            var matchIdx = m_innerLoops.FindIndex(it => it.Last().Nodes.First().IsEqual(interior.First().Nodes.First(), c_tol));
            if (matchIdx >= 0)
            {
                m_innerLoops[matchIdx].AddRange(interior.Skip(1));
                return;
            }

            // otherwise create a new loop
            m_innerLoops.Add(interior);
        }

        /// <summary>
        /// Applies extendInteriorLoop to every stored interior loop.
        /// </summary>
        private void extendInteriorLoops()
        {
            foreach (var loop in m_innerLoops)
            {
                extendInteriorLoop(loop);
            }
        }

        /// <summary>
        /// Replaces the first entry with its transform moved 1.0 against its normal and the last
        /// entry with its transform moved 1.0 along its normal, so the loop reaches further past
        /// each end. With a single section, both moves apply to the same entry and cancel out.
        /// </summary>
        public void extendInteriorLoop(List<AxisSection> interior)
        {
            // arbitrary distance to extend
            var extDist = 1.0;

            interior[0] = interior[0].transform(Transform.CreateTranslation(-interior[0].Normal * extDist));

            var id = interior.Count - 1;
            interior[id] = interior[id].transform(Transform.CreateTranslation(interior[id].Normal * extDist));
        }

        public int numberOfSections() { return m_sections.Count; }
        public AxisSection getSectionAt(int i)
        {
            // Returns null for an index outside the list instead of throwing.
            if (i >= m_sections.Count || i < 0)
            {
                return null;
            }
            return m_sections[i];
        }

        #region creation of adaptive geometry

        /// <summary>
        /// Name fragment for outer profile families; interior loops use
        /// s_crossSectionInnerLoopNameId with the loop index appended, such as
        /// CrossSection_Interior_0.
        /// </summary>
        protected static readonly string s_crossSectionNameId = "CrossSection";
        private static readonly string s_crossSectionInnerLoopNameId = "CrossSection_Interior";

        /// <summary>
        /// First creates the reference points, centre line and material in the family document. If
        /// that step returns null, the document was already closed there; it is closed here too if
        /// still valid, and the ref argument is set to null for the caller. The outer sections then
        /// become a solid form and each interior loop a void form, and a failed loop is retried
        /// once after extendInteriorLoop. Returns the outer form whatever happens to the loops.
        /// </summary>
        public virtual Form createAdaptiveGeometry(Autodesk.Revit.ApplicationServices.Application app, ParametricModelImportOptions op, ref Document scvDocument)
        {
            var updRefPt = ElementId.InvalidElementId;
            if (scvDocument == null)
            {
                return null;
            }

            try
            {
                var references = createReferenceElementsInFamily(scvDocument, m_sections, op);
                if (references != null)
                {
                    // updRefPt receives the material id from the third tuple item and is later
                    // passed on as the form material.
                    updRefPt = references.Item3;
                }
                else
                {
                    if (scvDocument.IsValidObject)
                    {
                        scvDocument.Close(false);
                    }
                    scvDocument = null;
                }
            }
            catch (Exception e)
            {
                // An exception here is only logged; the document stays open and forms are still
                // attempted with an invalid material id.
                Application.Instance.logWarning(string.Format("Cannot create Structural Curve objects in Axis {0}-{1}.{2}", AxisId, m_id, e.Message));
            }

            if (scvDocument == null)
            {
                return null;
            }

            var form = createAdaptiveGeometry(m_sections, app, op, s_crossSectionNameId, updRefPt, true, ref scvDocument);
            if (form == null || !m_innerLoops.Any())
            {
                return form;
            }

            for (var ii = 0; ii < m_innerLoops.Count; ii++)
            {
                var csSet = m_innerLoops[ii];
                // When an interior loop has as many sections as the outer set, each interior
                // section takes the reference point id that createReferenceGeometry stored on the
                // outer section at the same index, so its profile is hosted on that outer point.
                if (csSet.Count == m_sections.Count)
                {
                    for (var jj = 0; jj < m_sections.Count; jj++)
                    {
                        csSet[jj].ReferencePointId = m_sections[jj].ReferencePointId;
                    }
                }

                try
                {
                    var formLp = createAdaptiveGeometry(csSet, app, op, string.Format("{0}_{1}", s_crossSectionInnerLoopNameId, ii), updRefPt, false, ref scvDocument);
                    if (formLp == null)
                    {
                        Application.Instance.logWarning(string.Format("interior loop could not be created from SLN {0}{1}.", AxisId, m_id));
                    }
                }
                catch (Exception e)
                {
                    Application.Instance.logWarning(string.Format("interior loop could not be created from SLN {0}{1}.{2}", AxisId, m_id, e.Message));

                    try
                    {
                        // if extending it does not works, interior loop is not valid
                        extendInteriorLoop(csSet);

                        var formLp = createAdaptiveGeometry(csSet, app, op, string.Format("{0}_{1}", s_crossSectionInnerLoopNameId, ii), updRefPt, false, ref scvDocument);
                        if (formLp == null)
                        {
                            Application.Instance.logWarning(string.Format("Extended interior loop could not be created from SLN {0}{1}.", AxisId, m_id));
                        }
                    }
                    catch
                    {
                        Application.Instance.logError(string.Format("Extended interior loop could not be generated form SLN {0}.", m_id));
                    }
                }
            }
            return form;
        }

        protected virtual Form createAdaptiveGeometry(List<AxisSection> csSet, Autodesk.Revit.ApplicationServices.Application app,
                                              ParametricModelImportOptions op, string CSname, ElementId matId, bool isSolid, ref Document scvDocument)
        {
            // Tries up to five variants: a single loft, a segmented loft, a reversed clone, a
            // clone with collinear segments removed, and that reduced clone reversed and lofted by
            // segments. Each attempt runs only when the one before it throws, and a null result
            // without an exception ends the chain. The reduction is applied to a clone, so this
            // curve's sections keep their boundaries. Each failure is logged, and the result is
            // null if all fail.
            Form form = null;
            try
            {
                form = createAdaptiveGeometry(csSet, app, scvDocument, isSolid, false, op.CrossSectionMode, CSname, matId);
            }
            catch (Exception e)
            {
                Application.Instance.logWarning(string.Format("Cannot generate Adaptive geometry for axis {0} - {1}. {2} \n {3}", AxisId, Id, e.Message, e.StackTrace.ToString()));

                try
                {
                    form = createAdaptiveGeometry(csSet, app, scvDocument, isSolid, true, op.CrossSectionMode, CSname, matId);
                }
                catch (Exception exSeg)
                {
                    Application.Instance.logError(string.Format("Cannot generate Adaptive segmented geometry for axis {0} - {1}. {2} \n {3}", AxisId, Id, exSeg.Message, exSeg.StackTrace.ToString()));

                    StructuralCurve copy = this.clone() as StructuralCurve;
                    try
                    {
                        StructuralCurve reversed = copy.createReversed() as StructuralCurve;
                        form = reversed.createAdaptiveGeometry(reversed.m_sections, app, scvDocument, isSolid, false, op.CrossSectionMode, CSname, matId);
                    }
                    catch (Exception ex)
                    {
                        Application.Instance.logError(string.Format("Cannot generate Adaptive reduced geometry for axis {0} - {1}. {2} \n {3}", AxisId, Id, ex.Message, ex.StackTrace.ToString()));

                        try
                        {
                            copy.reduceCrossSectionGeometry();
                            form = copy.createAdaptiveGeometry(copy.m_sections, app, scvDocument, isSolid, false, op.CrossSectionMode, CSname, matId);
                        }
                        catch (Exception exc)
                        {
                            Application.Instance.logError(string.Format("Cannot generate Adaptive reversed reduced geometry for axis {0} - {1}. {2} \n {3}", AxisId, Id, exc.Message, exc.StackTrace.ToString()));

                            try
                            {
                                StructuralCurve reversed = copy.createReversed() as StructuralCurve;
                                form = reversed.createAdaptiveGeometry(reversed.m_sections, app, scvDocument, isSolid, true, op.CrossSectionMode, CSname, matId);
                            }
                            catch (Exception x)
                            {
                                Application.Instance.logError(string.Format("Cannot generate Adaptive reversed segmented geometry for axis {0} - {1}. {2} \n {3}", AxisId, Id, x.Message, x.StackTrace.ToString()));
                            }
                        }
                    }
                }
            }

            return form;
        }

        private Form createAdaptiveGeometry(List<AxisSection> csSet, Autodesk.Revit.ApplicationServices.Application app, Document modelFamily,
                                             bool isSolid, bool bySeg, ParametricCrossSectionMode mode, string CSname, ElementId matId)
        {
            // Same dispatch as the solid path: a SectionVariable member with more than two
            // sections is interpolated first, and everything else is lofted directly.
            if (m_type.HasFlag(StructualType.SectionVariable) && csSet.Count > 2)
            {
                return createAdaptiveGeometryByLinearInterpolation(csSet, app, modelFamily, isSolid, bySeg, mode, CSname, matId);
            }
            else
            {
                return createAdaptiveGeometryByLoft(csSet, app, modelFamily, isSolid, bySeg, mode, CSname, matId);
            }
        }

        private Form createAdaptiveGeometryByLoft(List<AxisSection> csSet, Autodesk.Revit.ApplicationServices.Application app, Document modelFamily,
                                            bool isSolid, bool bySeg, ParametricCrossSectionMode mode, string CSname, ElementId matId)
        {
            // Prepares profile families for the sections, then places and lofts them; returns null
            // for an empty set or when no profile could be prepared.
            if (!csSet.Any())
            {
                return null;
            }

            var refs = createMasterProfiles(csSet, modelFamily, app, CSname, mode);
            if (refs == null || !refs.Item1.Any())
            {
                return null;
            }

            var form = createParametricModel(refs, app, modelFamily, isSolid, matId, mode, bySeg);
            return form;
        }

        private Tuple<List<ParametricSectionData>, Dictionary<List<ParametricSectionData.Quadrant>, Document>> createMasterProfiles(List<AxisSection> csSet,
                                                                                           Document scvDocument,
                                                                                           Autodesk.Revit.ApplicationServices.Application app,
                                                                                           string nameId,
                                                                                           ParametricCrossSectionMode mode = ParametricCrossSectionMode.ReferencePoints)
        {
            var cis = new List<ParametricSectionData>();

            // Profile documents are keyed by their quadrant list through MultiKeyComparer rather
            // than by list reference.
            var profileFams = new Dictionary<List<ParametricSectionData.Quadrant>, Document>(new Revit.Infra.MultiKeyComparer<ParametricSectionData.Quadrant>());
            var csFams = new Dictionary<string, Family>();
            var collected = scvDocument.collectElements<Family>();
            // Families already in the document are indexed by name, and newly loaded ones are
            // added, so a name already present is not loaded a second time.
            collected.ForEach(it => csFams[it.Name] = it);

            try
            {
                foreach (var itCs in csSet)
                {
                    var cdCs = mode == ParametricCrossSectionMode.ReferencePointPlanes ? new List<ParametricSectionData.Quadrant>(1) { ParametricSectionData.Quadrant.I } : itCs.getNodeSequenceQuadrants();
                    // The quadrant sequence is joined into text and passed through encodeASCII
                    // before it becomes part of the family name.
                    var cdInt = string.Join("", cdCs.Select(it => it.ToString())).encodeASCII();

                    // create crossSection master fam
                    var famName = string.Format("{0}_{1}_{2}-{3}-{4}", StructuralHelper.s_AppID, nameId, AxisId, Id, cdInt);
                    if (!csFams.TryGetValue(famName, out Family locFam))
                    {
                        // create parameteric model
                        if (!profileFams.TryGetValue(cdCs, out Document mFam))
                        {
                            mFam = itCs.createCrossSectionAsParametricFamily(app, mode, famName, InfraExtension.getProfileTemplateName());
                            if (mFam != null)
                            {
                                profileFams[cdCs] = mFam;
                            }
                        }

                        if (mFam == null)
                        {
                            continue;
                        }

                        // load
                        locFam = loadCrossSectionProfile(scvDocument, mFam);
                        if (locFam != null)
                        {
                            csFams[locFam.Name] = locFam;
                        }
                    }

                    if (locFam != null)
                    {
                        var it = new ParametricSectionData()
                        {
                            CS = itCs,
                            ParametricFamily = locFam,
                            Code = cdCs
                        };

                        cis.Add(it);
                    }
                }
            }
            catch (Exception e)
            {
                // An exception stops the loop, but the sections collected so far and the documents
                // created so far are still returned.
                Application.Instance.logWarning(string.Format("Cannot create master parametric section for SLN {0}. {1}", m_id, e.Message));
            }
            return new Tuple<List<ParametricSectionData>, Dictionary<List<ParametricSectionData.Quadrant>, Document>>(cis, profileFams);
        }

        private Form createParametricModel(Tuple<List<ParametricSectionData>, Dictionary<List<ParametricSectionData.Quadrant>, Document>> csSet,
                                           Autodesk.Revit.ApplicationServices.Application app, Document scvDocument,
                                           bool isSolid, ElementId matId, ParametricCrossSectionMode mode, bool bySeg)
        {
            // Builds the form, then closes every profile document in Item2 without saving, whether
            // or not the build succeeded, because the profiles are already loaded into the family
            // document. A Revit InvalidOperationException is logged and rethrown as
            // System.InvalidOperationException for the retry chain to catch; any other exception
            // is logged, and null is returned.
            Form scv = null;
            try
            {
                scv = createParametricModelInFamily(scvDocument, csSet.Item1, isSolid, matId, mode, bySeg);
                if (scv == null)
                {
                    Application.Instance.logWarning(string.Format("Cannot create parametric model for Structural Curve {0}.", m_id));
                    return null;
                }

            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException iOpEx)
            {
                Application.Instance.logWarning(string.Format("Cannot create master parametric model for SLN {0}. {1} \n {2}", m_id, iOpEx.Message, iOpEx.StackTrace.ToString()));
                throw new InvalidOperationException(iOpEx.Message);
            }
            catch (Exception excpt)
            {
                Application.Instance.logWarning(string.Format("Cannot create master parametric model for SLN {0}. {1}", m_id, excpt.Message));
            }
            finally
            {
                // close kernel, profile families were loaded and instatiated as components. the related docuument is no longer required.
                foreach (var csFam in csSet.Item2)
                {
                    if (csFam.Value.IsValidObject)
                    {
                        csFam.Value.Close(false);
                    }
                }
            }

            return scv;
        }

        private Form createParametricModelInFamily(Document scvDocument, List<ParametricSectionData> csSet, bool isSolid, ElementId matId, ParametricCrossSectionMode mode, bool bySeg)
        {
            // Places the profiles and lofts them inside one transaction; if no profile was placed,
            // it rolls back and returns null. The material is set only for a valid id and a
            // writable parameter, and the transaction commits even when the loft returned null.
            Form form = null;
            using (var tr = new Revit.Infra.InfraImportTransaction(scvDocument, "createCrossSectionAsParametricFamily"))
            {
                tr.Start();
                var placedRefs = placeParametricProfile(scvDocument, csSet, mode);
                if (placedRefs == null || !placedRefs.Any())
                {
                    tr.RollBack();
                    return null;
                }

                form = createParametricGeometryByLoft(scvDocument, placedRefs, isSolid, bySeg);
                if (form != null && matId != null && matId.IntegerValue != ElementId.InvalidElementId.IntegerValue)
                {
                    var paramMaterial = form.get_Parameter(BuiltInParameter.MATERIAL_ID_PARAM);
                    if (paramMaterial != null && !paramMaterial.IsReadOnly)
                    {
                        paramMaterial.Set(matId);
                    }
                }

                tr.Commit();
            }
            return form;
        }

        /// <summary>
        /// protect method against invalid case when no geometry is generated.
        /// </summary>
        /// <param name="fDoc"></param>
        /// <param name="instances"></param>
        /// <param name="isSolid"></param>
        /// <returns></returns>
        protected Form createParametricGeometryByLoft(Document fDoc, List<FamilyInstance> instances, bool isSolid, bool bySegments = false)
        {
            // Each profile instance becomes its own reference array, giving one loft profile per
            // instance in placement order.
            var refArrayArray = new ReferenceArrayArray();
            foreach (var cs in instances)
            {
                var refArr = new ReferenceArray();
                refArr.Append(new Reference(cs));
                refArrayArray.Append(refArr);
            }

            // protect method against invalid case when no geometry is generated.
            if (refArrayArray.Size <= 0)
            {
                return null;
            }

            // In segment mode, one loft is made for each consecutive pair of instances, and only
            // the first form is returned, although every pair's form is created in the document.
            if (bySegments)
            {
                var forms = createParametricGeometryBySegments(fDoc, instances, isSolid);
                if (forms == null || !forms.Any())
                {
                    return null;
                }
                return forms.First();
            }

            // NewLoftForm builds a solid form when isSolid is true and a void form otherwise.
            var form = fDoc.FamilyCreate.NewLoftForm(isSolid, refArrayArray);

            return form;
        }

        protected List<Form> createParametricGeometryBySegments(Document fDoc, List<FamilyInstance> instances, bool isSolid)
        {
            // Calls createParametricGeometryByLoft on each consecutive pair with bySegments left
            // false, so it does not recurse; pairs that yield no form are dropped.
            var forms = instances.Incremental((it0, it1) => new List<FamilyInstance>() { it0, it1 })
                                  .Select(set => createParametricGeometryByLoft(fDoc, set, isSolid)).Where(it => it != null).ToList();
            return forms;
        }

        private List<FamilyInstance> placeParametricProfile(Document scvDocument, List<ParametricSectionData> csSet, ParametricCrossSectionMode mode)
        {
            // Places one instance per section that has a family, fetching each family's symbol
            // once and caching it by family id. A section whose symbol is missing is skipped, and
            // an instance is returned only if its parameters were set.
            var symbols = new Dictionary<int, FamilySymbol>();
            var retval = new List<FamilyInstance>();
            foreach (var entry in csSet)
            {
                if (entry.ParametricFamily != null)
                {
                    if (!symbols.TryGetValue(entry.ParametricFamily.Id.IntegerValue, out FamilySymbol symbol))
                    {
                        symbol = entry.ParametricFamily.getFamilySymbol(true);
                        if (symbol == null)
                        {
                            continue;
                        }
                        symbols[entry.ParametricFamily.Id.IntegerValue] = symbol;
                    }

                    var instance = placeParametricProfile(scvDocument, symbol, entry.CS);
                    if (instance != null && setParametricValues(instance, entry.CS, mode))
                    {
                        retval.Add(instance);
                    }
                }
            }
            return retval;
        }

        private bool setParametricValues(FamilyInstance instance, AxisSection cs, ParametricCrossSectionMode mode)
        {
            // Circular sections set only a radius. Other sections write each point of the
            // getOriginalBoundary profile except the last into the U/V parameter pair of the same
            // index, using Y as U and Z as V. ReferencePointPlanes mode keeps signs, while other
            // modes use absolute values, so Y = -0.3 and Z = 0.5 give U = 0.3 and V = 0.5. A
            // missing parameter pair logs an error and returns false.
            if (cs.isCircularSection())
            {
                return setParametricValues4Circle(instance, cs);
            }

            var profile = cs.getOriginalBoundary();
            var crossSection = profile.Points.Take(profile.Points.Count() - 1).ToList();
            for (var ii = 0; ii < crossSection.Count; ii++)
            {
                var paramU = instance.LookupParameter(InfraExtension.getGenericParameterName_U(ii));
                var paramV = instance.LookupParameter(InfraExtension.getGenericParameterName_V(ii));
                if (paramU == null || paramV == null)
                {
                    Application.Instance.logError(string.Format("Cannot set parameter values for cross section in SLN {0}", m_id));
                    return false;
                }

                var pt = crossSection[ii];
                var x = mode == ParametricCrossSectionMode.ReferencePointPlanes ? pt.Y : Math.Abs(pt.Y);
                var z = mode == ParametricCrossSectionMode.ReferencePointPlanes ? pt.Z : Math.Abs(pt.Z);

                paramU.Set(x);
                paramV.Set(z);
            }

            return true;
        }

        private bool setParametricValues4Circle(FamilyInstance instance, AxisSection cs)
        {
            // The first boundary curve must be an Arc; its radius goes into the first U parameter,
            // and the result of Set is returned.
            var arc = cs.Boundary.Curves.First() as Arc;
            if (arc == null)
            {
                return false;
            }

            var radius = instance.LookupParameter(InfraExtension.getGenericParameterName_U(0));
            if (radius == null)
            {
                Application.Instance.logError(string.Format("Cannot set parameter values for cirular cross section in SLN {0}", m_id));
                return false;
            }

            var val = radius.Set(arc.Radius);
            return val;
        }

        /// <summary>
        /// Place the family according the plane y-z in world coordinates. 
        /// Provides strong protection against null data. Null return if processes fails.
        /// </summary>
        /// <param name="scvDocument"></param>Structural Curve doc
        /// <param name="symbol"></param>CS profile
        /// <param name="cs"></param>
        /// <returns></returns>
        protected FamilyInstance placeParametricProfile(Document scvDocument, FamilySymbol symbol, SectionLocation cs)
        {
            // create a new instance
            var parametricFamilyInstance = AdaptiveComponentInstanceUtils.CreateAdaptiveComponentInstance(scvDocument, symbol);
            if (parametricFamilyInstance == null)
            {
                return null;
            }

            // Only the first placement point is used: it is moved to the section origin and given
            // the section's coordinate system.
            var pointsToPlace = AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds(parametricFamilyInstance);
            if (pointsToPlace == null || !pointsToPlace.Any())
            {
                // An instance without placement points cannot be positioned, so it is deleted
                // again.
                scvDocument.Delete(parametricFamilyInstance.Id);
                return null;
            }

            var refPtId = pointsToPlace.First();

            var refPt = scvDocument.getElement<ReferencePoint>(refPtId);
            if (refPt == null)
            {
                return null;
            }

            refPt.Position = cs.Origin;
            refPt.SetCoordinateSystem(cs.Xform);

            // connect cs to reference
            if (cs.ReferencePointId > 0)
            {
                // A positive ReferencePointId, set by createReferenceGeometry or copied for
                // interior loops, hosts the placement point on that reference point's YZ plane so
                // the profile follows the axis point.
                var mxRefPt = scvDocument.getElement<ReferencePoint>(new ElementId(cs.ReferencePointId));
                if (mxRefPt != null)
                {
                    scvDocument.Regenerate();
                    var ptRelPt = scvDocument.Application.Create.NewPointRelativeToPoint(mxRefPt.GetCoordinatePlaneReferenceYZ());
                    refPt.SetPointElementReference(ptRelPt);
                }
            }

            // fix CS location
            var pointHostParam = parametricFamilyInstance.get_Parameter(BuiltInParameter.POINT_ELEMENT_DEPENDENCY);
            if (pointHostParam != null && !pointHostParam.IsReadOnly)
            {
                pointHostParam.Set(0);
            }

            return parametricFamilyInstance;
        }

        protected Family loadCrossSectionProfile(Document scvDocument, Document masterCS)
        {
            // Loads a profile family document into the structural curve document; a failure is
            // logged and null is returned.
            var fdm = new DBUtils.FamilyDocumentManager();
            var locFam = fdm.loadIntoDocument(scvDocument, masterCS);
            if (locFam == null)
            {
                Application.Instance.logError(string.Format("Cannot load cs family in structura curve document."));
            }
            return locFam;
        }

        protected Family loadCrossSectionProfile(Document scvDocument, string masterCS)
        {
            // Same as the overload above, but the profile is passed to FamilyDocumentManager as a
            // string.
            var fdm = new DBUtils.FamilyDocumentManager();
            var locFam = fdm.loadIntoDocument(scvDocument, masterCS);
            if (locFam == null)
            {
                Application.Instance.logError(string.Format("Cannot load cs family in structura curve document."));
            }
            return locFam;
        }

        /// <summary>
        /// Create the reference points, the centre line and the material of the structural curve in the family document.
        /// </summary>
        /// <param name="fDoc"></param>
        /// <returns></returns>
        public Tuple<List<ReferencePoint>, CurveByPoints, ElementId> createReferenceElementsInFamily(Document fDoc, IEnumerable<SectionLocation> csSet, ParametricModelImportOptions op)
        {
            // create a set of reference points 
            // create adaptive points
            // create host element for the cross section -curve
            Tuple<List<ReferencePoint>, CurveByPoints, ElementId> retval = null;
            // Runs in one transaction: it creates the reference geometry, then gets or creates the
            // material named by op.Material. On failure, the abort helper rolls back, closes fDoc
            // without saving and logs, so a null return means the document is already closed.
            using (var tr = new Revit.Infra.InfraImportTransaction(fDoc, "createParametricFamily"))
            {
                tr.Start();

                Action<string> write_abort_msg = (msg) =>
                {
                    tr.RollBack();
                    fDoc.Close(false);

                    Application.Instance.logError(msg);
                };

                // Also writes each new reference point id into the matching section's
                // ReferencePointId, which the adaptive path relies on afterwards.
                var pair = createReferenceGeometry(csSet, fDoc);

                if (pair == null)
                {
                    write_abort_msg(Revit.Infra.InfraResources.Instance.Provider.GetString("SIX_ERROR_STRUCTURAL_AXIS_CANNOT_CREATE_GEOMETRY"));
                    return null;
                }

                var updMatId = StructuralHelper.getOrCreateMaterialInFamilyDocument(op.Material, fDoc, false);

                retval = new Tuple<List<ReferencePoint>, CurveByPoints, ElementId>(pair.Item1, pair.Item2, updMatId);
                tr.Commit();
            }

            return retval;
        }

        /// <summary>
        /// Create adaptive reference points at the section origins and connect them with a centre line.
        /// </summary>
        /// <param name="sections"></param>
        /// <param name="fDoc"></param>
        /// <returns></returns>
        private Tuple<List<ReferencePoint>, CurveByPoints> createReferenceGeometry(IEnumerable<SectionLocation> sections, Document fDoc)
        {
            // create reference points
            var refAxPts = new List<ReferencePoint>();
            var refAxPtsSet = new ReferencePointArray();
            foreach (var cs in sections)
            {
                // Each section gets a reference point at its origin with its coordinate system,
                // and that point is made an adaptive placement point.
                var refAxPt = fDoc.FamilyCreate.NewReferencePoint(cs.Origin);
                if (refAxPt != null)
                {
                    refAxPt.ShowNormalReferencePlaneOnly = false;
                    refAxPt.CoordinatePlaneVisibility = CoordinatePlaneVisibility.Always;

                    refAxPt.SetCoordinateSystem(cs.Xform);

                    AdaptiveComponentFamilyUtils.MakeAdaptivePoint(fDoc, refAxPt.Id,
                                                                    AdaptivePointType.PlacementPoint);

                    // A point closer than ShortCurveTolerance to the previously created point is
                    // left out of the centre line, but it is still returned, still adaptive and
                    // still recorded on its section.
                    if (!refAxPts.Any() || Utils.Math.isGreater(refAxPts.Last().Position.DistanceTo(refAxPt.Position), Revit.Geometry.GeomFunc.ShortCurveTolerance))
                    {
                        refAxPtsSet.Append(refAxPt);
                    }
                    refAxPts.Add(refAxPt);
                    cs.ReferencePointId = refAxPt.Id.IntegerValue;
                }
            }

            // connect reference points with a line   -- it must transfer segement estimation to revit.
            var centreLine = fDoc.FamilyCreate.NewCurveByPoints(refAxPtsSet);
            if (centreLine != null)
            {
                var pinnedCurve = centreLine.get_Parameter(BuiltInParameter.ELEMENT_IS_PINNED);
                if (pinnedCurve != null && !pinnedCurve.IsReadOnly)
                {
                    pinnedCurve.Set(0);
                }
            }

            if (centreLine == null)
            {
                return null;
            }
            return new Tuple<List<ReferencePoint>, CurveByPoints>(refAxPts, centreLine);
        }

        private Form createAdaptiveGeometryByLinearInterpolation(List<AxisSection> csSet, Autodesk.Revit.ApplicationServices.Application app, Document modelFamily,
                                                                  bool isSolid, bool bySeg, ParametricCrossSectionMode mode, string CSname, ElementId matId = null)
        {
            // Rewrites the section boundaries in place exactly as the solid path does, then hands
            // the sections to the ordinary adaptive loft.
            var loops = linearInterpolation(csSet);
            if (loops == null)
            {
                return null;
            }

            foreach (var it in csSet.Zip(loops, (cs, loop) => new { cs, loop }))
            {
                it.cs.updateBoundary(it.loop, false);
            }

            return createAdaptiveGeometryByLoft(csSet, app, modelFamily, isSolid, bySeg, mode, CSname, matId);
        }
        #endregion

        #region collection capabilites
        /// <summary>
        /// This and the following IGeoCurve members forward to the interpolated axis.
        /// </summary>
        public bool IsBound { get { return m_curve.IsBound; } }

        public double length() { return m_curve.length(); }

        public double distance(XYZ pt) { return m_curve.distance(pt); }


        public virtual BrareRio.Revit.Geometry.IGeoCurve clone()
        {
            // Clones each section and rebuilds through the public constructor, so preprocessing
            // and axis interpolation run again. Interior loops are cloned separately, and
            // HasDegeneracies starts as null.
            var retval = new StructuralCurve(m_sections.Select(cs => cs.clone()).ToList(), m_id, (int)m_type, m_matId, m_axisId, m_subId);
            foreach (var loop in m_innerLoops)
            {
                retval.m_innerLoops.Add(loop.Select(cs => cs.clone()).ToList());
            }
            return retval;
        }

        public virtual BrareRio.Revit.Geometry.IGeoCurve createReversed()
        {
            // Same as clone, but with the outer sections and each interior loop in reverse order,
            // so the rebuilt axis runs from the old last section to the old first.
            var retval = new StructuralCurve(m_sections.Select(cs => cs.clone()).Reverse().ToList(), m_id, (int)m_type, m_matId, m_axisId, m_subId);
            foreach (var loop in m_innerLoops)
            {
                retval.m_innerLoops.Add(loop.Select(cs => cs.clone()).Reverse().ToList());
            }

            return retval;
        }
        public BrareRio.Revit.Geometry.IGeoCurve createTransformed(Transform xForm)
        {
            // Only the outer sections are transformed; the result has no interior loops.
            var retval = new StructuralCurve(m_sections.Select(cs => cs.transform(xForm)).ToList(), m_id, (int)m_type, m_matId, m_axisId, m_subId);
            return retval;
        }

        public XYZ evaluate(double parameter) { return m_curve.evaluate(parameter); }


        /// available public interface for this structure
        public XYZ getEndPoint(int idx) { return m_curve.getEndPoint(idx); }
        public double getEndParameter(int idx) { return m_curve.getEndParameter(idx); }
        public double computeNormalizedParameter(double parameter) { return m_curve.computeNormalizedParameter(parameter); }
        public Transform computeDerivatives(double parameter) { return m_curve.computeDerivatives(parameter); }
        public IList<XYZ> tessellate() { return m_curve.tessellate(); }

        public bool project(XYZ pt, out double parameter)
        {
            return m_curve.project(pt, out parameter);
        }

        public BrareRio.Revit.Geometry.IGeoCurve createBound(double p0, double p1) { return m_curve.createBound(p0, p1); }


        /// <summary>
        /// determine intersection points between the basis curve and another curve
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public List<Tuple<double, XYZ>> intersect(Curve other) { return m_curve.intersect(other); }
        #endregion
    }
}
