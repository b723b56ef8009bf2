/*
 * Builds and updates a row of adaptive component instances along an alignment axis, which may be a
 * dependent axis offset from the main one. processAxisData must run first: it sorts the axis
 * placements, computes coordinate systems at them and assembles a station-sorted list of section
 * locations from selected placements, optional interpolated sections and supplementary stations.
 * CreateItemsAtAxis then creates or reuses one family instance per section, sets its parameters,
 * positions its first placement point with the section transform and writes the station data into
 * the element. Section stations are measured on the dependent axis, and m_mapTo and m_mapFrom
 * convert between main-axis and dependent-axis stations.
 */
using Autodesk.Revit.DB;
using BrareRio.Analysis;
using static BrareRio.Analysis.Import.Dialogs.AlignmentOptions;
using static BrareRio.Application;
using BrareRio.DBUtils;
using BrareRio.Geometry;
using BrareRio.Revit;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.Utils;
using brarerio.model.bridge;
using brarerio.model.geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Placement = brarerio.model.bridge.Placement;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Holds one component array definition and the axis it runs along, and keeps the derived
    /// sections between processAxisData and CreateItemsAtAxis.
    /// </summary>
    public class ComponentArrayEngine : StationElementEngine
    {
        /// <summary>
        /// Source of locations, segment parameters and the optional dependent-axis offsets.
        /// </summary>
        private ComponentArrayDefinition m_definition;
        /// <summary>
        /// Sections sorted by dependent-axis station; only valid once m_initialized is true.
        /// </summary>
        private List<SectionLocation> m_sections;
        private ParameterEvaluator m_evaluator;
        /// <summary>
        /// Main-axis station to dependent-axis station; null when the definition has no dependent
        /// axis, in which case mapToDependentAxis returns its input unchanged.
        /// </summary>
        private Func<double, double> m_mapTo;
        private Func<double, double> m_mapFrom;
        /// <summary>
        /// Existing instances sorted by their stored station, matched to m_sections by index when
        /// the array is rebuilt.
        /// </summary>
        private List<RelatedComponentArrayItem> m_instances;
        /// <summary>
        /// Lazily computed main axis curve, cached by MainAxis.
        /// </summary>
        private Curve3d m_mainAlignment;
        /// <summary>
        /// Default double values of the family parameters, filled on first use by
        /// getDefaultParameters.
        /// </summary>
        private Dictionary<string, double> m_defaultParameters;

        /// <summary>
        /// An explicit raw definition takes precedence over data.RawData(). Referenced axes are
        /// grouped by Id so a duplicate Id keeps only its first entry; a null list gives the
        /// evaluator a null dictionary.
        /// </summary>
        public ComponentArrayEngine(Axis axis, Dialogs.ComponentArrayCreatorData data, ComponentArrayDefinition raw = null, List<ReferencedAxis> axes = null)
        {
            m_definition = raw ?? data.RawData();
            m_axisData = axis;
            m_Family = data.SelectedFamily;
            m_sections = new List<SectionLocation>();
            m_placementStations = new List<CurveStation>();
            m_revitDocument = m_Family.Document;
            m_initialized = false;

            // The lambdas read MainAxis and Axis only when invoked, so no curve is computed at
            // construction.
            m_mapFrom = data.IsDependentComponent ? (double s) => InfraCurveFactory.mapFromDependentAxis(MainAxis, Axis, s, Curve3d.EvaluationMode.kExact) : (Func<double, double>)null;
            m_mapTo = data.IsDependentComponent ? (double s) => InfraCurveFactory.mapToDependentAxis(Axis, MainAxis, s) : (Func<double, double>)null;
            m_evaluator = new ParameterEvaluator(axis,
                                                 axes?.GroupBy(da => da.Id).ToDictionary(it => it.First().Id, it => it.First()));
        }

        /// <summary>
        /// Here dependency is decided from the definition itself, which is why m_definition must be
        /// assigned before the IsDependentComponent checks below.
        /// </summary>
        public ComponentArrayEngine(Axis axis, ComponentArrayDefinition raw, FamilySymbol fam, List<ReferencedAxis> axes)
        {
            m_definition = raw;
            m_axisData = axis;
            m_Family = fam;
            m_sections = new List<SectionLocation>();
            m_placementStations = new List<CurveStation>();
            m_revitDocument = m_Family.Document;
            m_initialized = false;
            m_mapFrom = IsDependentComponent ? (double s) => InfraCurveFactory.mapFromDependentAxis(MainAxis, Axis, s, Curve3d.EvaluationMode.kExact) : (Func<double, double>)null;
            m_mapTo = IsDependentComponent ? (double s) => InfraCurveFactory.mapToDependentAxis(Axis, MainAxis, s) : (Func<double, double>)null;
            m_evaluator = new ParameterEvaluator(axis,
                                                 axes?.GroupBy(da => da.Id).ToDictionary(it => it.First().Id, it => it.First()));
        }

        /// <summary>
        /// Returns null when there is no evaluator; assigning null is ignored rather than clearing
        /// the fields.
        /// </summary>
        public Dictionary<string, FieldFunction> Fields
        {
            get => m_evaluator?.GetFields();
            set
            {
                if (value != null)
                    m_evaluator?.SetFields(value);
            }
        }

        private bool IsDependentComponent => m_definition.DependentAxis != null;

        /// <summary>
        /// Computed once from the axis geometry and reused for both the main axis and the base of a
        /// dependent curve.
        /// </summary>
        private Curve3d MainAxis
        {
            get
            {
                if (m_mainAlignment == null)
                    m_mainAlignment = InfraCurveFactory.computeSofGeoCurve(m_axisData.geometry);
                return m_mainAlignment;
            }
        }

        /// <summary>
        /// A dependent curve is built from the U and V offsets of the dependent axis relative to
        /// the main axis with uniform parametrization; otherwise the main axis itself is used. The
        /// result is cached in m_alignment.
        /// </summary>
        protected override Curve3d GetAxis()
        {
            if (m_alignment == null)
                m_alignment = IsDependentComponent ? InfraCurveFactory.computeSofDependentCurve(m_axisData, m_definition.DependentAxis.Offsets[DependentAxisDefinition.OffsetDirection.U], m_definition.DependentAxis.Offsets[DependentAxisDefinition.OffsetDirection.V], MainAxis, ParametrizationMode.UniformDistribution) : MainAxis;
            return m_alignment;
        }

        protected override bool getApplyRotations()
        {
            return m_definition.Locations.ApplyRotations;
        }

        protected override Revit.Geometry.DistributionRule getLayout()
        {
            return m_definition.Locations.Layout;
        }

        protected override double mapToDependentAxis(double s)
        {
            if (m_mapTo != null)
                return m_mapTo(s);
            return s;
        }

        protected override double mapFromDependentAxis(double s)
        {
            if (m_mapFrom != null)
                return m_mapFrom(s);
            return s;
        }

        /// <summary>
        /// Rebuilds all sections. m_initialized stays false until the end, so an exception midway
        /// leaves the engine unusable by CreateItemsAtAxis rather than half built. Returns true
        /// whenever it completes.
        /// </summary>
        public bool processAxisData()
        {
            m_initialized = false;
            // All placements, not only the selected ones, are used here; m_placementStations later
            // serves as the reference set when section coordinate systems are defined.
            List<Placement> sortedSelectedPlacements = m_axisData.placements.OrderBy(pl => pl.station).ToList();
            // Curve frames at each placement's station mapped onto the dependent axis, flipped
            // according to the outside orientation flag.
            List<Transform> deriv = InfraCurveFactory.getDerivativesAtStations(Axis, sortedSelectedPlacements.Select(pl => mapToDependentAxis(pl.station)), m_definition.Locations.Orientation == PlacementOrientation.kOutside);
            List<Transform> derivPlacement = getCorrdinateSystemsAtPlacement(sortedSelectedPlacements);

            // Zip stops at the shortest list, so a placement without a matching frame is dropped.
            // Each station keeps both the placement system (Psys) and the curve system (Csys).
            m_placementStations = sortedSelectedPlacements.Zip(derivPlacement.Zip(deriv, (b, c)=> (b, c)), (a, t)=> (a, t.b, t.c)).Select(rp=>
                                                                                        new CurveStation()
                                                                                        {
                                                                                            Parameter = mapToDependentAxis(rp.a.station),
                                                                                            Point = rp.b.Origin,
                                                                                            Psys = rp.b,
                                                                                            Csys = rp.c,
                                                                                            PlacamentRotation = InfraCurveFactory.hasPlacementDistortion(rp.a)
                                                                                        }).ToList();
            // Placement sections must be assigned to m_sections before interpolation, because
            // generateInterpolatedSections checks m_sections.Count to decide whether to trim its
            // ends.
            m_sections = generateSectionsAtPlacements();
            if (m_definition.Locations.Interpolation)
                m_sections.AddRange(generateInterpolatedSections());
            m_sections.AddRange(generateSupplementaryPlacements());
            // Sections from the three sources are merged and sorted so that index-based reuse of
            // existing instances follows the station order.
            m_sections = m_sections.OrderBy(sc => sc.Station).ToList();
            m_initialized = true;
            return m_initialized;
        }

        /// <summary>
        /// Returns an empty list when placements are not to be created; otherwise one section per
        /// placement whose uid is a key of PlacementIds, ordered by station.
        /// </summary>
        private List<SectionLocation> generateSectionsAtPlacements()
        {
            if (!m_definition.Locations.CreatePlacements)
                return new List<SectionLocation>();
            List<Placement> selectedPlacements = m_axisData.placements.Where(pl=>m_definition.Locations.PlacementIds.ContainsKey(pl.uid)).OrderBy(pl=>pl.station).ToList();
            List<Transform> deriv = getCorrdinateSystemsAtPlacement(selectedPlacements);
            List<SectionLocation> sections = new List<SectionLocation>();
            foreach ((Transform sys, Placement p) in deriv.Zip(selectedPlacements, (sys, p) => (sys, p)))
            {
                double stationOnDependentAxis = mapToDependentAxis(p.station);
                Transform placementTransform = InfraCurveFactory.getDerivativesAtStation(Axis, stationOnDependentAxis, false);
                (Transform reference, Transform deformed) = ShopDrawingEngine.defineCoordinateSystem(stationOnDependentAxis, placementTransform, sys, m_placementStations, CrossSectionTransformationMode.Shear, Orientation, ApplyRotations);
                var section = SectionLocation.CreateSection(reference, Orientation == PlacementOrientation.kOutside,
                                                            stationOnDependentAxis, new DeformationMatrix()
                                                            {
                                                                BaseSystem = reference,
                                                                DeformedSystem = deformed
                                                            });
                sections.Add(section);
            }
            return sections;
        }

        /// <summary>
        /// Uses the selected placements when there are at least two, otherwise all placements of
        /// the axis. With at least two, the interpolation range runs from the first to the last
        /// mapped station, for example placements at 10 and 50 give the interval 10 to 50; with
        /// fewer, a null interval is passed to the base implementation.
        /// </summary>
        protected List<SectionLocation> generateInterpolatedSections()
        {
            List<Placement> selectedPlacements = m_axisData.placements.Where(pl => m_definition.Locations.PlacementIds.ContainsKey(pl.uid)).ToList();
            if (selectedPlacements.Count >= 2)
                selectedPlacements = selectedPlacements.OrderBy(pl => pl.station).ToList();
            else
                selectedPlacements = m_axisData.placements.OrderBy(pl => pl.station).ToList();
            Interval stations = null; 
            if (selectedPlacements.Count >= 2)
                stations = Interval.create(mapToDependentAxis(selectedPlacements.First().station), mapToDependentAxis(selectedPlacements.Last().station));
            var secs = base.generateInterpolatedSections(stations);
            // When sections are also created at placements, the first and last interpolated
            // sections are removed, leaving the range ends to the placement sections.
            if (m_definition.Locations.CreatePlacements && secs.Count >= 2 && m_sections.Count >= 2)
            {
                secs.RemoveAt(0);
                secs.RemoveAt(secs.Count - 1);
            }
            return secs;
        }

        /// <summary>
        /// One section per PlacementIds entry flagged as supplementary, at the station stored in
        /// that entry and not tied to an axis placement.
        /// </summary>
        private List<SectionLocation> generateSupplementaryPlacements()
        {
            List<KeyValuePair<string, PlacementItem>> suplementaryPlacements = m_definition.Locations.PlacementIds.Where(pl => pl.Value.IsSuplementary).ToList();
            if (!suplementaryPlacements.Any())
                return new List<SectionLocation>();

            List<Transform> deriv = InfraCurveFactory.getDerivativesAtStations(Axis, suplementaryPlacements.Select(pl => mapToDependentAxis(pl.Value.Station)), false);
            List<SectionLocation> sections = new List<SectionLocation>();
            foreach ((Transform sys, KeyValuePair<string, PlacementItem> p) in deriv.Zip(suplementaryPlacements, (sys, p) => (sys, p)))
            {
                double stationOnDependentAxis = mapToDependentAxis(p.Value.Station);
                (Transform reference, Transform deformed) = ShopDrawingEngine.defineCoordinateSystem(stationOnDependentAxis, sys, null, m_placementStations, CrossSectionTransformationMode.Shear, Orientation, ApplyRotations);
                var section = SectionLocation.CreateSection(reference, Orientation == PlacementOrientation.kOutside,
                                                            stationOnDependentAxis, new DeformationMatrix()
                                                            {
                                                                BaseSystem = reference,
                                                                DeformedSystem = deformed
                                                            });
                sections.Add(section);
            }
            return sections;
        }

        /// <summary>
        /// Returns null before processAxisData has completed. Sections for which the callback
        /// returns null are skipped rather than aborting the loop.
        /// </summary>
        private List<ElementId> createElementsAtSections(Func<SectionLocation, ElementId> create)
        {
            if (!m_initialized)
                return null;
            List<ElementId> elementIds = new List<ElementId>();
            foreach (SectionLocation sc in m_sections)
            {
                ElementId id = create(sc);
                if (id != null)
                    elementIds.Add(id);
            }
            return elementIds;
        }

        /// <summary>
        /// Without existing instances every section gets a new one. Otherwise instances are paired
        /// with sections by index: with 5 sections and 7 instances the last 2 are deleted and 5 are
        /// reused; with 3 instances and 5 sections all 3 are reused and 2 new ones are created.
        /// </summary>
        public List<ElementId> CreateItemsAtAxis()
        {
            // Null means nothing was attempted, as distinct from an empty list.
            if (!m_initialized || Symbol == null)
                return null;

            if (m_instances == null || !m_instances.Any())
                return createElementsAtSections(CreateInstance);

            int numPlacemnts = m_sections.Count;
            List<RelatedComponentArrayItem> deletableInstances = m_instances.Skip(numPlacemnts).ToList();
            List<RelatedComponentArrayItem> reusableInstances = m_instances.Take(numPlacemnts).ToList();
            var restPlacements = m_sections.Skip(reusableInstances.Count);

            foreach (var instance in deletableInstances)
                m_revitDocument.Delete(instance.Instance.Id);

            List<ElementId> elementIds = new List<ElementId>();

            foreach ((SectionLocation sc, FamilyInstance existing) in m_sections.Take(reusableInstances.Count).Zip(reusableInstances, (sc, ex) => (sc, ex.Instance)))
            {
                ElementId id = processItem(sc, existing);
                if (id != null)
                    elementIds.Add(id);
            }
            foreach (var unusedCrossSection in restPlacements)
            {
                ElementId id = processItem(unusedCrossSection, null);
                if (id != null)
                    elementIds.Add(id);
            }

            // With no sections at all, the list holds InvalidElementId so the caller still
            // receives a non-empty result.
            if (!elementIds.Any() && !m_sections.Any())
                elementIds.Add(ElementId.InvalidElementId);
            return elementIds;
        }

        private ElementId CreateInstance(SectionLocation sec)
        {
            return processItem(sec);
        }

        /// <summary>
        /// Reuses the given instance or creates a new adaptive component; the instance's type is
        /// switched to the current Symbol when they differ.
        /// </summary>
        private ElementId processItem(SectionLocation sec, FamilyInstance existing = null)
        {
            FamilyInstance instance = existing ?? AdaptiveComponentInstanceUtils.CreateAdaptiveComponentInstance(m_revitDocument, Symbol);
            if (instance == null)
            {
                Application.Instance.logError($"ComponentArray: cannot create FamilyInstance for {m_Family.FamilyName}:{m_Family.Name} - {sec.Station.ft2m()}");
                return null;
            }

            if (!instance.Symbol.IsEqual(Symbol))
                instance.Symbol = Symbol;

            var ptrefids = AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds(instance);
            // An instance without placement points cannot be positioned, so it is deleted,
            // including a reused one, and null is returned.
            if (ptrefids == null || !ptrefids.Any())
            {
                m_revitDocument.Delete(instance.Id);
                return null;
            }

            ElementId id = ptrefids.First();
            ReferencePoint point = m_revitDocument.getElement<ReferencePoint>(id);
            if (point == null)
                return null;

            // Parameters are set before the point is moved, and only the first placement point
            // receives the section origin and coordinate system.
            setParametricValues(instance, m_definition.Segment.Parameters, sec);

            Transform cs = sec.Xform;
            point.Position = cs.Origin;
            point.SetCoordinateSystem(cs);

            // Station data is written last, after the instance geometry is final.
            setStationData(sec, instance);
            return instance.Id;
        }

        /// <summary>
        /// Restores each double parameter of the segment to its family default when it differs by
        /// more than c_tol, then regenerates the document so the change takes effect.
        /// </summary>
        private void resetParametricValues(FamilyInstance instance)
        {
            if (m_defaultParameters == null)
                getDefaultParameters();
            foreach (SectionParameter param in m_definition.Segment.Parameters)
            {
                Parameter p = instance.LookupParameter(param.name);
                if (p != null && p.StorageType == StorageType.Double && m_defaultParameters.TryGetValue(param.name, out double value) && !p.AsDouble().isEqual(value, c_tol))
                    p.Set(value);
            }
            instance.Document.Regenerate();
        }

        /// <summary>
        /// Reads the defaults from a temporary instance created inside a sub-transaction that is
        /// rolled back, so the instance is not kept; Revit requires an open transaction on the
        /// document for this.
        /// </summary>
        private void getDefaultParameters()
        {
            m_defaultParameters = new Dictionary<string, double>();
            using (SubTransaction sub = new SubTransaction(m_revitDocument))
            {
                sub.Start();
                FamilyInstance instance = AdaptiveComponentInstanceUtils.CreateAdaptiveComponentInstance(m_revitDocument, Symbol);
                foreach (SectionParameter param in m_definition.Segment.Parameters)
                {
                    Parameter p = instance.LookupParameter(param.name);
                    if (p != null && p.StorageType == StorageType.Double)
                        m_defaultParameters[param.name] = p.AsDouble();
                }
                sub.RollBack();
            }
        }

        /// <summary>
        /// Stores a serializable copy of the definition with this section's station in the
        /// element's dictionary. The copy is marked supplemental when any supplementary entry's
        /// mapped station equals the section station within c_tol.
        /// </summary>
        private void setStationData(SectionLocation sc, Element target)
        {
            if (target == null)
                return;

            ComponentArraySerializableDefinition raw = m_definition.asSerializable();
            raw.Station = sc.Station;
            raw.IsSupplemental = m_definition.Locations.PlacementIds.Any(pl => pl.Value.IsSuplementary && mapToDependentAxis(pl.Value.Station).isEqual(sc.Station, c_tol));

            InfraElementDictionaryAccess infraDictionary = new InfraElementDictionaryAccess(target);
            infraDictionary.serializeToDictionary(ComponentArraySerializableDefinition.Sof_Key, raw);
        }

        /// <summary>
        /// Sorting by stored station lets CreateItemsAtAxis pair instances with the station-sorted
        /// sections by index.
        /// </summary>
        public void SetExistingInstances(List<RelatedComponentArrayItem> items)
        {
            m_instances = items.OrderBy(it => it.Definition.Station).ToList();
        }

        /// <summary>
        /// Returns null when the element holds no deserializable component array data.
        /// </summary>
        public static ComponentArrayDefinition ReadComponentArrayData(Element element)
        {
            InfraElementDictionaryAccess infraDictionary = new InfraElementDictionaryAccess(element);
            infraDictionary.deserializeFromDictionary(ComponentArraySerializableDefinition.Sof_Key, out ComponentArraySerializableDefinition raw);
            return raw?.toDefinition();
        }

        /// <summary>
        /// Works in two passes. The first sets every parameter, using the stored value for
        /// axis-distance parameters and an evaluated value for the rest. The second re-evaluates
        /// the parameters returned by OrderParametersReferencedAxis in that order, regenerating and
        /// re-reading the profile section before each, so every value is computed against the
        /// geometry left by the previous one. A missing parameter stops the process and returns
        /// false.
        /// </summary>
        private bool setParametricValues(FamilyInstance instance, List<SectionParameter> parameters, SectionLocation cs)
        {
            ElevationSection undeformed = null;
            // A local function that shares the current undeformed section with both passes.
            bool setParameter(SectionParameter param, bool resetRefereces2Axis)
            {
                Parameter p = instance.LookupParameter(param.name);
                if (p == null)
                {
                    Application.Instance.logError($"Cannot set parameter values for Component at {cs.Station}");
                    return false;
                }

                double? parameterValue;
                if (resetRefereces2Axis && param.type == ParameterVariation.AxisDist)
                    parameterValue = param.value;
                else
                    parameterValue = getValueAtPoint(cs, param, undeformed);

                // A null value leaves the parameter untouched, and a value within c_tol of the
                // current one is not written.
                if (parameterValue.HasValue && !p.AsDouble().isEqual(parameterValue.Value, c_tol))
                    p.Set(parameterValue.Value);

                return true;
            }

            foreach (SectionParameter param in parameters)
            {
                if (!setParameter(param, true))
                    return false;
            }
            // The evaluator works in main-axis stations, so the section station is mapped back
            // before ordering.
            List<SectionParameter> aligned2Geometry = m_evaluator.OrderParametersReferencedAxis(parameters, mapFromDependentAxis(cs.Station));
            foreach (SectionParameter param in aligned2Geometry)
            {
                instance.Document.Regenerate();
                undeformed = instance.defineSectionFromProfile();
                if (!setParameter(param, false))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The section station is mapped back to the main axis before evaluation.
        /// </summary>
        private double? getValueAtPoint(SectionLocation cs, SectionParameter param, ElevationSection geometry)
        {
            double stationOnMainAxis = mapFromDependentAxis(cs.Station);
            // A deformation is passed only when the section has a non-identity deformation matrix;
            // otherwise the evaluator receives null.
            Transform deformation = cs.Deformation != null && !cs.Deformation.IsIdentity ? cs.DeformedOrientation : null;
            double? result = m_evaluator.GetParameterAtStation(stationOnMainAxis, param, deformation, 0, geometry);
            return result;
        }
    }
}
