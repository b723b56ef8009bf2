/*
 * Turns one bridge segment into interpolation sections along its axis and writes section
 * parameters into a family type. CreateComponent only copies the segment, options and flags into a
 * new instance. processData must run next: it builds the alignment and any dependent curve, reads
 * the accuracy settings, shifts and clamps the placements, and filters the axis placements. It
 * then creates runs of section locations in one of three ways and, when asked, splits those runs.
 * Isinitilized becomes true only at the end of a full processData run, and InterpolationSections
 * holds the result.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using BrareRio.DBUtils;
using BrareRio.Revit;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.Infra.Dialogs;
using BrareRio.Analysis;
using BrareRio.Analysis.Import;
using BrareRio.Revit.ExtensionMethods;


using Autodesk.Revit.DB;

using brarerio.model.bridge;
using Placement = brarerio.model.bridge.Placement;

namespace BrareRio.Revit.Infra
{
    using SectionFunc = Func<BrareRio.Geometry.Point3d, ElevationSection>;

    public partial class StructuralComponent : TaskReporter
    {
        /// <summary>
        /// The segment the component was made from; processData reads its start and end offsets.
        /// </summary>
        private BridgeSegment m_segment;

        private Axis m_axis;

        /// <summary>
        /// The whole alignment built from the axis geometry. Sections are created on it, and it is
        /// never trimmed in place.
        /// </summary>
        private BrareRio.Geometry.Curve3d m_alignment;

        /// <summary>
        /// Set only for a dependent component, by offsetting the alignment in U and V.
        /// </summary>
        private BrareRio.Geometry.Curve3d m_dependentCurve;

        /// <summary>
        /// The alignment trimmed to the placement range and converted with the tolerance c_eps.
        /// </summary>
        private IGeoCurve m_curve;

        private DependentAxisDefinition m_daxis;

        /// <summary>
        /// Keyed by axis Id; ToDictionary in CreateComponent throws on a duplicate Id.
        /// </summary>
        private Dictionary<string, ReferencedAxis> m_dependentAxes;

        /// <summary>
        /// Holds only the referenced axes whose curve could be built; the others are left out
        /// without a message.
        /// </summary>
        private Dictionary<string, Tuple<BrareRio.Geometry.Curve3d, ReferencedAxis>> m_relatedAxes;

        /// <summary>
        /// Start and end placement. processData may replace both with copies shifted by the segment
        /// offsets.
        /// </summary>
        private Tuple<Placement, Placement> m_placements;

        private List<SectionParameter> m_parameters;

        private string m_profile;

        private bool m_verticalSections;

        private bool m_checkSelfIntersections;

        private bool m_isSegmental;

        private bool m_considerAllDiscontinuities;

        private bool m_ignorePlacementLocations;

        private ParametricModelGenerationOptions m_op;

        /// <summary>
        /// Tolerance for treating two placement stations as the same.
        /// </summary>
        protected const double c_tol = 0.0001;

        protected const double c_eps = 0.0001;

        protected const double c_rad_eps = 1E-06;

        /// <summary>
        /// Always includes Interpolate, because CreateComponent ORs it into the given mode.
        /// </summary>
        private CrossSectionTransformationMode m_xFormMode;

        public bool IsDependentComponent => m_daxis != null;

        public ParametricModelGenerationOptions Options => m_op;

        public string Name { get; private set; } = string.Empty;

        public string AxisId { get; private set; } = string.Empty;

        public Axis Axis => m_axis;

        /// <summary>
        /// Starts at the default and may be replaced by initializeAccuracySettings.
        /// checkSelfIntersections also uses it as a distance threshold.
        /// </summary>
        public double InterpolationDistance { get; private set; } = s_DefaultInterpolationDistance;

        public double InterpolationTolerance { get; private set; } = s_DefaultinterpolationTolerance;

        public Placement PlacementAtStart => m_placements.Item1;

        public Placement PlacementAtEnd => m_placements.Item2;

        public Dictionary<string, FieldFunction> Fields { get; set; } = new Dictionary<string, FieldFunction>();

        /// <summary>
        /// Runs of section locations; after a split, neighbouring runs can share a location.
        /// </summary>
        public List<List<SectionLocation>> InterpolationSections { get; private set; }

        /// <summary>
        /// The self-intersection split runs only when this has a value; it is the distance used for
        /// the up and down hits.
        /// </summary>
        public double? ProfileExtension;

        public bool Isinitilized { get; private set; }

        private StructuralComponent()
        {
            Isinitilized = false;
        }

        /// <summary>
        /// Looks up the accuracy data first on the source element and then in the project. When
        /// neither has it, or rvtDoc is null, the defaults stay.
        /// </summary>
        private void initializeAccuracySettings(Document rvtDoc, double length, Autodesk.Revit.DB.Element source = null)
        {
            if (rvtDoc != null)
            {
                AxisApproximationData asd = null;
                if (source != null)
                {
                    var dop = new InfraElementDictionaryAccess(source);
                    dop.deserializeFromDictionary<AxisApproximationData>(AxisApproximationData.Sof_Key, out asd);
                }

                if (asd == null)
                {
                    var dop = new ProjectDictionaryAccess(rvtDoc);
                    dop.deserializeFromDictionary<AxisApproximationData>(AxisApproximationData.Sof_Key, out asd);
                }

                if (asd != null)
                {
                    // An absolute distance is used as it is. A relative one is multiplied by the
                    // alignment length, so longer alignments get proportionally larger spacing.
                    // The tolerance on the next line is not scaled by length.
                    InterpolationDistance = asd.InterpolationDistance.UseAbsolute ? asd.InterpolationDistance.RawAbsoluteTol : length * InfraCurveFactory.computeRelativeInterpolationDistance(asd.InterpolationDistance.RelativeTol);
                    InterpolationTolerance = asd.InterpolationTolerance.UseAbsolute ? asd.InterpolationTolerance.RawAbsoluteTol : InfraCurveFactory.computeRelativeTolerance(asd.InterpolationTolerance.RelativeTol);
                }
            }
        }

        /// <summary>
        /// Unpacks a definition: LinearInterpolation becomes isSegmental and
        /// SectionOnDiscontinuities becomes forceDiscontinuities.
        /// </summary>
        public static StructuralComponent CreateComponent(ComponentDefinition data, ParametricModelGenerationOptions op, List<ReferencedAxis> dependentAxes = null)
        {
            return CreateComponent(data.Segment, data.VerticalSections, data.SelfIntersections, data.CrossSectionMode, op, dependentAxes, data.DependentAxis, data.LinearInterpolation, data.SectionOnDiscontinuities, data.IgnorePlacementLocations);
        }

        public static StructuralComponent CreateComponent(BridgeSegment segment, bool vertical, bool checkSelfIntersections, CrossSectionTransformationMode mode, ParametricModelGenerationOptions op, List<ReferencedAxis> dependentAxes = null, DependentAxisDefinition depAxis = null, bool isSegmental = false, bool forceDiscontinuities = false, bool ignorePlacements = false)
        {
            // No geometry is computed here, so the component stays uninitialized until processData
            // succeeds.
            var comp = new StructuralComponent
            {
                m_parameters = new List<SectionParameter>(segment.Parameters),
                Name = op.Name,
                m_profile = op.ProfilePath,
                AxisId = segment.Axis.uid,
                m_axis = segment.Axis,
                InterpolationSections = new List<List<SectionLocation>>(),
                m_placements = Tuple.Create(segment.start_placement, segment.end_placement),
                m_op = op,
                m_verticalSections = vertical,
                m_checkSelfIntersections = checkSelfIntersections,
                m_xFormMode = mode | CrossSectionTransformationMode.Interpolate,
                m_dependentAxes = (dependentAxes != null) ? dependentAxes.ToDictionary(ax => ax.Id, ax => ax) : new Dictionary<string, ReferencedAxis>(),
                m_daxis = depAxis,
                m_isSegmental = isSegmental,
                m_considerAllDiscontinuities = forceDiscontinuities,
                m_ignorePlacementLocations = ignorePlacements,
                m_segment = segment,
            };
            return comp;
        }

        /// <summary>
        /// Also returns true when stopped by Abort, so callers tell a finished run by Isinitilized.
        /// It returns false when the alignment, dependent curve or trimmed curve cannot be built.
        /// </summary>
        public bool processData()
        {
            if (Abort)
                return true;

            log_process("Processing input Data for component " + Name);

            updateProgress(ProcessManager.TaskType.ProcessData, 5);

            log_process("Create Alignment Curves");
            this.m_alignment = InfraCurveFactory.computeSofGeoCurve(m_axis.geometry);
            if (m_alignment == null)
                return false;

            // Needs the alignment length, so it must come after the alignment is built.
            this.initializeAccuracySettings(this.m_op.ComponentDocument, m_alignment.domain().length(), this.m_op.ComponentSource);

            if (this.IsDependentComponent)
            {
                this.m_dependentCurve = InfraCurveFactory.computeSofDependentCurve(m_axis, m_daxis.Offsets[DependentAxisDefinition.OffsetDirection.U], m_daxis.Offsets[DependentAxisDefinition.OffsetDirection.V], m_alignment, ParametrizationMode.UniformDistribution);
                if (m_dependentCurve == null)
                {
                    log_process("Error defininig dependent curve offset.");
                    return false;
                }
            }

            updateProgress(ProcessManager.TaskType.ProcessData, 10);

            // Works on copies so the segment's own placements stay unchanged. For example, a start
            // station of 10 with start_offset 2 becomes 12, and an end station of 50 with
            // end_offset -1 becomes 49.
            if (m_segment.start_offset != null || m_segment.end_offset != null)
            {
                var newSPl = m_placements.Item1.Duplicate(false) as Placement;
                newSPl.station += (m_segment.start_offset != null) ? m_segment.start_offset.GetValueOrDefault() : 0;

                var newEPl = m_placements.Item2.Duplicate(false) as Placement;
                newEPl.station += (m_segment.end_offset != null) ? m_segment.end_offset.GetValueOrDefault() : 0;

                m_placements = Tuple.Create(newSPl, newEPl);
            }

            var dom = m_alignment.domain();
            // Clamps the placement range to the alignment domain. For example, placements 12 to 49
            // on a domain of 0 to 40 give 12 to 40.
            var alignmentDom = new BrareRio.Geometry.Interval(Math.Max(m_placements.Item1.station, dom.minVal()), Math.Min(m_placements.Item2.station, dom.maxVal()));
            // Trims a duplicate, which keeps m_alignment at full length.
            var trimmedAlignment = m_alignment.duplicate().trim(alignmentDom);
            this.m_curve = InfraCurveFactory.toGeoCurve(trimmedAlignment, true, c_eps, 0.0005, false);
            if (m_curve == null)
                return false;

            updateProgress(ProcessManager.TaskType.ProcessData, 20);
            log_process("Alignment Curves were successfully created");
            if (Abort)
                return true;

            m_relatedAxes = new Dictionary<string, Tuple<BrareRio.Geometry.Curve3d, ReferencedAxis>>();
            foreach (var kvp in m_dependentAxes)
            {
                // A dependent referenced axis is offset from this component's axis without a base
                // curve; any other axis is built from its own geometry.
                var axCurve = kvp.Value.IsDependentAxis ? InfraCurveFactory.computeSofDependentCurve(m_axis, kvp.Value.DependentAxis.Offsets[DependentAxisDefinition.OffsetDirection.U], kvp.Value.DependentAxis.Offsets[DependentAxisDefinition.OffsetDirection.V], null, ParametrizationMode.UniformDistribution) : InfraCurveFactory.computeSofGeoCurve(kvp.Value.Axis.geometry);
                if (axCurve != null)
                    m_relatedAxes[kvp.Value.Id] = Tuple.Create(axCurve, kvp.Value);
            }

            if (Abort)
                return true;

            // An axis placement at the same station as the start or end placement (within c_tol)
            // but with a different id is dropped, so one station never counts as two placements.
            // The component's own placement stays in the list.
            var ints = new List<Placement>(m_axis.placements);
            foreach (var pl in new[] { m_placements.Item1, m_placements.Item2 })
            {
                if (ints.Any(pl1 => pl1.HasEqualId(pl) == false && BrareRio.Utils.Math.isEqual(pl1.station, pl.station, c_tol)))
                {
                    ints = ints.Where(pl1 => pl1.HasEqualId(pl) || BrareRio.Utils.Math.isEqual(pl1.station, pl.station, c_tol) == false).ToList();
                }
            }

            // Segmental creation is checked first and runs on the dependent curve when there is
            // one. Otherwise a dependent component uses its dependent axis, and any other
            // component uses the plain alignment.
            this.InterpolationSections = this.m_isSegmental ? createPseudoSections4SegmentalComponent(IsDependentComponent ? m_dependentCurve : m_alignment, m_parameters, alignmentDom, m_verticalSections, ints) : this.IsDependentComponent ? createPseudoSectionsOnDependentAxis(m_daxis, m_dependentCurve, m_alignment, m_parameters, alignmentDom, m_verticalSections, ints) : createPseudoSections(m_alignment, m_parameters, alignmentDom, m_verticalSections, ints);

            updateProgress(ProcessManager.TaskType.ProcessData, 95);

            // Dependent components are never split here.
            if (this.m_checkSelfIntersections && !this.IsDependentComponent)
                this.InterpolationSections = checkSelfIntersections(this.InterpolationSections, m_alignment);

            updateProgress(ProcessManager.TaskType.ProcessData, 100);
            log_process("StructuralComponent is initialized.");
            this.Isinitilized = true;

            return Isinitilized;
        }

        /// <summary>
        /// Splits each run on its own and returns all resulting runs in a single flat list.
        /// </summary>
        private List<List<SectionLocation>> checkSelfIntersections(List<List<SectionLocation>> interpolationSections, BrareRio.Geometry.Curve3d alignment)
        {
            if (!ProfileExtension.HasValue)
                return interpolationSections;

            var result = new List<List<SectionLocation>>();
            foreach (var set in interpolationSections)
            {
                var split = checkSelfIntersections(set, ProfileExtension.Value);
                result.AddRange(split);
            }

            return result;
        }

        /// <summary>
        /// Gives each location a plane through its origin with BasisX as the normal, and compares
        /// it with every location of the current run. A new run starts when two sections are far
        /// apart but their planes come close. It also starts when the up or down line of a section
        /// hits an earlier plane within distance, or when the section turns from the run's start.
        /// The set must not be empty, because First throws on an empty set.
        /// </summary>
        private List<List<SectionLocation>> checkSelfIntersections(List<SectionLocation> set, double distance)
        {
            var sections = new List<List<Tuple<SectionLocation, BrareRio.Geometry.InfinitePlane>>>
            {
                new List<Tuple<SectionLocation, BrareRio.Geometry.InfinitePlane>>()
            };

            var first = set.First();
            var origin = new BrareRio.Geometry.Point3d(first.Origin.X, first.Origin.Y, first.Origin.Z);
            var normal = new BrareRio.Geometry.Vector3d(first.Xform.BasisX.X, first.Xform.BasisX.Y, first.Xform.BasisX.Z);
            var firstPlane = new BrareRio.Geometry.InfinitePlane(origin, normal);
            sections.Last().Add(Tuple.Create(first, firstPlane));

            // A new run begins with the last location of the previous run, so consecutive runs
            // overlap by one location.
            Action startNewSection = () =>
            {
                var next = new List<Tuple<SectionLocation, BrareRio.Geometry.InfinitePlane>> { sections.Last().Last() };
                sections.Add(next);
            };

            bool closeSection = false;
            foreach (var loc in set.Skip(1))
            {
                origin = new BrareRio.Geometry.Point3d(loc.Origin.X, loc.Origin.Y, loc.Origin.Z);
                normal = new BrareRio.Geometry.Vector3d(loc.Xform.BasisX.X, loc.Xform.BasisX.Y, loc.Xform.BasisX.Z);
                var up = new BrareRio.Geometry.Vector3d(loc.Xform.BasisY.X, loc.Xform.BasisY.Y, loc.Xform.BasisY.Z);
                var down = up.reversed();
                var plane = new BrareRio.Geometry.InfinitePlane(origin, normal);
                // The direction of the first section of the current run, used by the turn test.
                XYZ startDirection = sections.Last().First().Item1.Xform.BasisX;

                foreach (var prev in sections.Last())
                {
                    var prevPlane = prev.Item2;
                    double t = 0;
                    // This is set by the plane-proximity case. The next location is added to the
                    // run that was just opened and closes it. An empty run then follows, and the
                    // add after the loop puts the same location into it as its first entry.
                    if (closeSection)
                    {
                        closeSection = false;
                        sections.Last().Add(Tuple.Create(loc, plane));
                        sections.Add(new List<Tuple<SectionLocation, BrareRio.Geometry.InfinitePlane>>());
                        break;
                    }

                    // Plane proximity is checked only for origins more than InterpolationDistance
                    // apart, so close neighbours never trigger it.
                    if (loc.Origin.DistanceTo(prev.Item1.Origin) > InterpolationDistance)
                    {
                        if (plane.distanceTo(prevPlane.origin()) <= InterpolationDistance || prevPlane.distanceTo(plane.origin()) <= InterpolationDistance)
                        {
                            startNewSection();
                            closeSection = true;
                            break;
                        }
                    }

                    bool hitUp = prevPlane.intersect(origin, up, ref t);
                    if (hitUp || prevPlane.intersect(origin, down, ref t))
                    {
                        // This is the point reached from the section origin along its up
                        // direction, or along down when only that hits, at the hit parameter. A
                        // split follows when the hit or that point lies within distance of the
                        // earlier origin.
                        double dist = (loc.Origin + loc.Xform.BasisY * (hitUp ? t : -t)).DistanceTo(prev.Item1.Origin);
                        if (Math.Abs(t) <= distance || dist <= distance)
                        {
                            startNewSection();
                            break;
                        }
                    }

                    // A turn of a right angle or more from the start of the run starts a new run.
                    if (startDirection.AngleTo(loc.Xform.BasisX) >= Math.PI / 2)
                    {
                        startNewSection();
                        break;
                    }
                }

                sections.Last().Add(Tuple.Create(loc, plane));
            }

            // Runs left with fewer than two locations at either end cannot be interpolated and are
            // removed.
            if (sections.First().Count < 2)
                sections.RemoveAt(0);

            if (sections.Last().Count < 2)
                sections.RemoveAt(sections.Count - 1);

            return sections.Select(it => it.Select(ij => ij.Item1).ToList()).ToList();
        }

        /// <summary>
        /// First makes the family type named like the symbol current, creating it if missing. It
        /// then writes every parameter, resetting axis-tied ones to their stored values with no
        /// profile. It always returns true.
        /// </summary>
        private static bool setParameterValuesInFamily(Document fDoc, FamilySymbol fam, double station, List<SectionParameter> parameters, ParameterEvaluator evaluator, Transform deformation)
        {
            if (fDoc.FamilyManager.CurrentType == null || !fDoc.FamilyManager.CurrentType.Name.Equals(fam.Name))
            {
                var types = InfraExtension.getFamilyType(fDoc.FamilyManager, fam);
                if (types == null)
                    types = fDoc.FamilyManager.NewType(fam.Name);
                fDoc.FamilyManager.CurrentType = types;
            }

            FamilyManager fm = fDoc.FamilyManager;
            ElevationSection undeformed = null;

            foreach (var item in parameters)
                setParameterAtStation(item, true, fm, evaluator, station, deformation, undeformed);

            // Only these parameters are written a second time, against the profile as the family
            // currently stands.
            var orderParameters = evaluator.OrderParametersReferencedAxis(parameters, station, 0);
            // Null only when there is nothing to order, and then the loop below never runs.
            List<AssociatedCurve> vars = !orderParameters.Any() ? null : fDoc.collectAssociateCurves().OrderBy(cv => cv.Id).ToList();
            foreach (var item in orderParameters)
            {
                // Stays false, so this second pass does not reset axis-tied parameters.
                bool checkProfile = false;
                // When any collected curve is no longer valid after the earlier writes, the curves
                // are collected anew in Id order.
                if (vars.Any(cv => cv.IsValidObject == false))
                {
                    vars = fDoc.collectAssociateCurves().OrderBy(cv => cv.Id).ToList();
                }

                // The undeformed profile is rebuilt from clones of the current curves before each
                // write, so each write sees the geometry the previous one left.
                undeformed = vars.Select(cv => cv.GeometryCurve.Clone()).ToList().defineSectionFromProfile();

                setParameterAtStation(item, checkProfile, fm, evaluator, station, deformation, undeformed);
            }

            return true;
        }
    }
}
