/*
 * Creates or updates Revit structural trusses between two placements on a bridge axis, one truss
 * per target axis. A constructor stores the axis data, the truss definition and the family symbol,
 * and takes the Revit document from that symbol. `processAxisData` must run first. It sorts the
 * placements by station, builds a frame and a derivative at each one, and turns them into section
 * locations keyed by placement uid. `CreateItemsAsStructuralTruss` then works through each target
 * axis. It maps the definition's start and end sections onto that axis's curve to get a line. It
 * then creates a truss, or moves the existing one, fixes its level and end elevations, and writes
 * a copy of the definition onto the element.
 */
namespace BrareRio.Revit.Infra
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using BrareRio.Analysis;
    using BrareRio.DBUtils;
    using BrareRio.Geometry;
    using static BrareRio.Revit.Common;
    using BrareRio.Revit.ExtensionMethods;
    using BrareRio.Revit.Geometry;
    using BrareRio.Revit.Infra.Dialogs;
    using BrareRio.Utils;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class TrussSystemEngine
    {
        // tolerance for coordinate changes
        private const double c_tol = 0.0001;
        // threshold to distinguish between nearly linear and truly curved
        private const double c_rad_eps = 1e-6;

        // revit data
        private Document m_revitDocument;
        /// <summary>
        /// Source bridge axis; its placements and geometry drive every station, frame and section
        /// computed here.
        /// </summary>
        private brarerio.model.bridge.Axis m_axisData;
        /// <summary>
        /// Cache filled lazily by the `Axis` property; `generatePlacementsOnAxis` reads this field
        /// directly, so `Axis` must have been read before it runs.
        /// </summary>
        private Curve3d m_alignment;

        /// <summary>
        /// Template definition; each target axis gets its own duplicate with `HostAxisId` set to
        /// that axis.
        /// </summary>
        private TrussElementDefinition m_definition;

        // connection mode for truss location
        private CrossSectionTransformationMode Mode { get; set; } = CrossSectionTransformationMode.Shear;

        // truss type defined by family symbol
        private Autodesk.Revit.DB.Structure.TrussType Symbol
        {
            get
            {
                // With no family symbol there is no truss type, and the create paths return early.
                if (m_Family == null)
                    return null;
                // The symbol is activated before use, so reading this property can change the
                // document.
                if (!m_Family.IsActive)
                    m_Family.Activate();

                // Returns null when the selected symbol is not a `TrussType`, which also stops
                // creation.
                return m_Family as Autodesk.Revit.DB.Structure.TrussType;
            }
        }

        // base data

        // flag for basic validity
        private bool m_initialized;
        // calculated stations on axis
        private List<CurveStation> m_placementStations;

        // selected family symbol
        private Autodesk.Revit.DB.FamilySymbol m_Family;

        public TrussSystemEngine(brarerio.model.bridge.Axis axis, TrussData data, List<ReferencedAxis> target)
        {
            m_axisData = axis;
            m_targetAxes = target;
            m_Family = data.SelectedFamily;
            m_definition = data.Raw();

            m_placementStations = new List<CurveStation>();
            // The document comes from the family symbol, so the symbol must not be null.
            m_revitDocument = m_Family.Document;
            m_sections = new Dictionary<string, SectionLocation>();
            m_initialized = false;
            m_geometry = new Dictionary<string, Curve3d>();
        }


        public TrussSystemEngine(brarerio.model.bridge.Axis axis, TrussElementDefinition data, List<ReferencedAxis> target, Autodesk.Revit.DB.FamilySymbol fam)
        {
            m_axisData = axis;
            m_targetAxes = target;
            m_Family = fam;
            m_definition = data;

            m_placementStations = new List<CurveStation>();
            m_revitDocument = m_Family.Document;
            m_sections = new Dictionary<string, SectionLocation>();
            m_initialized = false;
            m_geometry = new Dictionary<string, Curve3d>();
        }


        /// <summary>
        /// Uses the first placement's default orientation, and positive when the axis, its
        /// placements or the value are missing.
        /// </summary>
        private brarerio.model.bridge.PlacementOrientation Orientation => m_axisData?.placements?.FirstOrDefault()?.default_orientation ?? brarerio.model.bridge.PlacementOrientation.positive;

        /// <summary>
        /// Falls back to true when there is no definition, so rotations are applied by default.
        /// </summary>
        private bool ApplyRotations => m_definition?.ApplyRotations ?? true;

        /// <summary>
        /// Computes the main axis curve once and keeps it in `m_alignment` for later calls.
        /// </summary>
        private Curve3d Axis => m_alignment ?? (m_alignment = InfraCurveFactory.computeSofGeoCurve(m_axisData.geometry));

        // section id
        // and section location
        private Dictionary<string, SectionLocation> m_sections;

        /// <summary>
        /// Existing trusses keyed by target axis id. When null or empty,
        /// `CreateItemsAsStructuralTruss` builds everything new.
        /// </summary>
        private Dictionary<string, Truss> m_instances;
        private List<ReferencedAxis> m_targetAxes;
        /// <summary>
        /// Per-axis curve cache keyed by `ReferencedAxis.Id`, filled by `GetGeometry`.
        /// </summary>
        private Dictionary<string, Curve3d> m_geometry;

        private Curve3d GetGeometry(ReferencedAxis ax)
        {
            if (!m_geometry.TryGetValue(ax.Id, out Curve3d geo))
            {
                // A dependent axis is built from the main axis shifted by its U and V offsets. Any
                // other axis uses its own geometry. Each result is cached, so each axis curve is
                // computed only once.
                geo = ax.IsDependentAxis ?
                      InfraCurveFactory.computeSofDependentCurve(m_axisData,
                                                                    ax.DependentAxis.Offsets[DependentAxisDefinition.OffsetDirection.U],
                                                                    ax.DependentAxis.Offsets[DependentAxisDefinition.OffsetDirection.V],
                                                                    Axis,
                                                                    ParametrizationMode.UniformDistribution)
                    : InfraCurveFactory.computeSofGeoCurve(ax.Axis.geometry);


                m_geometry[ax.Id] = geo;
            }
            return geo;
        }

        public void setExistingInstances(Dictionary<string, Truss> items)
        {
            m_instances = items;
        }

        public bool processAxisData()
        {
            // Cleared first so a failed or empty run leaves the engine unusable until a later
            // successful call.
            m_initialized = false;
            // Sorting by station keeps the derivatives, coordinate systems and placements in the
            // same order when they are zipped below; `Zip` stops at the shortest list.
            var ordered = m_axisData.placements.OrderBy(pl => pl.station).ToList();
            // Reading `Axis` here also fills `m_alignment`, which `generatePlacementsOnAxis`
            // needs.
            var derivatives = InfraCurveFactory.getDerivativesAtStations(Axis, ordered.Select(pl => pl.station), Orientation == brarerio.model.bridge.PlacementOrientation.positive);
            var coordinateSystems = getCorrdinateSystemsAtPlacement(ordered);

            // orientation of coordinate system may vary
            m_placementStations = coordinateSystems.Zip(derivatives, (a, b) => (a, b)).
                Zip(ordered, (t, a) => (a, t.a, t.b)).
                Select(rp => new CurveStation() { Parameter = rp.Item1.station, Point = rp.Item2.Origin, Psys = rp.Item2, Csys = rp.Item3, PlacamentRotation = InfraCurveFactory.hasPlacementDistortion(rp.Item1) }).ToList();

            // Must come after `m_placementStations` is set, because `defineCoordinateSystem` reads
            // those stations.
            m_sections = generatePlacementsOnAxis();
            // Success means at least one section was produced.
            m_initialized = m_sections.Any();
            return m_initialized;
        }

        private List<Transform> getCorrdinateSystemsAtPlacement(List<brarerio.model.bridge.Placement> ordered)
        {
            // No placements gives no frames, and then no sections.
            if (!ordered.Any())
                return new List<Transform>();

            // Works on copies so the axis data is left unchanged. Each copy gets the engine's
            // orientation. When rotations are off, the layout direction and local transform are
            // cleared so the frame comes only from the curve.
            var preparation = ordered.Select(it => new brarerio.model.bridge.Placement()
            {
                id = it.id,
                station = it.station,
                type = it.type,
                uid = it.uid,
                default_orientation = Orientation,
                layout_direction = ApplyRotations ? it.layout_direction : null,
                local_xform = ApplyRotations ? it.local_xform : new brarerio.model.bridge.PlacementLocalXform() { x = null, y = null, z = null }
            }).ToList();

            var result = InfraCurveFactory.getPlacementCoordinateSystem(preparation, m_axisData.geometry);

            return result;
        }

        private Dictionary<string, SectionLocation> generatePlacementsOnAxis()
        {
            // Same ordering as in `processAxisData`, so frame i belongs to placement i.
            var ordered = m_axisData.placements.OrderBy(pl => pl.station).ToList();
            var coordinateSystems = getCorrdinateSystemsAtPlacement(ordered);

            var left = InfraCurveFactory.getStastions(m_axisData.geometry.plan_view);
            var last = left.Last();

            var sections = new Dictionary<string, SectionLocation>();
            foreach (var item in coordinateSystems.Zip(ordered, (sys, p) => (sys, p)))
            {
                // Reads `m_alignment` directly rather than through `Axis`, so it relies on the
                // cache already being filled.
                var alignmentDerivative = InfraCurveFactory.getDerivativesAtStation(m_alignment, item.p.station, false);

                // Always uses shear mode and returns both the undeformed and the displaced frame
                // at the station.
                var (initial, displaced) = ShopDrawingEngine.defineCoordinateSystem(item.p.station, alignmentDerivative, item.sys, m_placementStations, CrossSectionTransformationMode.Shear, Orientation, ApplyRotations);

                var section = SectionLocation.CreateSection(initial, Orientation == brarerio.model.bridge.PlacementOrientation.positive, item.p.station, new DeformationMatrix() { BaseSystem = initial, DeformedSystem = displaced });

                // Keyed by placement uid. A repeated uid overwrites the earlier section, and later
                // lookups use the definition's placement Guid against these keys.
                sections[item.p.uid] = section;
            }
            return sections;
        }

        public List<ElementId> CreateItemsAsStructuralTruss()
        {
            // Null means nothing was attempted, unlike an empty list, which means no truss could
            // be built. Creating or changing elements needs an open Revit transaction held by the
            // caller.
            if (!m_initialized || Symbol == null)
                return null;

            if (m_instances == null || !m_instances.Any())
            {
                // No existing trusses, so a new truss is built on every target axis.
                var items = createElementsOnAxis(createItemAsStructuralTruss);

                return items.Cast<Element>().Select(e => e.Id).ToList();
            }

            var result = new List<ElementId>();
            foreach (var axis in m_targetAxes)
            {
                // A target axis without an existing truss leaves `it` null, and a new truss is
                // created for it.
                m_instances.TryGetValue(axis.Id, out var it);
                var copy = m_definition.Duplicate();
                copy.HostAxisId = axis.Id;
                // Failed axes are only logged inside the call and are left out of the returned
                // ids.
                var item = processItemAsStructuralTruss(copy, axis, it);
                if (item != null)
                    result.Add(item.Id);
            }

            return result;
        }

        public void StoreData(Element host)
        {
            StoreData(host, Definition);
        }

        public static void StoreData(Element host, TrussElementDefinition definition)
        {
            // With no definition, nothing is written to the host element.
            if (definition == null)
                return;

            var accessHost = new InfraElementDictionaryAccess(host);
            accessHost.serializeToDictionary<TrussElementDefinition>(TrussElementDefinition.Sof_Key, definition);
        }

        private List<object> createElementsOnAxis(Func<ReferencedAxis, object> create)
        {
            // Returns null when `processAxisData` has not succeeded; items that fail to build are
            // skipped.
            if (!m_initialized)
                return null;
            List<object> objects = new List<object>();
            foreach (var axis in m_targetAxes)
            {
                var item = create(axis);
                if (item != null)
                    objects.Add(item);
            }
            return objects;
        }

        private Element createItemAsStructuralTruss(ReferencedAxis ax)
        {
            var copy = m_definition.Duplicate();
            copy.HostAxisId = ax.Id;
            return processItemAsStructuralTruss(copy, ax);
        }

        public TrussElementDefinition Definition => m_definition;

        private Element processItemAsStructuralTruss(TrussElementDefinition def, ReferencedAxis ax, Truss existing = null)
        {
            // start and end locations
            if (!m_sections.TryGetValue(def.StartPlacement.Guid, out var st))
            {
                // Both ends must resolve to a computed section, or no truss is built for this
                // axis.
                Application.Instance.logError($"Cannot find Placement {def.StartPlacement} on axis {m_axisData.id}");
                return null;
            }

            if (!m_sections.TryGetValue(def.EndPlacement.Guid, out var ed))
            {
                Application.Instance.logError($"Cannot find Placement {def.EndPlacement} on axis {m_axisData.id}");
                return null;
            }

            // declare outside to avoid computing the same function multiple times
            var curve = GetGeometry(ax);
            // Null when either station cannot be mapped onto this axis or the ends are too close
            // together.
            var geometry = defineTrussGeometry(st, ed, curve);
            if (geometry == null)
            {
                Application.Instance.logError($"Cannot create Truss from {def.StartPlacement} to {def.EndPlacement} on axis {m_axisData.id}");
                return null;
            }


            Truss truss;

            if (existing == null)
            {
                // The tangent at the line's start is the plane normal. The orthonormal basis built
                // from it, with its origin at the start point, defines the sketch plane that hosts
                // the truss.
                var normal = geometry.ComputeDerivatives(0, true).BasisX.Normalize();
                var basis = GeomFunc.createOrthoNormalSystem(normal);
                var toCreate = Plane.Create(new Frame(geometry.GetEndPoint(0), basis.BasisX, basis.BasisY, basis.BasisZ));
                var sketch = SketchPlane.Create(m_revitDocument, toCreate);

                truss = Autodesk.Revit.DB.Structure.Truss.Create(m_revitDocument,
                                       Symbol.Id,
                                       sketch.Id,
                                       geometry);

                // Both chords are detached right after creation; existing trusses keep their chord
                // state.
                truss.DetachChord(TrussChordLocation.Top);
                truss.DetachChord(TrussChordLocation.Bottom);
            }
            else
            {
                truss = existing;
                // update location
                if (truss.Location is LocationCurve loc)
                {
                    // The curve is reassigned only when an end point has moved by more than 1e-8,
                    // which avoids needless changes.
                    if (!loc.Curve.GetEndPoint(0).IsEqual(geometry.GetEndPoint(0), 0.00000001) || !loc.Curve.GetEndPoint(1).IsEqual(geometry.GetEndPoint(1), 0.00000001))
                    {
                        loc.Curve = geometry;
                    }
                }

                // update truss type
                if (truss.TrussType.Id != Symbol.Id)
                {
                    // need to update..
                    truss.TrussType = Symbol;
                }
            }

            //lock constraints at end points 
            var lockTop = truss.get_Parameter(BuiltInParameter.STRUCTURAL_BEAM_END0_ELEVATION);
            // END0 and END1 are the start and end elevation parameters; below they receive the end
            // Z values taken relative to the level.
            var lockBottom = truss.get_Parameter(BuiltInParameter.STRUCTURAL_BEAM_END1_ELEVATION);


            // check whether level needs to be updated first
            if (truss.LevelId.IntegerValue != Level.Id.IntegerValue)
            {
                // A read-only level parameter is handled by first changing both end elevations,
                // then setting the level. The end elevations are rewritten from the geometry
                // further down anyway.
                var param = truss.get_Parameter(BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM);

                if (param == null)
                {
                    // cannot change level..
                    Application.Instance.logWarning($"Cannot set level parameter to beam {truss.Id.IntegerValue}");
                }
                else if (!param.IsReadOnly)
                {
                    param.Set(Level.Id);
                }
                else
                {

                    // in this case unlock parameters first
                    if (lockTop != null)
                        lockTop.Set(lockTop.AsDouble() + 1.0);
                    // Shifts the end elevation by 1.0 before the level change. The check below
                    // then sees a difference and resets it.
                    if (lockBottom != null)
                        lockBottom.Set(lockBottom.AsDouble() + 1.0);


                    param.Set(Level.Id); // lock afterwards
                }
            }

            // Offsets are end Z minus level elevation. For example, start Z 12.5 on a level at 0.0
            // gives 12.5. They are written only when they differ by more than `c_tol`.
            var elevation = Level.Elevation;
            var elevationTopCorrected = geometry.GetEndPoint(0).Z - elevation;
            var elevationBottomCorrected = geometry.GetEndPoint(1).Z - elevation;



            if (lockTop != null && !BrareRio.Utils.Math.isEqual(lockTop.AsDouble(), elevationTopCorrected, c_tol))
                lockTop.Set(elevationTopCorrected);
            if (lockBottom != null && !BrareRio.Utils.Math.isEqual(lockBottom.AsDouble(), elevationBottomCorrected, c_tol))
                lockBottom.Set(elevationBottomCorrected);


            // Stores the per-axis copy of the definition, with its `HostAxisId`, on the truss so
            // it can be read back later.
            setTrussData(def, truss);
            return truss;
        }

        private Curve defineTrussGeometry(SectionLocation sec0, SectionLocation sec1, Curve3d axis)
        {
            // Turns a section on the main axis into a point on the reference axis. When a deformed
            // orientation exists, the section's X direction guides the station mapping.
            XYZ map(SectionLocation sec, Curve3d refAxis)
            {
                // set normal vector to additional parameter
                var transform = sec.DeformedOrientation == null ? null : sec.Xform;
                var xvec = transform?.BasisX.Normalize();

                var sofNormal = xvec == null ? null : new Vector3d(xvec.X, xvec.Y, xvec.Z); ;

                // Alignment curves are evaluated in alignment mode, and other curves by derivative
                // vector.
                var evalMode = refAxis is AlignmentCurve3d ? Curve3d.EvaluationMode.Alignment : Curve3d.EvaluationMode.DerivativeVector;

                // May return no station. The warning then names the main-axis station, and the
                // truss on this axis is skipped.
                var attemptedStation = InfraCurveFactory.mapToReferenceAxis(refAxis, Axis, sec.Station, sofNormal, evalMode);

                if (!attemptedStation.HasValue)
                {
                    Application.Instance.logWarning($"Cannot map station to refeence axis {sec.Station}");
                    return null;
                }
                else
                {
                    // The frame is filled by `eval` at the mapped station; only its origin is used
                    // as the point.
                    var frame = new Xform();

                    // the refecence axis is required to be in UCS, so no transform artihmentic here
                    refAxis.eval(attemptedStation.Value, frame, evalMode);

                    return frame.origin().ToXYZ();
                }
            }

            var start = map(sec0, axis);
            var end = map(sec1, axis);

            // Ends closer than Revit's short-curve tolerance would not make a valid bound line, so
            // null is returned instead.
            if (start is null || end is null || start.DistanceTo(end).isLessOrEqual(GeomFunc.ShortCurveTolerance))
                return null;

            // A straight line between the two mapped points, even when the reference axis is
            // curved.
            var line = Autodesk.Revit.DB.Line.CreateBound(start, end);
            return line;
        }

        private string makeLevelName()
        {
            // The level name is built from the decoded axis id, so each axis gets one shared base
            // level.
            var readableSystemId = InfraExtension.decodeAxisId(m_axisData.id);

            string myLevelName = $"Base Level Axis {readableSystemId}";
            return myLevelName;
        }

        private Autodesk.Revit.DB.Level m_level;

        private Autodesk.Revit.DB.Level Level
        {
            get
            {
                // The level is looked up by name once and then cached for the engine's lifetime.
                if (m_level == null)
                {
                    var tmp = makeLevelName();
                    m_level = m_revitDocument.getElement<Level>(tmp);
                    if (m_level == null)
                    {
                        // Created only when no level of that name exists, and renamed so later
                        // lookups find it. Because its elevation is 0.0, end offsets equal
                        // absolute Z values.
                        m_level = Level.Create(m_revitDocument, 0.0); // 0.0 does not matter since we represent everything in a flat 2d space
                        if (m_level.Name != tmp)
                            m_level.Name = tmp;
                    }
                }

                return m_level;
            }
        }

        private void setTrussData(TrussElementDefinition definition, Element target)
        {
            // A null element is ignored.
            if (target == null)
                return;

            var dictionary = new InfraElementDictionaryAccess(target);
            dictionary.serializeToDictionary<TrussElementDefinition>(TrussElementDefinition.Sof_Key, definition);
        }

        public static TrussElementDefinition ReadTrussData(Element element)
        {
            var dictionary = new InfraElementDictionaryAccess(element);
            // Returns whatever the dictionary read produces for the key, which may be null when
            // nothing was stored.
            dictionary.deserializeFromDictionary<TrussElementDefinition>(TrussElementDefinition.Sof_Key, out var result);
            return result;
        }

    }
}
