    /*
     * Builds shop-drawing output in a Revit project for one bridge axis: section views with
     * dimensions copied from profile families, placement grids and symbols, station detail items,
     * a multi-segment axis grid and a plan view of axis annotations. The constructor only stores
     * the axis data and collects component solids. processAxisData must succeed before the
     * placement-based create methods run, and processSectionData must run before
     * createSectionsAndAssociatedDetailItmes, because it fills the dimension table that method
     * reads by component id and placement uid. The overload of processAxisData that takes related
     * placements rebuilds placements paired by index with elements made earlier, which the Update
     * methods move, turn or rename. Each created element gets a station or axis record in its
     * element dictionary, read back by the static read methods.
     */
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using BrareRio.Revit.Geometry;
    using BrareRio.Geometry;
    using BrareRio.Analysis;
    using BrareRio.DBUtils;
    using Autodesk.Revit.DB;
    using BrareRio.Utils;
    using BrareRio.Revit.Infra;
    using BrareRio.Revit.ExtensionMethods;
    using BrareRio.Revit;
    using Math = System.Math;
    using Units = Autodesk.Revit.DB.Units;

    namespace BrareRio.Revit.Infra
    {
        /// <summary>
        /// Class that creates shop drawings
        /// </summary>
        public class ShopDrawingEngine : IDisposable
        {
            /// <summary>
            /// Substring looked for in symbol names when createAnnotationsAtStation has to swap an
            /// axis annotation for a mirrored type of the same family.
            /// </summary>
            private static readonly string s_mirroedFamilyInfix = "Mirrored";

            /// <summary>
            /// Project document that receives every view, grid, annotation and dimension; profile
            /// families are opened as separate documents and closed again inside
            /// processSectionData.
            /// </summary>
            protected Document m_revitDocument;

            /// <summary>
            /// Axis input: geometry, placements, id, uid and variables. It is only read, never
            /// changed, by the station and coordinate-system computations.
            /// </summary>
            protected brarerio.model.bridge.Axis m_axisData;

            /// <summary>
            /// Supplementary axis data; only StationingBeginning is read, as the start value for
            /// station labels and annotation station parameters.
            /// </summary>
            protected SupplementaryAxisDefinition m_axisSupplement;

            /// <summary>
            /// Alignment computed from the axis geometry by processAxisData; the placement
            /// generators compute it again from the geometry when it is still null.
            /// </summary>
            protected Curve3d m_alignment;

            /// <summary>
            /// Curve form of m_alignment. A null value makes both processAxisData overloads return
            /// false. It is evaluated at parameters 0 and 1 for the start and end points.
            /// </summary>
            protected IGeoCurve m_axis;

            /// <summary>
            /// Template given to each new section by setViewProperties; InvalidElementId until
            /// ViewTemplateId is set.
            /// </summary>
            protected ElementId m_viewTemplate;

            /// <summary>
            /// Components with their station interval and solids. Station lookups take the first
            /// component in this list whose interval contains the station, so list order decides
            /// overlaps.
            /// </summary>
            protected List<ExtendedComponent> m_components;

            /// <summary>
            /// Substructure components; only their instance ids are used, to keep them visible in
            /// the axis annotation view.
            /// </summary>
            protected List<RelatedSubstructureComponent> m_subcomponents;

            /// <summary>
            /// Elements made earlier, set only by the processAxisData overload that takes related
            /// placements; entry i belongs to m_placements[i].
            /// </summary>
            protected List<PlacementElement> m_existingItems;

            /// <summary>
            /// Stationing options that decide which placements are made (selected, interpolated, at
            /// knots, supplementary), their orientation, and whether rotations, envelope and
            /// start-station increments apply.
            /// </summary>
            protected ShopDrawingStationing m_stationing;

            /// <summary>
            /// Placements in ascending station order once processAxisData has run; every create and
            /// update loop walks this list.
            /// </summary>
            private List<Placement> m_placements;

            /// <summary>
            /// All axis placements, selected or not, in station order, each with its placement
            /// system (Psys) and curve frame (Csys); defineCoordinateSystem interpolates rotations
            /// between them.
            /// </summary>
            protected List<CurveStation> m_placementStations;

            /// <summary>
            /// Dimension definitions keyed first by component definition id, then by placement uid;
            /// built from scratch by processSectionData.
            /// </summary>
            private Dictionary<string, Dictionary<string, List<DimensionDefinition>>> m_dimensions;

            /// <summary>
            /// Evaluates section parameters at a station, including those tied to other axes; it
            /// holds per-instance field values keyed by instance id, set in initializeVariables.
            /// </summary>
            protected ParameterEvaluator m_evaluator;

            /// <summary>
            /// Document units, read once by getUnits and reused.
            /// </summary>
            private Units m_units;

            /// <summary>
            /// True only after a processAxisData overload has succeeded; createPlacmentElements and
            /// processSectionData check it.
            /// </summary>
            protected bool m_initialized;

            /// <summary>
            /// Name found by getOverridenAxisName; when set it replaces the axis's own name in
            /// AxisName.
            /// </summary>
            private string m_overridenAxisName;

            /// <summary>
            /// Length tolerance for comparing stations, distances, points and knot values.
            /// </summary>
            protected const double c_eps = 0.0001;

            /// <summary>
            /// Angle tolerance in radians for deciding whether a rotation is needed.
            /// </summary>
            protected const double c_rad_eps = 1e-06;

            /// <summary>
            /// Tolerance for splitting the axis curve into basic curves and for comparing grid
            /// segments in updateAxisGrid.
            /// </summary>
            private const double c_approxCurves = 0.01;

            /// <summary>
            /// Suffixes of a stable reference representation checked in processSectionData to tell
            /// which end of a curve a reference points to.
            /// </summary>
            private const string c_curveEnd0 = "/0";

            private const string c_curveEnd1 = "/1";

            /// <summary>
            /// Type name of the station detail symbol used when no grid is tied to the placement.
            /// </summary>
            private const string s_station_detail_onAxis = "On Axis";

            /// <summary>
            /// Type name of the station detail symbol used when the placement is tied to a grid.
            /// </summary>
            private const string s_station_detail_onGrid = "On Grid";

            /// <summary>
            /// Annotation families cached by the properties below; while a lookup returns null it
            /// is tried again on the next access.
            /// </summary>
            private Family m_axisAnnotation;

            private Family m_gridAnnotation;

            /// <summary>
            /// Actions put off until Dispose, where they all run inside one committed transaction
            /// on the project document.
            /// </summary>
            private event Action<Document> ComplementaryActions;

            /// <summary>
            /// Gets or sets the view template that should be applied to section views.
            /// </summary>
            public ElementId ViewTemplateId
            {
                get => m_viewTemplate;
                set => m_viewTemplate = value;
            }

            /// <summary>
            /// Lazily finds the view-based horizontal alignment detail family. When it stays null,
            /// the axis annotation methods return null.
            /// </summary>
            protected Family AxisAnnotation
            {
                get
                {
                    if (m_axisAnnotation == null)
                        m_axisAnnotation = getAxisAnnotationFamily();
                    return m_axisAnnotation;
                }
            }

            /// <summary>
            /// Lazily finds the view-based station detail family; createGridStationAnnotations
            /// returns null while it is missing.
            /// </summary>
            protected Family GridStationAnnotation
            {
                get
                {
                    if (m_gridAnnotation == null)
                        m_gridAnnotation = getGridAnnotationFamily();
                    return m_gridAnnotation;
                }
            }

            /// <summary>
            /// Creates a new instance of the shop drawing engine
            /// <param name ="rvtDoc">Revit document</param>
            /// <param name ="data">Axis data and component arrangements</param>
            /// </summary>
            public ShopDrawingEngine(Document rvtDoc, ShopDrawingCreatorData data, List<RelatedComponent> related, List<RelatedSubstructureComponent> relatedSub = null, List<ReferencedAxis> dependentAxes = null)
            {
                // Only references to the input are stored here; no curve, placement or coordinate
                // system is computed until processAxisData runs.
                m_revitDocument = rvtDoc;
                m_axisData = data.Axis;
                m_axisSupplement = data.Data;
                m_stationing = data.Stationing;
                // InvalidElementId until the ViewTemplateId setter is used; setViewProperties
                // assigns whatever value is here.
                m_viewTemplate = ElementId.InvalidElementId;

                // Geometry is read at fine detail, with references and with objects not visible by
                // default, so the solids used for section sizing include all instance geometry.
                Options op = new Options()
                {
                    ComputeReferences = true,
                    DetailLevel = ViewDetailLevel.Fine,
                    IncludeNonVisibleObjects = true
                };
                // Each component gets an interval from its segment's start placement station to
                // its end placement station, and its instance solids in the order the collector
                // returns them.
                SolidCollector collector = new SolidCollector
                {
                    UseInstanceGeometry = true
                };
                // Only solids are kept from the instance geometry; anything that is not a Solid
                // becomes null in the list.
                m_components = related.Select(c => new ExtendedComponent()
                {
                    Component = c,
                    Intrvl = Interval.create(c.Definition.Segment.start_placement.station, c.Definition.Segment.end_placement.station),
                    Geometry = collector.collectGeometryObjects(c.Instance.get_Geometry(op)).Select(sd => sd as Solid).ToList()
                }).ToList();

                // A null substructure list becomes empty so createAxisAnnotations can select from
                // it without a null check.
                m_subcomponents = relatedSub ?? new List<RelatedSubstructureComponent>();
                // The engine starts uninitialised; the placement-based create methods return null
                // until processAxisData sets this.
                m_initialized = false;
                m_overridenAxisName = null;

                // Dependent axes are grouped by id so that duplicate ids keep only their first
                // entry instead of making ToDictionary throw.
                m_evaluator = new ParameterEvaluator(m_axisData, dependentAxes?.GroupBy(da => da.Id).ToDictionary(da => da.First().Id, da => da.First()), null);
            }

            /// <summary>
            /// Name used for grids, placement names and view names: the override from
            /// getOverridenAxisName when it is set, else the axis's own name.
            /// </summary>
            private string AxisName
            {
                get
                {
                    if (!string.IsNullOrEmpty(m_overridenAxisName))
                        return m_overridenAxisName;
                    return m_axisData.getAxisName();
                }
            }

            /// <summary>
            /// Units are read from the document once and then reused, so a later change to document
            /// units is not picked up by this engine.
            /// </summary>
            protected Units getUnits()
            {
                if (m_units == null)
                    m_units = m_revitDocument.GetUnits();
                return m_units;
            }

            /// <summary>
            /// Formats a length in the document's units; used for the distance part of station
            /// labels and view names.
            /// </summary>
            protected string getLength(double value)
            {
                return UnitFormatHelper.Format(getUnits(), UnitType.UT_Length, value, true, true);
            }

            /// <summary>
            /// Processes raw axis data for creation of shop drawings
            /// <returns> True if axis data were successfully processed. Useful placements for creation of shop drawings
            /// are available only if the procedure ends with true value.  </returns>
            /// </summary>
            public bool processAxisData()
            {
                // Reset first so a failed run leaves the engine uninitialised even after an
                // earlier success. The alignment is rebuilt on every call, replacing any earlier
                // one.
                m_initialized = false;
                m_alignment = InfraCurveFactory.computeSofGeoCurve(m_axisData.geometry);
                m_axis = InfraCurveFactory.toGeoCurve(m_alignment);
                if (m_axis == null)
                    return false;
                // The name is fixed before any placement is made, so every placement created below
                // carries the same axis name.
                m_overridenAxisName = getOverridenAxisName();

                // All axis placements, selected or not, sorted by station; they become the
                // reference stations for rotation interpolation.
                var orederedPlacements = m_axisData.placements.OrderBy(pl => pl.station).ToList();
                // Curve frames at the placement stations, with the last argument true only when
                // the stationing orientation is right.
                var derivatives = InfraCurveFactory.getDerivativesAtStations(m_alignment, orederedPlacements.Select(pl => pl.station),
                                                                                   m_stationing.Orientation == brarerio.model.bridge.PlacementOrientation.right);
                // Placement systems for the same sorted placements, computed with the stationing
                // orientation and rotation setting.
                var coordinateSystems = getCorrdinateSystemsAtPlacement(orederedPlacements);
                // Placements, coordinate systems and derivatives are zipped by index, which relies
                // on all three lists following the same station order.
                m_placementStations = orederedPlacements.Zip(coordinateSystems.Zip(derivatives, (b, c) => new { b, c }), (a, t) => new { a, t.b, t.c }).
                    Select(rp => new CurveStation
                    {
                        Parameter = rp.a.station,
                        Point = rp.b.Origin,
                        Psys = rp.b,
                        Csys = rp.c,
                        PlacamentRotation = InfraCurveFactory.hasPlacementDistortion(rp.a)
                    }).
                    ToList();
                // Selected on-axis placements go into m_placements first;
                // generateInterpolatedPlacements reads their first and last stations, so they must
                // be present before it runs.
                m_placements = generatePlacementsOnAxis();

                // Interpolated and knot placements are added only when their options are on;
                // supplementary ones are always requested and come back empty when none are
                // selected.
                if (m_stationing.Interpolation)
                    m_placements.AddRange(generateInterpolatedPlacements());
                if (m_stationing.ConsiderInterpolationPoints)
                    m_placements.AddRange(generatePlacementsAtInterpolationPoints());

                m_placements.AddRange(generateSupplementaryPlacements());
                // All placement sources are merged and sorted by station; the update methods later
                // pair placements with existing items by position in this list.
                m_placements = m_placements.OrderBy(pl => pl.S).ToList();
                // Without on-axis placements, processing still succeeds when only the axis
                // envelope is asked for.
                m_initialized = (!m_stationing.CreatePlacements && m_stationing.CreateEnvelope) || m_placements.Any();
                // For example CreatePlacements off and CreateEnvelope on gives true even with no
                // placements, so createAxisGrid and createAxisAnnotations can still follow.
                return m_initialized;
            }

            /// <summary>
            /// Chooses the name used for placements and views when the axis id carries one, or
            /// otherwise a free grid name, so new grids do not clash with existing ones.
            /// </summary>
            private string getOverridenAxisName()
            {
                // A name decoded from the axis id wins over any generated letter name.
                var name = m_axisData.id.decodeAxisId();
                if (!string.IsNullOrEmpty(name))
                    return name;

                // When the axis id holds no name, the first grid name not yet in the document is
                // used: A..Z, then A1..Z1, and so on up to Z1000; the axis uid is the last
                // fallback.
                char[] letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();
                // Existing grids are collected once; every candidate is checked against this
                // snapshot.
                var existing = m_revitDocument.collectElements<Grid>();
                for (int i = 0; i <= 1000; i++)
                {
                    foreach (char c in letters)
                    {
                        // For i = 0 the letter alone, e.g. "C"; for i = 2 the letter with the
                        // counter, e.g. "C2".
                        var candidate = i == 0 ? c.ToString() : $"{c}{i}";
                        if (!existing.Any(gr => gr.Name == candidate))
                            return candidate;
                    }
                }

                return m_axisData.uid;
            }

            /// <summary>
            /// Registers the variables of all component axes with the evaluator, keeping the first
            /// of any duplicate names, then stores each component's parameter fields under its
            /// instance id, the key later passed to GetParameterAtStation.
            /// </summary>
            protected void initializeVariables(List<ExtendedComponent> exComponent)
            {
                var variables = exComponent.SelectMany(c => c.Component.Definition.Segment.Axis.variables).DistinctBy(v => v.name).ToList();
                m_evaluator.InitializeVariables(variables);
                exComponent.ForEach(cp =>
                {
                    m_evaluator.SetFields(cp.Component.Instance.Id.IntegerValue, cp.Component.ParameterFields);
                });
            }

            /// <summary>
            /// Requires processAxisData to have succeeded. For each component it opens the profile
            /// family, and for each related placement sets the family parameters to their values at
            /// that station, records every usable dimension with its references mapped to geometry,
            /// then rolls the change back. Returns true once all components are done.
            /// </summary>
            public virtual bool processSectionData()
            {
                if (!m_initialized)
                    return false;

                // Variables and fields must be in the evaluator before setParameterValuesInFamily
                // evaluates any parameter.
                initializeVariables(m_components);

                m_dimensions = new Dictionary<string, Dictionary<string, List<DimensionDefinition>>>();

                foreach (var component in m_components)
                {
                    // A fresh table per component definition id; a later component with the same
                    // id replaces the earlier table.
                    m_dimensions[component.Component.Definition.Id] = new Dictionary<string, List<DimensionDefinition>>();

                    Document fDoc = null;
                    try
                    {
                        var man = new FamilyDocumentManager();
                        // editFamily opens the profile symbol's family; when it returns null the
                        // component keeps an empty table and no sections get dimensions for it.
                        fDoc = man.editFamily(component.Component.Instance.Document, component.Component.Profile.Family);
                        if (fDoc != null)
                        {
                            // Dimensions are collected once before any parameter changes; when
                            // none qualify, no placement is processed for this component.
                            var dimensions = collectAssociateDimensions(fDoc);
                            if (dimensions.Any())
                            {
                                // Placements come from m_placements when any exist, else from the
                                // component axis's placements inside the component interval.
                                var placements = getRelatetPlacements(component);
                                foreach (var pl in placements)
                                {
                                    m_dimensions[component.Component.Definition.Id][pl.uid] = new List<DimensionDefinition>();
                                    var destination = m_dimensions[component.Component.Definition.Id][pl.uid];

                                    // The engine placement matching this model placement gives its
                                    // system and deformation; both are null when none matches.
                                    var (sys, def) = getPlacementReferenceSystem(pl);
                                    // When the placement has a deformation, its plain coordinate
                                    // system, not the deformation itself, is what goes to the
                                    // evaluator; without one, null is passed.
                                    var deformation = def != null ? sys : null;
                                    using (var tr = new InfraFamilyCreationTransaction(fDoc, "SetParameterValues"))
                                    {
                                        tr.Start();
                                        setParameterValuesInFamily(fDoc, component.Component.Profile, pl.station, deformation, component);
                                        // Setting parameters can regenerate the family and
                                        // invalidate the Dimension objects collected earlier, so
                                        // they are collected again before being read.
                                        if (dimensions.Any(dm => !dm.IsValidObject))
                                            dimensions = collectAssociateDimensions(fDoc);

                                        foreach (var dim in dimensions)
                                        {
                                            // Only dimensions drawn along a straight line are
                                            // stored, since createAssociatedDimensionForEdges
                                            // rebuilds them as a Line.
                                            if (!(dim.Curve is Line))
                                                continue;

                                            // For a dimension of two or more segments, Origin is
                                            // the first segment's origin, which is the same point
                                            // createAssociatedDimensionForEdges measures on the
                                            // new dimension before moving it.
                                            DimensionDefinition dm = new DimensionDefinition()
                                            {
                                                Guid = dim.UniqueId,
                                                Shape = dim.DimensionShape,
                                                Value = dim.Value,
                                                Curve = dim.Curve.Clone(),
                                                Origin = dim.NumberOfSegments < 2 ? dim.Origin : dim.Segments.get_Item(0).Origin,
                                                References = new List<ReferenceDefinition>()
                                            };
                                            foreach (Reference rf in dim.References)
                                            {
                                                // Each reference keeps its geometry, stable
                                                // representation and reference type; its geometric
                                                // kind stays Undefined when no geometry is found,
                                                // and createAssociatedDimension then refuses the
                                                // whole dimension.
                                                ReferenceDefinition r = new ReferenceDefinition()
                                                {
                                                    Geometry = fDoc.getElement(rf.ElementId).GetGeometryObjectFromReference(rf),
                                                    Representation = rf.ConvertToStableRepresentation(fDoc),
                                                    Type = rf.ElementReferenceType,
                                                    GeometricType = ReferenceGeometricType.Undefined
                                                };
                                                if (r.Geometry != null)
                                                {
                                                    if (r.Geometry is Curve)
                                                    {
                                                        // The curve is cloned so the stored definition holds
                                                        // its own copy, not the object from the family
                                                        // document that is closed afterwards.
                                                        r.Geometry = ((Curve)r.Geometry).Clone();
                                                        // A stable representation ending in "/0" or "/1"
                                                        // marks a reference to one end of the curve rather
                                                        // than to the curve itself; anything else is kept as
                                                        // a whole-curve reference.
                                                        if (r.Representation.EndsWith(c_curveEnd0))
                                                            r.GeometricType = ReferenceGeometricType.EndPoint0;
                                                        else if (r.Representation.EndsWith(c_curveEnd1))
                                                            r.GeometricType = ReferenceGeometricType.EndPoint1;
                                                        else r.GeometricType = ReferenceGeometricType.Curve;
                                                    }
                                                    else if (r.Geometry is Autodesk.Revit.DB.Point)
                                                    {
                                                        // A new Point is made from the coordinates for the
                                                        // same reason, so no family object is kept.
                                                        r.Geometry = Autodesk.Revit.DB.Point.Create(((Autodesk.Revit.DB.Point)r.Geometry).Coord);
                                                        r.GeometricType = ReferenceGeometricType.Point;
                                                    }
                                                }
                                                else
                                                {
                                                    // References without geometry are tried as reference
                                                    // points; the point's position becomes a point
                                                    // reference.
                                                    var refPt = fDoc.getElement<ReferencePoint>(rf.ElementId);
                                                    if (refPt != null)
                                                    {
                                                        r.Geometry = Autodesk.Revit.DB.Point.Create(refPt.Position);
                                                        r.GeometricType = ReferenceGeometricType.Point;
                                                    }
                                                }
                                                dm.References.Add(r);
                                            }
                                            // The definition is stored under this component and
                                            // placement uid, ready for
                                            // createAssociatedDetailItmes.
                                            destination.Add(dm);
                                        }
                                        // Parameter values are pushed into the family only long
                                        // enough to read the dimension values and geometry at this
                                        // station; rolling back leaves the family document
                                        // unchanged for the next placement.
                                        tr.RollBack();
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        // The family document is closed without saving, even when an exception is
                        // thrown; every change made to it is discarded.
                        fDoc?.Close(false);
                    }
                }
                return true;
            }

            /// <summary>
            /// Pushes parameter values for one station into the open family, inside the caller's
            /// transaction. Plain parameters go first in segment order; referenced-axis parameters
            /// then get a second pass in the evaluator's order, each evaluated against a section
            /// rebuilt from the family's current curves. Always returns true.
            /// </summary>
            protected bool setParameterValuesInFamily(Document fDoc, FamilySymbol fam, double station, Transform deformation, ExtendedComponent exComponent)
            {
                // The family's current type must match the profile symbol before values are set;
                // if no type of that name exists, one is created.
                if (fDoc.FamilyManager.CurrentType == null || fDoc.FamilyManager.CurrentType.Name != fam.Name)
                {
                    var fTypePrev = fDoc.FamilyManager.getFamilyType(fam);
                    if (fTypePrev == null)
                        fTypePrev = fDoc.FamilyManager.NewType(fam.Name);
                    fDoc.FamilyManager.CurrentType = fTypePrev;
                }
                var segment = exComponent.Component.Definition.Segment;
                var fm = fDoc.FamilyManager;
                // Null during the first pass; the local function captures this variable, so the
                // sections assigned in the second loop are what it passes to the evaluator.
                ElevationSection undeformed = null;
                void setParameterAtStation(brarerio.model.bridge.SectionParameter param, bool resetRefereces2Axis = true)
                {
                    // Parameters missing from the family, or not stored as doubles, are skipped
                    // without notice.
                    FamilyParameter fparam = fm.get_Parameter(param.name);
                    if (fparam == null || fparam.StorageType != StorageType.Double)
                        return;
                    double? parameterAtStation;
                    // On the first pass referenced-axis parameters take their plain value; they
                    // are evaluated against the axis only in the second pass, once the section has
                    // been rebuilt.
                    if (resetRefereces2Axis && param.type == brarerio.model.bridge.ParameterVariation.referenced_axis)
                        parameterAtStation = param.value;
                    else parameterAtStation = m_evaluator.GetParameterAtStation(station, param, deformation, exComponent.Component.Instance.Id.IntegerValue, undeformed);
                    // A parameter is written only when its value differs by more than 1e-08, which
                    // avoids needless family regenerations.
                    if (!parameterAtStation.HasValue || fm.CurrentType.AsDouble(fparam).Value.isEqual(parameterAtStation.Value, 1e-08))
                        return;
                    fm.Set(fparam, parameterAtStation.Value);
                }

                // First pass over all segment parameters, with referenced-axis ones set to their
                // plain value.
                foreach (var param in segment.Parameters)
                    setParameterAtStation(param);

                // Parameters that depend on a referenced axis are processed in the evaluator's
                // order, after all plain parameters are set, so each sees the section produced by
                // the ones before it.
                var ordPars = m_evaluator.OrderParametersReferencedAxis(segment.Parameters, station, exComponent.Component.Instance.Id.IntegerValue);
                // Curves are collected only when some referenced-axis parameter exists, sorted by
                // element id so the section is always built from them in the same order.
                var cvs = ordPars.Any() ? fDoc.collectAssociateCurves().OrderBy(cv => cv.Id).ToList() : null;
                foreach (var param in ordPars)
                {
                    // Each parameter set in the loop below can regenerate the family and
                    // invalidate the curves, so they are re-collected before the section is
                    // rebuilt from them.
                    if (cvs.Any(cv => !cv.IsValidObject))
                        cvs = fDoc.collectAssociateCurves().OrderBy(cv => cv.Id).ToList();

                    // The undeformed section is rebuilt from the current curves before each
                    // referenced-axis parameter, because earlier parameters in the order may
                    // already have moved the profile.
                    undeformed = fDoc.defineSectionFromProfile(cvs.Select(cv => cv.GeometryCurve.Clone()).ToList());
                    setParameterAtStation(param, false);
                }

                return true;
            }

            /// <summary>
            /// Computes a placement system for each given placement, in the given order. Copies are
            /// passed with the default orientation replaced by the stationing orientation and, when
            /// rotations are off, the layout direction and local transform cleared, so only the
            /// curve frame remains. The input objects are not changed.
            /// </summary>
            private List<Transform> getCorrdinateSystemsAtPlacement(List<brarerio.model.bridge.Placement> ordered)
            {
                // An empty input gives an empty list, so the Zip calls that follow simply yield
                // nothing.
                if (!ordered.Any())
                    return new List<Transform>();

                var placements = ordered.Select(it => new brarerio.model.bridge.Placement()
                {
                    id = it.id,
                    station = it.station,
                    type = it.type,
                    uid = it.uid,
                    default_orientation = m_stationing.Orientation,
                    layout_direction = m_stationing.ApplyRotations ? it.layout_direction : null,
                    local_xform = m_stationing.ApplyRotations ? it.local_xform : new brarerio.model.bridge.PlacementLocalXform { x = null, y = null, z = null }
                })
                .ToList();

                return InfraCurveFactory.getPlacementCoordinateSystem(placements, m_axisData.geometry);
            }

            /// <summary>
            /// Creates placements for the axis placements whose uid is a key in PlacementIds, in
            /// station order, each with a system and optional deformation from
            /// defineCoordinateSystem. Returns empty when CreatePlacements is off.
            /// </summary>
            private List<Placement> generatePlacementsOnAxis()
            {
                if (!m_stationing.CreatePlacements)
                    return new List<Placement>();

                // Selection here is by uid key; generateInterpolatedPlacements matches the same
                // selection with HasEqualId instead.
                var ordered = m_axisData.placements
                                        .Where(pl => m_stationing.PlacementIds.ContainsKey(pl.uid))
                                        .OrderBy(pl => pl.station)
                                        .ToList();
                var coordinateSystems = getCorrdinateSystemsAtPlacement(ordered);

                // Plan-view stations; the last one marks the end of the axis.
                var stations = InfraCurveFactory.getStastions(m_axisData.geometry.plan_view);
                var end = stations.Last();
                List<Placement> placementsOnAxis = new List<Placement>();
                foreach (var p in coordinateSystems.Zip(ordered, (sys, p) => new { sys, p }))
                {
                    // Curve frame at the station, computed with the right-orientation flag off.
                    var psys = InfraCurveFactory.getDerivativesAtStation(m_alignment, p.p.station, false);

                    // The placement system is passed as psys, so defineCoordinateSystem uses it
                    // directly or, for shear modes, also builds a deformed system.
                    var (pSys, deform) = defineCoordinateSystem(p.p.station, psys, p.sys);
                    Placement pl = Placement.createFromSofPlacement(AxisName, p.p.id, p.p.uid, p.p.station, pSys, (Placement.Properties)p.p.type, -InfraCurveFactory.CoordinateSystem.BasisZ);
                    pl.Deformation = deform;                   
                    // At the last station of the plan view, X is reversed and Y rebuilt as Z x X
                    // so the section faces back along the axis; Z and the origin are kept.
                    if (p.p.station.isEqual(end, c_eps))
                    {
                        //treat end rotation as bi-directional
                        var sys2 = Transform.Identity;
                        sys2.BasisX = -p.sys.BasisX;
                        sys2.BasisZ = p.sys.BasisZ;
                        // Y is rebuilt as Z x X so the system stays right-handed after X is
                        // flipped.
                        sys2.BasisY = sys2.BasisZ.CrossProduct(sys2.BasisX).Normalize();
                        sys2.Origin = p.sys.Origin;
                        // The end placement is built from the raw placement system, so the system
                        // from defineCoordinateSystem is replaced here while its deformation is
                        // kept.
                        pl = Placement.createFromSofPlacement(AxisName, p.p.id, p.p.uid, p.p.station, sys2, (Placement.Properties)p.p.type, -InfraCurveFactory.CoordinateSystem.BasisZ);
                        pl.Deformation = deform;
                    }

                    // Placements that createFromSofPlacement returns as null are dropped.
                    if (pl != null)
                        placementsOnAxis.Add(pl);
                }
                return placementsOnAxis;
            }

            /// <summary>
            /// Chooses the cross-section mode from the first component covering the station; with
            /// none, full transformation when rotations apply, otherwise undeformed, and passes the
            /// engine's reference stations and stationing settings on.
            /// </summary>
            private (Transform sys, Transform deformed) defineCoordinateSystem(double station, Transform sys, Transform psys = null)
            {
                var relatedComponent = getRelatedComponent(station);
                var mode = relatedComponent == null ? (m_stationing.ApplyRotations ? CrossSectionTransformationMode.FullMatrixTransformation : CrossSectionTransformationMode.Udeformed) : relatedComponent.Component.Definition.CrossSectionMode;
                return defineCoordinateSystem(station, sys, psys, m_placementStations, mode, m_stationing.Orientation, m_stationing.ApplyRotations);
            }

            /// <summary>
            /// Returns the section system at a station and, for shear modes, a deformed system.
            /// With psys given, that placement system is used as is; without it, the X and Z
            /// deviation angles between curve frame and placement system are blended between the
            /// neighbouring reference stations. The input system comes back unchanged when there
            /// are no reference stations, rotations are off, the mode is undeformed, or both
            /// neighbours report no placement distortion.
            /// </summary>
            public static (Transform sys, Transform deformed) defineCoordinateSystem(double station, Transform sys, Transform psys, List<CurveStation> placementStations,
                                                                                     CrossSectionTransformationMode mode, brarerio.model.bridge.PlacementOrientation orientation,
                                                                                     bool applyRotation)
            {
                // Stays null unless a shear mode builds a deformed system below.
                Transform deformedSystem = null;
                if (placementStations == null || !placementStations.Any())
                    return (sys, deformedSystem);

                // With no placement system given, the next station must lie strictly beyond this
                // one and have a Psys; with one given, the first station at or after this one is
                // used. If none is found, the last station is used.
                var next = (psys == null ? placementStations.FirstOrDefault(it => it.Parameter.isGreater(station) && it.Psys != null) : placementStations.FirstOrDefault(it => it.Parameter.isGreaterOrEqual(station))) ?? placementStations.Last();
                // The previous station is the last one at or before this station that has a Psys,
                // otherwise one at this exact station, otherwise the first station.
                var prev = placementStations.Select(c => c).Reverse().FirstOrDefault(it => it.Parameter.isLessOrEqual(station) && it.Psys != null) ??
                           placementStations.FirstOrDefault(it => it.Parameter.isEqual(station, c_eps)) ??
                           placementStations.First();

                //curve is always determined w.r.t. to global right handed system
                Transform revSys = null;
                // With right orientation the incoming system is left-handed; it is reflected onto
                // the global Z so the angles below are measured in a right-handed frame, and the
                // unreflected copy is kept for the shear.
                if (orientation == brarerio.model.bridge.PlacementOrientation.right && !sys.BasisZ.isParallel(InfraCurveFactory.CoordinateSystem.BasisZ))
                {
                    //left hand system... so left to be expected
                    revSys = new Transform(sys);    //revSys is needed for computation of shear
                    var reflection = GeomFunc.matchTransformation(sys.BasisZ, InfraCurveFactory.CoordinateSystem.BasisZ, sys.Origin);
                    sys = reflection.Multiply(sys);
                }


                //align local system of placement (Psys) with CS of curve at provided station

                bool cantTrasfromIntoRotated = (prev.PlacamentRotation ?? true) == false && (next.PlacamentRotation ?? true) == false;

                // Rotation is skipped only when both neighbours explicitly report no distortion; a
                // null flag counts as distorted.
                bool rotate = applyRotation && mode != CrossSectionTransformationMode.Udeformed && !cantTrasfromIntoRotated;
                if (!rotate)
                    return (sys, deformedSystem);

                // Shear is a flag of the mode, so any mode with the Shear bit also builds a
                // deformed system.
                bool shear = mode.HasFlag(CrossSectionTransformationMode.Shear);
                if (psys != null)
                {
                    // Without shear, the given placement system is returned directly, with no
                    // deformation.
                    if (!shear)
                        return (psys, deformedSystem);

                    // A matrix holding only the curve frame's axes, with zero origin, is the base
                    // from which the shear toward the target system is computed; the result is
                    // applied after sys.
                    var identity = Transform.Identity;
                    identity.BasisX = sys.BasisX;
                    identity.BasisY = sys.BasisY;
                    identity.BasisZ = sys.BasisZ;

                    deformedSystem = sys.Multiply(identity.computeShearMatrix4DeformedSystems(psys, revSys));
                    sys = psys;
                }
                else
                {
                    // Linear blend factor between the two stations: for prev at 100, next at 200
                    // and station 150 it is 0.5. When the stations coincide it is 0, so the
                    // previous angles are used.
                    System.Func<double, double> gradient = (double s) => { var scd = next.Parameter - prev.Parameter; return scd.isEqual(0, c_eps) ? 0 : (s - prev.Parameter) / scd; };
                    double tr = gradient(station);
                    System.Func<XYZ, XYZ, XYZ, double> computeAngle = (left, rigth, normal) =>
                    {
                        var perp = left.CrossProduct(rigth).Normalize();
                        //perpendicular is opposite in its sense! it is known, codirectional is enough since angles are measured cclwise but not sure why!
                        if (!perp.hasSameSense(normal))
                            perp = -perp;

                        // Parallel or opposite vectors give a zero cross product, and the angle is
                        // then taken as 0.
                        double res = perp.IsZeroLength() ? 0 : left.AngleOnPlaneTo(rigth, perp);
                        // Angles above pi are taken as negative, so the blend runs the short way
                        // round: 3*pi/2 becomes -pi/2.
                        if (res.isGreater(Math.PI))
                            res -= 2.0 * Math.PI;
                        return res;
                    };
                    // The X deviation is measured about the section Z axis and the Z deviation
                    // below about the section X axis, each at both neighbours.
                    double defAngle12X = computeAngle(prev.Csys.BasisX, prev.Psys.BasisX, sys.BasisZ);
                    double defAngle03X = computeAngle(next.Csys.BasisX, next.Psys.BasisX, sys.BasisZ);
                    // The deviation angle about Z is blended linearly: 0.1 rad at prev and 0.3 rad
                    // at next give 0.2 rad at tr = 0.5.
                    double angelX = defAngle12X + (defAngle03X - defAngle12X) * tr;
                    double defAngle12Z = computeAngle(prev.Csys.BasisZ, prev.Psys.BasisZ, sys.BasisX);
                    double defAngle03Z = computeAngle(next.Csys.BasisZ, next.Psys.BasisZ, sys.BasisX);
                    double angelZ = defAngle12Z + (defAngle03Z - defAngle12Z) * tr;
                    // Angles within 0.0001 of zero give identity rotations, leaving that axis as
                    // it was.
                    var rotX = angelX.isEqual(0, c_eps) ? Transform.Identity : Transform.CreateRotation(sys.BasisZ, angelX);
                    var rotZ = angelZ.isEqual(0, c_eps) ? Transform.Identity : Transform.CreateRotation(sys.BasisX, angelZ);

                    // X and Z are rotated separately and Y is rebuilt from them, so the three axes
                    // need not stay orthogonal, which the conformity check below catches.
                    var res = Transform.Identity;
                    res.BasisX = rotX.OfVector(sys.BasisX);
                    res.BasisZ = rotZ.OfVector(sys.BasisZ);
                    res.BasisY = res.BasisZ.CrossProduct(res.BasisX).Normalize();
                    // If the independently rotated axes are no longer orthonormal, the system
                    // falls back to one with no interpolated rotation.
                    if (!res.IsConformal)
                    {
                        BrareRio.Application.Instance.logWarning("Cross Section Transformation is not conformal. Cordinate system will be set orthogonal to axis.");
                        res.BasisX = sys.BasisX;
                        res.BasisY = sys.BasisY;
                        res.BasisZ = sys.BasisZ;
                    }

                    if (shear)
                    {
                        var identity = Transform.Identity;
                        identity.BasisX = sys.BasisX;
                        identity.BasisY = sys.BasisY;
                        identity.BasisZ = sys.BasisZ;

                        deformedSystem = sys.Multiply(identity.computeShearMatrix4DeformedSystems(res, revSys));
                    }

                    // The rotations change only the axes; the origin stays at the point on the
                    // curve.
                    res.Origin = sys.Origin;
                    sys = res;
                }

                return (sys, deformedSystem);
            }

            /// <summary>
            /// Splits the station range between the first and last selected placements by the
            /// stationing layout and creates a result-section placement at each split point. It
            /// reads m_placements for the end check, so the on-axis placements must already be
            /// there, and uses m_alignment when it is set.
            /// </summary>
            private List<Placement> generateInterpolatedPlacements()
            {
                // Selection here matches each axis placement against the selection values with
                // HasEqualId.
                var ordered = m_axisData.placements.Where(pl => m_stationing.PlacementIds.Any(id => pl.HasEqualId(id.Value))).ToList();
                // If fewer than two selected placements match, interpolation spans all placements
                // of the axis instead.
                ordered = ordered.Count >= 2 ? ordered.OrderBy(pl => pl.station).ToList() : m_axisData.placements.OrderBy(pl => pl.station).ToList();
                if (ordered.Count < 2)
                {
                    Application.Instance.logError("Six: Cannot create interpolated sections.");
                    return new List<Placement>();
                }
                var interval = Interval.create(ordered.First().station, ordered.Last().station);
                // The split follows m_stationing.Layout; a null or empty result is logged and
                // gives no placements.
                var defs = interval.subdivide(m_stationing.Layout);
                if (defs == null || defs.Count < 1)
                {
                    Application.Instance.logError("Six: Cannot define interpolated stations.");
                    return new List<Placement>();
                }
                // Subdivision points that coincide (within 0.0001) with the first or last on-axis
                // placement are removed, so no duplicate section is created there.
                if (m_stationing.CreatePlacements && m_placements.Count >= 2)
                {
                    // Example: on-axis placements at 0 and 100 and split points 0, 25, 50, 75, 100
                    // leave 25, 50 and 75.
                    if (m_placements.First().S.isEqual(defs.First(), c_eps))
                        defs.RemoveAt(0);
                    if (m_placements.Last().S.isEqual(defs.Last(), c_eps))
                        defs.RemoveAt(defs.Count - 1);
                }
                // When only end points were found, nothing is added.
                if (!defs.Any())
                    return new List<Placement>();

                // Falls back to computing the alignment from the axis geometry when
                // processAxisData has not set it.
                var pline = m_alignment ?? InfraCurveFactory.computeSofGeoCurve(m_axisData.geometry);
                var derivatives = InfraCurveFactory.getDerivativesAtStations(pline, defs, false);
                List<Placement> interpolatedPlacements = new List<Placement>();
                foreach (var p in derivatives.Zip(defs, (sys, p) => new { sys, p }))
                {
                    // No placement system is passed, so the rotation is blended between the
                    // reference stations around each split point.
                    var (pSys, deform) = defineCoordinateSystem(p.p, p.sys, null);
                    // Interpolated ids join the ids of the first and last placements with a
                    // running index, for example "P1-P5_0", "P1-P5_1".
                    var pl = Placement.createFromSofPlacement(AxisName, $"{ordered.First().id}-{ordered.Last().id}_{interpolatedPlacements.Count}",
                                                               Guid.NewGuid().ToString(), p.p, pSys,
                                                               Placement.Properties.ResultSection, -InfraCurveFactory.CoordinateSystem.BasisZ);
                    // Each interpolated placement gets a new random uid, so running the engine
                    // again gives different uids for the same stations.
                    pl.Deformation = deform;
                    interpolatedPlacements.Add(pl);
                }
                return interpolatedPlacements;
            }

            /// <summary>
            /// Creates a result-section placement for every selection entry flagged supplementary,
            /// at its stored station, keeping the entry key as id and its stored uid.
            /// </summary>
            private List<Placement> generateSupplementaryPlacements()
            {
                // Entries stay in the dictionary's enumeration order; processAxisData sorts the
                // merged list afterwards.
                var ordered = m_stationing.PlacementIds.Where(pl => pl.Value.IsSuplementary).ToList();
                if (!ordered.Any())
                    return new List<Placement>();

                var pline = m_alignment ?? InfraCurveFactory.computeSofGeoCurve(m_axisData.geometry);
                // Without an alignment no supplementary placement can be made.
                if (pline == null)
                    return new List<Placement>();

                var derivatives = InfraCurveFactory.getDerivativesAtStations(pline, ordered.Select(pl => pl.Value.Station), false);
                List<Placement> placements = new List<Placement>();
                foreach (var p in derivatives.Zip(ordered, (sys, p) => new { sys, p }))
                {
                    // No placement system is passed, so the rotation is blended between the
                    // reference stations.
                    var (pSys, deform) = defineCoordinateSystem(p.p.Value.Station, p.sys, null);
                    var pl = Placement.createFromSofPlacement(AxisName, p.p.Key, p.p.Value.Uid, p.p.Value.Station, pSys,
                                                              Placement.Properties.ResultSection, -InfraCurveFactory.CoordinateSystem.BasisZ);
                    pl.Deformation = deform;
                    placements.Add(pl);
                }
                return placements;
            }

            /// <summary>
            /// Creates a result-section placement at every distinct knot of a NURBS alignment, with
            /// ids "s_0", "s_1" and so on in knot order.
            /// </summary>
            private List<Placement> generatePlacementsAtInterpolationPoints()
            {
                var pline = m_alignment ?? InfraCurveFactory.computeSofGeoCurve(m_axisData.geometry);
                // Knot placements are made only for NURBS alignments built from geometry; any
                // other curve type yields none.
                if (pline == null || !(pline is NurbsCurve3d) || !InfraCurveFactory.isGeometryBased(m_axisData.geometry))
                    return new List<Placement>();

                NurbsCurve3d curve = (NurbsCurve3d)pline;
                // The array is sized from knotCount and getKnots fills it; knotCount is passed by
                // reference.
                var knotCount = curve.knotCount();
                double[] knots = new double[knotCount];
                curve.getKnots(ref knotCount, knots);
            
                // Repeated knots (multiplicity at the ends or at joins) are merged within 0.0001,
                // so only one placement is made per distinct knot value.
                var knotStations = knots.Distinct(new DoubleEqualityComparer(c_eps)).ToList();
                if (!knotStations.Any())
                    return new List<Placement>();

                // Knot values are passed to getDerivativesAtStations as stations, one frame per
                // distinct knot.
                var derivatives = InfraCurveFactory.getDerivativesAtStations(pline, knotStations, false);
                List<Placement> placements = new List<Placement>();
                foreach (var p in derivatives.Zip(knotStations, (sys, p) => new { sys, p }))
                {
                    var (pSys, deform) = defineCoordinateSystem(p.p, p.sys, null);
                    var pl = Placement.createFromSofPlacement(AxisName, $"s_{placements.Count}",
                                                               Guid.NewGuid().ToString(), p.p, pSys,
                                                               Placement.Properties.ResultSection, -InfraCurveFactory.CoordinateSystem.BasisZ);
                    pl.Deformation = deform;
                    placements.Add(pl);
                }
                return placements;
            }

            /// <summary>
            /// Creates one section view per placement, sized from the cut face of the first
            /// covering component. No view properties or station data are set here.
            /// </summary>
            public List<ElementId> createSections()
            {
                Func<Placement, Element> create = pl =>
                {
                    // 10.0 is the default section size when no component solid is cut by the
                    // placement plane; otherwise the diagonal of the cut face is used.
                    double dim = 10.0;
                    // Only the first component covering the station is checked, and the loop stops
                    // at the first solid that gives a face on the plane.
                    var component = getRelatedComponent(pl);
                    if (component != null)
                        foreach (Solid sl in component.Geometry)
                        {
                            Face face = GeomFunc.defineFaceAt(sl, pl.Plane);
                            if (face != null)
                            {
                                var box = face.GetBoundingBox();
                                // The size is the distance between the face points at the corners
                                // of its parameter box; for a flat 3 by 4 rectangle that is 5.
                                dim = face.Evaluate(box.Max).DistanceTo(face.Evaluate(box.Min));
                                break;
                            }
                        }
                    return pl.createAsSection(m_revitDocument, null, dim, 0.030480000000000004);
                };

                return createPlacmentElements(create);
            }

            /// <summary>
            /// Creates one grid per placement, tagged with Grid station data; all grids share one
            /// length worked out from every placement beforehand.
            /// </summary>
            public List<ElementId> createPlacmentGrids()
            {
                double dim = 10.0;
                foreach (var pl in m_placements)
                {
                    var component = getRelatedComponent(pl);
                    if (component != null)
                        foreach (Solid sl in component.Geometry)
                        {
                            Face face = GeomFunc.defineFaceAt(sl, pl.Plane);
                            if (face != null)
                            {
                                var box = face.GetBoundingBox();
                                // One grid length is used for every placement: half of the largest
                                // cut-face diagonal, but never below 10.
                                dim = Math.Max(dim, face.Evaluate(box.Max).DistanceTo(face.Evaluate(box.Min)) * 0.5);
                                break;
                            }
                        }
                }
                Func<Placement, Element> create = pl =>
                {
                    // Every grid gets the shared length dim from the loop above.
                    var element = pl.createAsGrid(m_revitDocument, null, dim);
                    // The station record lets UpdatePlacmentGrids and later runs match this grid
                    // to its placement.
                    setStationData(pl, element, ShopDrawingStationType.Grid);
                    return element;
                };

                return createPlacmentElements(create);
            }

            /// <summary>
            /// Creates a generic-model surface of fixed size 10 at each placement; no station data
            /// is written.
            /// </summary>
            public List<ElementId> createPlacmentSymbols()
            {
                Func<Placement, Element> create = pl =>
                {
                    return pl.createAsSurface(m_revitDocument, null, 10.0, BuiltInCategory.OST_GenericModel);
                };

                return createPlacmentElements(create);
            }

            /// <summary>
            /// Creates station detail items in a plan view, one per placement, using the on-grid
            /// type for placements whose id equals a given grid's UniqueId and the on-axis type
            /// otherwise.
            /// </summary>
            public List<ElementId> createGridStationAnnotations(ViewPlan view, List<Grid> grids = null)
            {
                // Grids are keyed by UniqueId; a list holding the same grid twice throws here.
                var existing = grids?.ToDictionary(gd => gd.UniqueId, gd => gd) ?? new Dictionary<string, Grid>();
                Func<Placement, Element> create = pl =>
                {
                    // With no match, separate stays null and the on-axis type is used.
                    existing.TryGetValue(pl.Id, out var separate);
                    var station = createGridStationAnnotations(pl, view, separate);
                    setStationData(pl, station, ShopDrawingStationType.Station);
                    return station;
                };

                return createPlacmentElements(create);
            }

            /// <summary>
            /// Categories set visible in every new section by setViewProperties; some are given as
            /// raw category numbers.
            /// </summary>
            private static readonly List<ElementId> s_sectionModelCategorires = new List<ElementId>
            {
                new ElementId(BuiltInCategory.OST_DetailComponents),
                new ElementId(BuiltInCategory.OST_GenericAnnotation),
                new ElementId((BuiltInCategory)(-2005028)),
                new ElementId(BuiltInCategory.OST_Dimensions),
                new ElementId(BuiltInCategory.OST_SpotCoordinates),
                new ElementId(BuiltInCategory.OST_SpotElevations),
                new ElementId(BuiltInCategory.OST_SpotSlopes),
                new ElementId(BuiltInCategory.OST_TextNotes),
                new ElementId((BuiltInCategory)(-2000550)),
                new ElementId(BuiltInCategory.OST_Lines),
                new ElementId(BuiltInCategory.OST_GenericModel),
                new ElementId((BuiltInCategory)(-2005013))
            };

            /// <summary>
            /// Creates a station detail item in a plan view, or reuses an existing one, then places
            /// it at the placement, turns it to the placement or grid direction and writes its
            /// name, station and size parameters. Logs and returns null when the family is missing,
            /// the instance cannot be made or it cannot be moved.
            /// </summary>
            private Element createGridStationAnnotations(Placement pl, ViewPlan view, Grid gd = null, FamilyInstance existing = null)
            {
                if (GridStationAnnotation == null)
                    return null;
                // An existing instance keeps its own symbol; otherwise the type depends on whether
                // a grid is given.
                var famSymbol = existing == null? (gd == null ? GridStationAnnotation.getFamilySymbol(s_station_detail_onAxis, true) : GridStationAnnotation.getFamilySymbol(s_station_detail_onGrid,true)) : existing.Symbol;
                var instance = existing ?? m_revitDocument.Create.NewFamilyInstance(XYZ.Zero, famSymbol, view);

                if (instance == null)
                {
                    BrareRio.Application.Instance.logError($"GridStation: Cannot create detail item for family {famSymbol.Name}.");
                    return null;
                }

                Transform sys = pl.CoordinateSystem;
                // The annotation is placed at the placement origin in plan, but at the height of
                // the view crop origin.
                var point = new XYZ(sys.Origin.X, sys.Origin.Y, view.CropBox.Transform.Origin.Z);
                if (!instance.Location.Move(point))
                {
                    // An instance that cannot be moved is deleted, including an existing one
                    // passed in by UpdateStationDetails.
                    m_revitDocument.Delete(instance.Id);
                    BrareRio.Application.Instance.logError($"GridStation: Cannot set location for symbol {famSymbol.Name}.");
                    return null;
                }
                // If moving the location did not bring the transform origin to the point, the
                // location point is set directly.
                if (!instance.GetTransform().Origin.IsEqual(point, c_eps) &&
                    (instance.Location as LocationPoint) is LocationPoint locPoint)
                    locPoint.Point = point;

                double labelHeight = BrareRio.Utils.Units.m2ft(5.0);
                double height = BrareRio.Utils.Units.m2ft(10.0);
                // The label shows the placement id unless a grid is given, in which case it shows
                // the grid's element id number.
                string name = pl.Id;
                if (gd != null)
                {
                    var crv = RvtCurve.create(gd.Curve);
                    // The placement origin is projected onto the grid to get the grid direction at
                    // that point.
                    crv.project(sys.Origin, out var prm);
                    var derivs = crv.computeDerivatives(prm);
                    // With a grid given, the label is aligned with the grid direction and sized
                    // from it: depth is half the grid length, label height a quarter.
                    sys.BasisZ = view.CropBox.Transform.BasisZ;
                    // Y follows the grid and X is Y cross Z, so X lies across the grid in the view
                    // plane.
                    sys.BasisY = derivs.BasisX;
                    sys.BasisX = sys.BasisY.CrossProduct(sys.BasisZ).Normalize();
                    // Example: a grid 40 long gives depth 20 and label height 10.
                    height = crv.length() * 0.5;
                    labelHeight = height * 0.5;
                    name = gd.Id.IntegerValue.ToString();
                }

                //Revert of mirrored family makes it NOT OK?!?! rotate simply
                var uTrf = instance.GetTransform();
                // The X direction reduced by XY() is compared with the instance's X axis, and the
                // instance is rotated about their common normal when they differ.
                var xdir = sys.BasisX.XY();
                double angle = uTrf.BasisX.AngleTo(xdir);
                if (!angle.isEqual(0, c_rad_eps))
                {
                    var perp = uTrf.BasisX.CrossProduct(xdir).Normalize();
                    // A zero cross product means the two directions are collinear; the view normal
                    // is then used as the rotation axis.
                    if (perp.IsZeroLength()) perp = view.CropBox.Transform.BasisZ; //they are codirected!
                    instance.Location.Rotate(Line.CreateBound(uTrf.Origin, uTrf.Origin + perp), angle);
                    uTrf = instance.GetTransform();
                }

                Units units = m_revitDocument.GetUnits();
                // Without start-station increment the stationing beginning is the prefix and the
                // raw station is the distance; with it, both are split into parts by
                // defineStationMembers.
                var (beg, dist) = !m_stationing.StartStationIncrement? 
                                        (m_axisSupplement.StationingBeginning, pl.S) :
                                        InfraExtension.defineStationMembers(m_axisSupplement.StationingBeginning, pl.S, units);
                ShopDrawingParameters.SetParameter(instance, ShopDrawingParameterNames.Grid_Name, name);
                ShopDrawingParameters.SetParameter(instance, ShopDrawingParameterNames.Grid_StationM, dist);
                ShopDrawingParameters.SetParameter(instance, ShopDrawingParameterNames.Grid_StationKm, beg);
                // The written values scale the label height: 10 gives Grid_LabelHeight 15 and
                // Grid_Height 20. Without a grid, the base is 5 m and the depth 10 m, converted to
                // feet.
                ShopDrawingParameters.SetParameter(instance, ShopDrawingParameterNames.Grid_LabelHeight, labelHeight * 1.5);
                ShopDrawingParameters.SetParameter(instance, ShopDrawingParameterNames.Grid_Height, labelHeight * 2.0);
                ShopDrawingParameters.SetParameter(instance, ShopDrawingParameterNames.Grid_Depth, height);
                return instance;
            }

            /// <summary>
            /// Creates unbounded elements in document that visualize location of on axis placement. 
            /// </summary>
            private List<ElementId> createPlacmentElements(Func<Placement, Element> create)
            {
                // Returns null instead of an empty list when processing did not succeed.
                if (!m_initialized)
                    return null;
                // Returns null when processing did not succeed; otherwise calls the callback once
                // per placement in station order.
                var ids = new List<ElementId>();
                foreach (Placement pl in m_placements)
                {
                    // Null results from the callback are left out, so the id list can be shorter
                    // than m_placements.
                    var element = create(pl);
                    if (element != null)
                        ids.Add(element.Id);
                }
                return ids;
            }

            /// <summary>
            /// All components whose station interval contains the placement station, in list order.
            /// </summary>
            List<ExtendedComponent> getAllRelatedComponents(Placement pl)
            {
                return m_components.Where(c => c.Intrvl.contains(pl.S)).ToList();
            }
            /// <summary>
            /// First component in list order covering the placement station, or null.
            /// </summary>
            ExtendedComponent getRelatedComponent(Placement pl)
            {
                return m_components.FirstOrDefault(c => c.Intrvl.contains(pl.S));
            }
            /// <summary>
            /// Same lookup by a bare station; defineCoordinateSystem uses it to pick the
            /// cross-section mode.
            /// </summary>
            ExtendedComponent getRelatedComponent(double station)
            {
                return m_components.FirstOrDefault(c => c.Intrvl.contains(station));
            }

            /// <summary>
            /// Gives the model placements to process for a component: all engine placements
            /// converted back to model placements, not filtered by the component interval, when any
            /// exist; else the component axis's placements within its interval.
            /// </summary>
            protected List<brarerio.model.bridge.Placement> getRelatetPlacements(ExtendedComponent component)
            {
                var res = m_placements != null && m_placements.Any() ? m_placements.Select(pm => new brarerio.model.bridge.Placement { id = pm.Id, station = pm.S, type = (brarerio.model.bridge.Type)pm.PlacementType, uid = pm.UId }).ToList() :
                                                                       component.Component.Definition.Segment.Axis.placements.Where(pl => component.Intrvl.contains(pl.station)).ToList();
                return res;
            }

            /// <summary>
            /// Looks up an engine placement by id and returns its deformation when it has one, else
            /// its coordinate system; null when it is missing or there are no placements.
            /// </summary>
            protected Transform getPlacementCoordinateSystem(string id)
            {
                var cs = m_placements != null && m_placements.Any() ? m_placements.FirstOrDefault(pl => pl.Id == id) : null;
                if (cs == null)
                    return null;
                return cs.Deformation ?? cs.CoordinateSystem;
            }

            /// <summary>
            /// Finds the engine placement matching a model placement by HasEqualId and returns its
            /// system and deformation, or two nulls when there is none.
            /// </summary>
            protected (Transform sys, Transform def) getPlacementReferenceSystem(brarerio.model.bridge.Placement source)
            {
                var cs = m_placements != null && m_placements.Any() ? m_placements.FirstOrDefault(pl => source.HasEqualId(pl)) : null;
                if (cs == null)
                    return (null, null);
                return (cs.CoordinateSystem, cs.Deformation);
            }

            /// <summary>
            /// Creates sections with view properties, station data and dimensions; it reads the
            /// table built by processSectionData, so that call must come first.
            /// </summary>
            public List<ElementId> createSectionsAndAssociatedDetailItmes()
            {
                return createPlacmentElements(createAssociatedDetailItmes);
            }

            /// <summary>
            /// Sizes the section from the largest cut face over all covering components, or 10 when
            /// none covers it, creates it, sets its properties, then adds dimensions for each
            /// component.
            /// </summary>
            private Element createAssociatedDetailItmes(Placement pl)
            {
                // Starts at 0, so when components cover the placement but none is cut by its
                // plane, the section is created with size 0.
                double dim = 0.0;

                var components = getAllRelatedComponents(pl);
                if (components.Any())
                {
                    foreach (var component in components)
                        foreach (Solid sl in component.Geometry)
                        {
                            Face face = GeomFunc.defineFaceAt(sl, pl.Plane);
                            if (face != null)
                            {
                                var box = face.GetBoundingBox();
                                dim = Math.Max(dim, face.Evaluate(box.Max).DistanceTo(face.Evaluate(box.Min)));
                                // break leaves only the inner loop: one face per component, from
                                // the first solid that gives one.
                                break;
                            }
                        }
                }
                else dim = 10;

                var section = pl.createAsSection(m_revitDocument, null, dim, 0.030480000000000004);
                if (section == null)
                    return section;

                setViewProperties(section, pl);

                if (!components.Any())
                    return section;

                var createdDims = new List<Dimension>();

                foreach (ExtendedComponent component in components)
                {
                    var dimens = createAssociatedDetailItmes(pl, component, section);
                    if (dimens.Any())
                        createdDims.AddRange(dimens);
                }
                return section;
            }
            /// <summary>
            /// Rebuilds the stored dimensions of one component at one placement in the new section
            /// by matching each stored reference to the component's edges seen in that view.
            /// Returns the dimensions made; failed ones are logged and left out.
            /// </summary>
            private List<Dimension> createAssociatedDetailItmes(Placement pl, ExtendedComponent component, ViewSection view)
            {
                List<DimensionDefinition> dimDefs = null;
                // Lookup by component definition id and placement uid; a missing key at either
                // level gives an empty list.
                if (m_dimensions.TryGetValue(component.Component.Definition.Id, out var dict))
                    dict.TryGetValue(pl.UId, out dimDefs);
                if (dimDefs == null || !dimDefs.Any())
                    return new List<Dimension>();

                // Cut edges are tried first. Once the set is widened to linear edges inside the
                // loop, it stays widened for all later definitions of this call.
                var validTypes = new HashSet<ElementReferenceType>() { ElementReferenceType.REFERENCE_TYPE_CUT_EDGE };
                //visible edges are somewhat bugged :( some edges that are drawn are not actualy passed to shop drawings! e.g. #37746
                Options op = new Options() { ComputeReferences = true, View = view };
                // Symbol geometry is read, not instance geometry, so each edge curve is mapped
                // with the instance's total transform below before distances are measured.
                EdgeCollector collector = new EdgeCollector { UseInstanceGeometry = false };

                var xform = component.Component.Instance.GetTotalTransform();
                // Regenerate so the instance transform and view geometry reflect the newly created
                // section.
                m_revitDocument.Regenerate(); //necessary to make transform correct... in some cases :(
                var created = new List<Dimension>();
                foreach (var dm in dimDefs)
                {
                    // Geometry and edges are collected again for each definition rather than once
                    // for the view.
                    var geometry = component.Component.Instance.get_Geometry(op);
                    var total = collector.collectGeometryObjects(geometry).Select(it => it as Autodesk.Revit.DB.Edge).ToList();

                    var edges = total.Where(it => it.Reference != null && validTypes.Contains(it.Reference.ElementReferenceType)).
                        Select(it => new ExtendedEdge { ed = it, cv = it.AsCurve().CreateTransformed(xform) }).ToList();


                    // When no cut edge crosses the section plane, linear edges are admitted too.
                    if (!edges.Any(it => it.cv.intersectsPlane(pl.Plane)))
                    {
                        validTypes.Add(ElementReferenceType.REFERENCE_TYPE_LINEAR);
                        edges = total.Where(it => it.Reference != null && validTypes.Contains(it.Reference.ElementReferenceType)).
                                        Select(it => new ExtendedEdge { ed = it, cv = it.AsCurve().CreateTransformed(xform) }).ToList();
                    }


                    // The placement system, converted by Rvt2SiX, maps the stored family dimension
                    // line into the section.
                    Transform t = InfraCurveFactory.Rvt2SiX(pl.CoordinateSystem);
                    Dimension newDimension = createAssociatedDimension(dm, view, t, edges, pl.Deformation);
                    if (newDimension != null)
                        created.Add(newDimension);
                }

                return created;
            }

            /// <summary>
            /// Names the section from axis name and station label, made unique, applies the
            /// template, hidden-line display, scale 50 and structural discipline, unhides the
            /// listed categories and tags the view with SectionView station data. Does nothing for
            /// a null view.
            /// </summary>
            private void setViewProperties(ViewSection view, Placement pl)
            {
                if (view == null)
                    return;

                // For axis "A" the name is "A - " followed by the label from getStationLabel.
                var name = $"{AxisName} - {getStationLabel(m_axisSupplement.StationingBeginning, pl.S)}";
                view.ViewTemplateId = m_viewTemplate;
                view.Name = m_revitDocument.makeUniqueViewName(name);
                view.DisplayStyle = DisplayStyle.HLR;
                view.Scale = 50;
                view.Discipline = ViewDiscipline.Structural;
                Parameters.setParameter(view, (BuiltInParameter)(-1006613), 500);
                foreach (var category in s_sectionModelCategorires)
                    view.SetCategoryHidden(category, false);
                setStationData(pl, view, ShopDrawingStationType.SectionView);
            }

            /// <summary>
            /// Without increment the label is the start value, " + ", then the formatted station;
            /// with it, defineStationMembers first splits start and station into the two parts
            /// shown.
            /// </summary>
            protected string getStationLabel(int start, double station)
            {
                if (!m_stationing.StartStationIncrement)
                    return $"{start} + {getLength(station)}";
                var (beg, d) = InfraExtension.defineStationMembers(start, station, getUnits());
                return $"{beg} + {getLength(d)}";
            }

            /// <summary>
            /// Returns the family dimensions that can be copied into sections.
            /// </summary>
            private List<Dimension> collectAssociateDimensions(Document famDoc)
            {
                return famDoc.collectElements<Dimension>().Where(it =>
                {
                    try
                    {
                        // Equality-constrained linear chains and labelled dimensions are excluded;
                        // any dimension whose properties throw is skipped.
                        if (it.DimensionType.StyleType == DimensionStyleType.Linear && it.NumberOfSegments >= 2 && it.AreSegmentsEqual)
                            return false;
                        // Only dimensions without a family label parameter are kept.
                        return it.FamilyLabel == null;
                    }
                    catch { }
                    return false;
                }).ToList();
            }

            /// <summary>
            /// Refuses to build a dimension when there are no edges to attach to or when any stored
            /// reference lacks geometry or a geometric kind.
            /// </summary>
            private Dimension createAssociatedDimension(DimensionDefinition dm, ViewSection view, Transform csys, List<ExtendedEdge> edges, Transform deformation = null)
            {
                if (edges == null || !edges.Any())
                    return null;
                if (dm.References.Any(rf => rf.Geometry == null || rf.GeometricType == ReferenceGeometricType.Undefined))
                    return null;

                return createAssociatedDimensionForEdges(dm, edges, view, csys, deformation);
            }


            /// <summary>
            /// Creates a multi-segment grid that follows the axis in plan.
            /// </summary>
            /// <returns>Id of created grid in Revit environment</returns>
            public ElementId createAxisGrid()
            {
                // Runs only when the envelope is requested; otherwise it returns InvalidElementId
                // without touching the document.
                if (!m_stationing.CreateEnvelope)
                    return ElementId.InvalidElementId;

                var type = getDefaultGridType(m_revitDocument);
                // With alignment data the plan-view curve is used; otherwise the horizontal
                // projection of the 3D curve, starting at the plan-view station or 0 when there is
                // no plan view.
                IGeoCurve icurve = InfraCurveFactory.hasAlignmentData(m_axisData.geometry) ? InfraCurveFactory.computeCurve(m_axisData.geometry.plan_view, null)
                                                                                            : InfraCurveFactory.toGeoCurve(InfraCurveFactory.CreateHorizontalProjection(m_axisData.geometry.curve, m_axisData.geometry.plan_view?.station ?? 0, ParametrizationMode.HorizontalProjection));
                // Returns null, not InvalidElementId, when no curve can be built.
                if (icurve == null)
                    return null;

                // The curve is split into basic curves with tolerance c_approxCurves;
                // updateAxisGrid builds its comparison curves the same way.
                var basic = icurve.toCurve(1E-8).toBasicCurves(c_approxCurves, false);
                var loop = CurveLoop.Create(basic);
                // A loop without a plane falls back to a horizontal plane through the curve start.
                var plane = loop.HasPlane() ? loop.GetPlane() : Plane.CreateByNormalAndOrigin(XYZ.BasisZ, icurve.evaluate(0));
                var sketch = SketchPlane.Create(m_revitDocument, plane);
                var gridId = MultiSegmentGrid.Create(m_revitDocument, type.Id, loop, sketch.Id);
                if (gridId != ElementId.InvalidElementId)
                {
                    var grid = m_revitDocument.getElement<MultiSegmentGrid>(gridId);
                    grid.Text = AxisName;
                    InfraElementDictionaryAccess storage = new InfraElementDictionaryAccess(grid);
                    // The grid stores the axis uid and increment flag so it can later be matched
                    // to its axis and rebuilt in the same station format.
                    storage.serializeToDictionary(ShopDrawingAxisItem.Sof_Key, new ShopDrawingAxisItem { AxisId = m_axisData.uid, ConsiderStationIncrement = m_stationing.StartStationIncrement });
                }

                return gridId;
            }
            GridType DefaultGridType { get; set; }

            /// <summary>
            /// Returns the cached type only when it belongs to the same document; otherwise the
            /// first grid type found, or null when the document has none.
            /// </summary>
            private GridType getDefaultGridType(Document doc)
            {
                // The cached grid type is reused only for the same document, compared by hash
                // code.
                if (DefaultGridType != null && DefaultGridType.Document.GetHashCode() == doc.GetHashCode())
                    return DefaultGridType;

                var types = InfraExtension.findGridTypes(doc);
                return types.FirstOrDefault();
            }

            /// <summary>
            /// Writes a station record for the placement into the element's dictionary, so the
            /// element can later be matched to its placement and rebuilt. Does nothing for a null
            /// element.
            /// </summary>
            private void setStationData(Placement pl, Element target, ShopDrawingStationType tp)
            {
                if (target == null)
                    return;
                // A placement counts as supplementary when it is missing from the axis placements
                // or is flagged supplementary in the stationing selection.
                bool isSuppl = !m_axisData.placements.Any(it => it.HasEqualId(pl)) || m_stationing.PlacementIds.Any(it => it.Value.IsSuplementary && it.Value.Uid == pl.UId);
                ShopDrawingStation station = new ShopDrawingStation
                {
                    ApplyRotations = m_stationing.ApplyRotations,
                    AxisId = m_axisData.uid,
                    Station = pl.S,
                    Orientation = m_stationing.Orientation,
                    Placement = new PlacementId(pl),
                    IsSupplementary = isSuppl,
                    TypeOfStation = tp,
                    StartStationIncrement = m_stationing.StartStationIncrement
                };
                InfraElementDictionaryAccess storage = new InfraElementDictionaryAccess(target);
                storage.serializeToDictionary(ShopDrawingStation.Sof_Key, station);
            }

            /// <summary>
            /// Rewrites the record of an existing item with its original settings and the station
            /// recomputed by generatePlacementsOnAxis.
            /// </summary>
            private void setStationData(PlacementElement source, Element target)
            {
                if (target == null)
                    return;
                ShopDrawingStation station = new ShopDrawingStation
                {
                    ApplyRotations = source.Definition.ApplyRotations,
                    AxisId = m_axisData.uid,
                    Station = source.Definition.Station,
                    Orientation = source.Definition.Orientation,
                    Placement = new PlacementId(source.Definition.Placement),
                    IsSupplementary = source.Definition.IsSupplementary,
                    TypeOfStation = source.Definition.TypeOfStation,
                    StartStationIncrement = source.Definition.StartStationIncrement
                };
                InfraElementDictionaryAccess storage = new InfraElementDictionaryAccess(target);
                storage.serializeToDictionary(ShopDrawingStation.Sof_Key, station);
            }

            /// <summary>
            /// Reads a station record; when its placement id is missing or invalid, a PlacementId
            /// is rebuilt from the stored PlacementId value with a null second argument.
            /// </summary>
            public static ShopDrawingStation readStationData(Element elem)
            {

                InfraElementDictionaryAccess storage = new InfraElementDictionaryAccess(elem);
                storage.deserializeFromDictionary(ShopDrawingStation.Sof_Key, out ShopDrawingStation result);
                if (result != null && (result.Placement == null || !result.Placement.IsValid))
                    result.Placement = new PlacementId(result.PlacementId, null);
                return result;
            }

            /// <summary>
            /// Reads the axis record stored on an axis grid or axis annotation view; null when the
            /// element has none.
            /// </summary>
            public static ShopDrawingAxisItem readAxisItemData(Element elem)
            {

                InfraElementDictionaryAccess storage = new InfraElementDictionaryAccess(elem);
                storage.deserializeFromDictionary(ShopDrawingAxisItem.Sof_Key, out ShopDrawingAxisItem result);
                return result;
            }

            /// <summary>
            /// Reads the station record written on each axis annotation by
            /// createAnnotationsAtStation.
            /// </summary>
            public static ShopDrawingAxisStation readAxisStationData(Element elem)
            {

                InfraElementDictionaryAccess storage = new InfraElementDictionaryAccess(elem);
                storage.deserializeFromDictionary(ShopDrawingAxisStation.Sof_Key, out ShopDrawingAxisStation result);
                return result;
            }
            /// <summary>
            /// Creates view containing axis annotations.
            /// </summary>
            /// <returns>Id of created view is returned.</returns>
            public ElementId createAxisAnnotations(DirectShape axisDS = null, ViewFamilyType familyType = null, bool createDetails = true)
            {
                // Creates a plan view of the axis with station and curve annotations, isolates the
                // axis, components and annotations, and tags the view with the axis record.
                // Returns InvalidElementId when the envelope is off or there is no alignment data,
                // null when level or view cannot be made, and the view id otherwise, even when
                // annotations fail.
                if (!m_stationing.CreateEnvelope || !InfraCurveFactory.hasAlignmentData(m_axisData.geometry))
                    return ElementId.InvalidElementId;

                // The view's level sits at the elevation of the axis start point, created when
                // missing.
                XYZ pt = m_axis.evaluate(0);
                Autodesk.Revit.DB.Level level = m_revitDocument.getorCreateLevel(pt.Z);
                if (level == null)
                {
                    BrareRio.Application.Instance.logError("ShopDrawingEngine: Cannot create Level For Axis annotations.");
                    return null;
                }

                // The view name is a resource prefix plus the axis's own name, not the override.
                var view = m_revitDocument.createPlanView(level.Id, InfraResources.Instance.Provider.GetString("SIX_HORIZONTAL_ANNOTATIONS_VIEW_PREFIX") + m_axisData.getAxisName(), PlanViewDirection.Down, familyType);
                if (view == null)
                {
                    BrareRio.Application.Instance.logError("ShopDrawingEngine: Cannot create Plan View For Axis annotations.");
                    return null;
                }

                // Section height estimate used as a lower bound for the view depth below.
                double height = getSectionBoundingLength();

                // A given family type's default template takes precedence over m_viewTemplate;
                // when the resulting id is invalid, range and visibility are set by hand below.
                view.ViewTemplateId = familyType?.DefaultTemplateId ?? m_viewTemplate;
                if (view.ViewTemplateId == ElementId.InvalidElementId)
                {
                    var range = view.GetViewRange();
                    // Top, cut and bottom planes are detached from levels before the depth offset
                    // is set.
                    range.SetLevelId(PlanViewPlane.TopClipPlane, ElementId.InvalidElementId);
                    range.SetLevelId(PlanViewPlane.CutPlane, ElementId.InvalidElementId);
                    range.SetLevelId(PlanViewPlane.BottomClipPlane, ElementId.InvalidElementId);
                    // Without a template the view depth is set to at least 1000 m (or the section
                    // height, if larger) so the whole axis is visible.
                    range.SetOffset(PlanViewPlane.ViewDepthPlane, Math.Max(height, BrareRio.Utils.Units.m2ft(1000)));
                    view.SetViewRange(range);
                    view.SetCategoryHidden(new ElementId(BuiltInCategory.OST_Lines), false);// is necessary to get visisble axis grid
                    view.SetCategoryHidden(new ElementId(BuiltInCategory.OST_GenericModel), false);
                    view.SetCategoryHidden(new ElementId(BuiltInCategory.OST_DetailComponents), false);
                    view.SetCategoryHidden(new ElementId(BuiltInCategory.OST_GenericAnnotation), false);
                    view.DisplayStyle = DisplayStyle.HLR;
                    view.Scale = 100;
                    view.SetUnderlayOrientation(UnderlayOrientation.LookingDown); //named same but default value is wrong   
                    view.Discipline = ViewDiscipline.Structural;
                }

                var element = axisDS ?? AxisModeler.getRelatedAxisElement(m_axisData, m_revitDocument);
                if (element == null)
                {
                    BrareRio.Application.Instance.logError("ShopDrawingEngine: Axis Element was not found in document.");
                    // Without an axis element the view is still returned, but with no annotations
                    // and no isolation.
                    return view.Id;
                }
                var axisAnnotations = createDetails ? createAxisParametersAnnotations(view) : new List<ElementId>();
                if (axisAnnotations == null)
                {
                    BrareRio.Application.Instance.logError("ShopDrawingEngine: Cannot create Axis annotations.");
                    return view.Id;
                }

                m_revitDocument.Regenerate();
                // Components, substructure instances and the axis element are added to the
                // annotation ids to form the set kept visible.
                axisAnnotations.AddRange(m_components.Select(cm => cm.Component.Instance.Id));
                axisAnnotations.AddRange(m_subcomponents.Select(cm => cm.Instance.Id));
                axisAnnotations.Add(element.Id);
                view.IsolateCategoriesTemporary(new List<ElementId>
                {new ElementId(BuiltInCategory.OST_Lines), new ElementId(BuiltInCategory.OST_GenericModel), new ElementId(BuiltInCategory.OST_DetailComponents), new ElementId(BuiltInCategory.OST_GenericAnnotation) });
                // Only these categories and the listed elements stay visible, and the isolation is
                // made permanent.
                view.IsolateElementsTemporary(axisAnnotations);
                view.ConvertTemporaryHideIsolateToPermanent();

                var elemStorage = new InfraElementDictionaryAccess(view);
                // The view carries the same axis record as the grid;
                // UpdateAxisParametersAnnotations reads its increment flag back.
                elemStorage.serializeToDictionary(ShopDrawingAxisItem.Sof_Key, new ShopDrawingAxisItem { AxisId = m_axisData.uid, ConsiderStationIncrement = m_stationing.StartStationIncrement });

                return view.Id;
            }

            /// <summary>
            /// Gives a length used as the plan view depth: the cut-face size of the first
            /// placement's component, or of the first component at the axis start, or the height
            /// difference between the axis ends.
            /// </summary>
            private double getSectionBoundingLength()
            {
                double dim = 10.0;

                var placement = m_placements.FirstOrDefault();
                // The first placement's component is used for sizing; with no placements, the
                // first component is cut at the start of the axis.
                var component = placement != null ? getRelatedComponent(m_placements.First()) : m_components.FirstOrDefault();
                if (component != null)
                    foreach (Solid sl in component.Geometry)
                    {
                        // Without a placement the cutting plane is normal to the axis tangent at
                        // its start and passes through the start point.
                        var plane = placement?.Plane ?? Plane.CreateByNormalAndOrigin(m_axis.computeDerivatives(0).BasisX.Normalize(), m_axis.evaluate(0));
                        Face face = GeomFunc.defineFaceAt(sl, plane);
                        if (face != null)
                        {
                            var box = face.GetBoundingBox();
                            dim = face.Evaluate(box.Max).DistanceTo(face.Evaluate(box.Min));
                            break;
                        }
                    }
                else
                {
                    var st = m_axis.evaluate(0);
                    var en = m_axis.evaluate(1);
                    // With no component, the height is the vertical drop between the ends of the
                    // axis.
                    dim = Math.Abs(st.Z - en.Z);
                }
                return dim;
            }

            /// <summary>
            /// Puts one annotation at each end of every plan-view segment and sets its radius or
            /// clothoid labels; returns the distinct ids, or null when the family is missing.
            /// </summary>
            private List<ElementId> createAxisParametersAnnotations(ViewPlan view)
            {
                if (AxisAnnotation == null)
                    return null;

                // The same symbol is used for every annotation; createAnnotationsAtStation may
                // switch single instances to a mirrored type.
                var famSymbol = AxisAnnotation.getFamilySymbol(true);

                var pcurve = InfraCurveFactory.computeSofGeoCurve(m_axisData.geometry.plan_view, null);
                HashSet<ElementId> elms = new HashSet<ElementId>();
                // Stations start at the plan-view start and grow by each segment length: start 100
                // with lengths 50 and 80 gives segments 100–150 and 150–230.
                double start = m_axisData.geometry.plan_view.station;
                Dictionary<AxisLocation, ElementId> existing = new Dictionary<AxisLocation, ElementId>();
                foreach (var segment in m_axisData.geometry.plan_view.curves)
                {
                    var contained = createAxisParametersAnnotations(start, pcurve, segment, view, famSymbol, existing);
                    // Cleared on every pass, so only the previous segment's end carries over;
                    // after a failed segment the next one creates its own start annotation.
                    existing.Clear();
                    if (contained != null)
                    {
                        contained.ForEach(it => elms.Add(it.Value));
                        // The end annotation of each segment is reused as the start of the next,
                        // so each shared station gets one annotation.
                        existing[AxisLocation.Start] = contained[AxisLocation.End];
                    }
                    start += segment.length;
                }
                return elms.ToList();
            }

            /// <summary>
            /// Creates or reuses the two end annotations of one segment, then turns on the labels
            /// its curve kind needs. Returns null when either end could not be made, leaving any
            /// created instance in place.
            /// </summary>
            private Dictionary<AxisLocation, ElementId> createAxisParametersAnnotations(double startStation, AlignmentCurve3d curve, brarerio.model.bridge.PlanViewCurve segment, ViewPlan view, FamilySymbol symbol, Dictionary<AxisLocation, ElementId> existing)
            {
                var elements = new Dictionary<AxisLocation, ElementId>();
                // A null id for either end makes the whole segment be skipped.
                elements[AxisLocation.Start] = existing.ContainsKey(AxisLocation.Start) ? existing[AxisLocation.Start] : createAnnotationsAtStation(startStation, curve, view, symbol, segment.start_radius);
                // A one-sided circular segment uses the start radius at both ends.
                elements[AxisLocation.End] = existing.ContainsKey(AxisLocation.End) ? existing[AxisLocation.End] : createAnnotationsAtStation(startStation + segment.length, curve, view, symbol, segment.kind == brarerio.model.bridge.PlanViewCurveKind.circular_one_sided ? segment.start_radius : segment.end_radius);
                if (elements.ContainsValue(null))
                    return null;

                m_revitDocument.Regenerate();
                // A missing radius is written as 0.
                Func<double?, double> scale = (double? a) => a.HasValue ? a.Value : 0.0;
                switch (segment.kind)
                {
                    case brarerio.model.bridge.PlanViewCurveKind.circular_zero:
                        {
                            ShopDrawingParameters.SetParameter(m_revitDocument, elements[AxisLocation.Start], ShopDrawingParameterNames.AxisAnnotation_ShowRadLabel_R, true);
                            ShopDrawingParameters.SetParameter(m_revitDocument, elements[AxisLocation.End], ShopDrawingParameterNames.AxisAnnotation_ShowRadLabel_L, true);
                            break;
                        }
                    case brarerio.model.bridge.PlanViewCurveKind.circular_one_sided:
                        {
                            ShopDrawingParameters.SetParameter(m_revitDocument, elements[AxisLocation.Start], ShopDrawingParameterNames.AxisAnnotation_ShowRad0_R, true);
                            ShopDrawingParameters.SetParameter(m_revitDocument, elements[AxisLocation.Start], ShopDrawingParameterNames.AxisAnnotation_Rad_R, scale(segment.start_radius));

                            ShopDrawingParameters.SetParameter(m_revitDocument, elements[AxisLocation.End], ShopDrawingParameterNames.AxisAnnotation_ShowRad0_L, true);
                            ShopDrawingParameters.SetParameter(m_revitDocument, elements[AxisLocation.End], ShopDrawingParameterNames.AxisAnnotation_Rad_L, scale(segment.start_radius));
                            break;
                        }
                    case brarerio.model.bridge.PlanViewCurveKind.clothoidial_one_sided:
                        {
                            // Clothoid parameter A = sqrt(|R*L|); R = 300 and L = 75 give A = 150.
                            Func<double?, double> calcA = (double? a) => a.HasValue ? Math.Sqrt(Math.Abs(a.Value * segment.length)) : 0.0;
                            ShopDrawingParameters.SetParameter(m_revitDocument, elements[AxisLocation.Start], ShopDrawingParameterNames.AxisAnnotation_ShowA_R, true);
                            ShopDrawingParameters.SetParameter(m_revitDocument, elements[AxisLocation.Start], ShopDrawingParameterNames.AxisAnnotation_Rad_R, scale(segment.start_radius));
                            ShopDrawingParameters.SetParameter(m_revitDocument, elements[AxisLocation.Start], ShopDrawingParameterNames.AxisAnnotation_A_R, calcA(segment.end_radius));

                            ShopDrawingParameters.SetParameter(m_revitDocument, elements[AxisLocation.End], ShopDrawingParameterNames.AxisAnnotation_ShowA_L, true);
                            ShopDrawingParameters.SetParameter(m_revitDocument, elements[AxisLocation.End], ShopDrawingParameterNames.AxisAnnotation_Rad_L, scale(segment.end_radius));
                            ShopDrawingParameters.SetParameter(m_revitDocument, elements[AxisLocation.End], ShopDrawingParameterNames.AxisAnnotation_A_L, calcA(segment.end_radius));
                            break;
                        }
                    case brarerio.model.bridge.PlanViewCurveKind.clothoidial_both_sided_m1:
                    case brarerio.model.bridge.PlanViewCurveKind.clothoidial_both_sided_m2:
                    case brarerio.model.bridge.PlanViewCurveKind.clothoidial_both_sided_m3:
                        {
                            ShopDrawingParameters.SetParameter(m_revitDocument, elements[AxisLocation.Start], ShopDrawingParameterNames.AxisAnnotation_ShowRad0_R, true);
                            ShopDrawingParameters.SetParameter(m_revitDocument, elements[AxisLocation.Start], ShopDrawingParameterNames.AxisAnnotation_Rad_R, scale(segment.start_radius));

                            ShopDrawingParameters.SetParameter(m_revitDocument, elements[AxisLocation.End], ShopDrawingParameterNames.AxisAnnotation_ShowRad0_L, true);
                            ShopDrawingParameters.SetParameter(m_revitDocument, elements[AxisLocation.End], ShopDrawingParameterNames.AxisAnnotation_Rad_L, scale(segment.end_radius));
                            break;
                        }
                }
                return elements;
            }

            private ElementId createAnnotationsAtStation(double station, AlignmentCurve3d curve, ViewPlan view, FamilySymbol symbol, double? radius = null)
            {
                // Null when no frame exists at the station, which makes the caller skip the whole
                // segment.
                Transform dt = InfraCurveFactory.getDerivativesAtStation(curve, station, false);
                if (dt == null)
                    return null;

                Transform viewTrf = view.CropBox.Transform;
                // The curve point is mapped by the view crop transform before the instance is
                // moved there.
                XYZ uOrg = viewTrf.OfPoint(dt.Origin);
                FamilyInstance fi = m_revitDocument.Create.NewFamilyInstance(XYZ.Zero, symbol, view);
                if (fi == null)
                {
                    BrareRio.Application.Instance.logError($"ShopDrawingEngine: Cannot create detail item for family {symbol.Name}.");
                    return null;
                }
                // If the move fails, the instance is still returned, unmoved and without its
                // parameters set.
                if (!fi.Location.Move(uOrg))
                    return fi.Id;

                Transform uTrf = fi.GetTransform();
                // AngleTo gives an unsigned angle from 0 to pi, so the rotation axis below
                // supplies the turning sense.
                double angle = uTrf.BasisX.AngleTo(dt.BasisX);
                if (!angle.isEqual(0, c_rad_eps))
                {
                    var perp = uTrf.BasisX.CrossProduct(dt.BasisX).Normalize();
                    if (perp.IsZeroLength()) perp = dt.BasisZ;
                    fi.Location.Rotate(Line.CreateBound(uTrf.Origin, uTrf.Origin + perp), angle);
                    uTrf = fi.GetTransform();
                }

                // The instance is treated as mirrored when it had to be rotated by a nonzero angle
                // below pi; its symbol is then switched to one whose name contains "Mirrored".
                bool isMirrored = !angle.isEqual(0, c_rad_eps) && angle.isLess(Math.PI);
                if (isMirrored)
                {
                    //Revert of mirrored family makes it NOT OK?!?! Switch symbol type
                    switchFamilySymbol(fi, (name) => name.Contains(s_mirroedFamilyInfix));
                }

                int beg;
                double dist;
                // Same split of station into prefix and distance as in
                // createGridStationAnnotations, controlled by StartStationIncrement.
                if (!m_stationing.StartStationIncrement)
                    (beg, dist) = (m_axisSupplement.StationingBeginning, station);
                else (beg, dist) = InfraExtension.defineStationMembers(m_axisSupplement.StationingBeginning, station, getUnits());
                ShopDrawingParameters.SetParameter(fi, ShopDrawingParameterNames.AxisAnnotation_Station, dist);
                ShopDrawingParameters.SetParameter(fi, ShopDrawingParameterNames.AxisAnnotation_ShowStation, true);
                ShopDrawingParameters.SetParameter(fi, ShopDrawingParameterNames.AxisAnnotation_Station_Prefix, beg);
                ShopDrawingParameters.SetParameter(fi, ShopDrawingParameterNames.AxisAnnotation_ShowA_L, false);
                ShopDrawingParameters.SetParameter(fi, ShopDrawingParameterNames.AxisAnnotation_ShowA_R, false);
                ShopDrawingParameters.SetParameter(fi, ShopDrawingParameterNames.AxisAnnotation_ShowRad0_L, false);
                ShopDrawingParameters.SetParameter(fi, ShopDrawingParameterNames.AxisAnnotation_ShowRad0_R, false);
                ShopDrawingParameters.SetParameter(fi, ShopDrawingParameterNames.AxisAnnotation_ShowRadLabel_L, false);
                ShopDrawingParameters.SetParameter(fi, ShopDrawingParameterNames.AxisAnnotation_ShowRadLabel_R, false);
                // A negative radius means the curve bends the other way, so the annotation facing
                // is flipped.
                if (radius != null && radius < 0)
                    fi.flipFacing();

                // The station record marks the annotation as belonging to this axis, so
                // UpdateAxisParametersAnnotations can find and delete it.
                var storage = new InfraElementDictionaryAccess(fi);
                storage.serializeToDictionary(ShopDrawingAxisStation.Sof_Key, new ShopDrawingAxisStation { AxisId = m_axisData.uid, Station = station });
                return fi.Id;
            }

            /// <summary>
            /// Sets the instance to the first type of its family whose name passes the test; leaves
            /// the instance unchanged when no type does.
            /// </summary>
            private void switchFamilySymbol(FamilyInstance instance, Func<string, bool> validation)
            {
                var fam = instance.Symbol.Family;

                FamilySymbol mirroredCounterpart = null;
                string origName = instance.Symbol.Name;
                foreach (ElementId id in fam.GetFamilySymbolIds())
                {
                    FamilySymbol other = fam.Document.getElement(id) as FamilySymbol;
                    if (other != null && validation(other.Name))
                    {
                        mirroredCounterpart = other;
                        break;
                    }
                }

                if (mirroredCounterpart == null)
                    return;

                instance.Symbol = mirroredCounterpart;
                return;
            }

            /// <summary>
            /// Looks up the view-based family named by getHorizontalAlignmentDetailName; null when
            /// the project does not hold it.
            /// </summary>
            private Family getAxisAnnotationFamily()
            {
                var name = InfraExtension.getHorizontalAlignmentDetailName();
                return InfraExtension.getViewBasedFamily(m_revitDocument, name);
            }

            /// <summary>
            /// Looks up the view-based family named by getStationDetailName; null when the project
            /// does not hold it.
            /// </summary>
            private Family getGridAnnotationFamily()
            {
                var name = InfraExtension.getStationDetailName();
                return InfraExtension.getViewBasedFamily(m_revitDocument, name);
            }

            private Dimension createAssociatedDimensionForEdges2_DELETEME(DimensionDefinition dm, List<ExtendedEdge> edges, ViewSection view, Transform csys)
            {
                Curve line = dm.Curve.Clone(); line.MakeBound(-1000, 1000);
                line = line.CreateTransformed(csys);
                var wayAxis = csys.BasisZ;
                var lineAxis = line.ComputeDerivatives(0, true).BasisX.Normalize();
                var perp = wayAxis.CrossProduct(lineAxis).Normalize();

                var dist = c_approxCurves;
                var drawn = new List<DetailCurve>();
                var refs = new ReferenceArray();
                foreach (var rf in dm.References)
                {
                    Reference r = null;
                    if (rf.GeometricType == ReferenceGeometricType.Point)
                    {
                        var pt = csys.OfPoint((rf.Geometry as Autodesk.Revit.DB.Point).Coord);
                        var perpLine = Line.CreateBound(pt, pt + perp * dist);
                        var pLine = m_revitDocument.Create.NewDetailCurve(view, perpLine);
                        drawn.Add(pLine);
                        r = new Reference(pLine);
                    }
                    else
                    {
                        //sketch only one line segment
                        var temp = (rf.Geometry as Curve).CreateTransformed(csys).Evaluate(0.5, true);
                        var perpLine = Line.CreateBound(temp, temp + perp * dist);
                        var pLine = m_revitDocument.Create.NewDetailCurve(view, perpLine);
                        drawn.Add(pLine);
                        r = new Reference(pLine);
                    }
                    refs.Append(r);
                }

                Dimension newDim = m_revitDocument.Create.NewDimension(view, line as Line, refs);
                var moveVector = csys.OfPoint(dm.Origin) - (newDim.NumberOfSegments < 2 ? newDim.Origin : newDim.Segments.get_Item(0).Origin);
                if (!moveVector.IsZeroLength())
                    ElementTransformUtils.MoveElement(m_revitDocument, newDim.Id, moveVector);
                return newDim;
            }

            private Dimension createAssociatedDimensionForPoints(DimensionDefinition dm, List<ExtendedEdge> edges, ViewSection view, Transform csys)
            {
                var points = dm.References.Select(rf => csys.OfPoint((rf.Geometry as Autodesk.Revit.DB.Point).Coord)).ToList();

                Curve line = dm.Curve.Clone(); line.MakeBound(-1000, 1000);
                line = line.CreateTransformed(csys);

                XYZ referenceDirection = (points.Last() - points.First()).Normalize();

                var validTypes = new HashSet<ElementReferenceType>() { ElementReferenceType.REFERENCE_TYPE_CUT_EDGE };
                var refs = new ReferenceArray();
                foreach (ReferenceDefinition rf in dm.References)
                {
                    var pt = csys.OfPoint((rf.Geometry as Autodesk.Revit.DB.Point).Coord);
                    var associated = findAssociatedReference(rf, pt, edges, referenceDirection, csys);
                    if (associated != null)
                        refs.Append(associated);
                }

                if (refs.Size != points.Count)
                    return null;

                Dimension newDim = m_revitDocument.Create.NewDimension(view, line as Line, refs);
                var moveVector = csys.OfPoint(dm.Origin) - (newDim.NumberOfSegments < 2 ? newDim.Origin : newDim.Segments.get_Item(0).Origin);
                if (!moveVector.IsZeroLength())
                    ElementTransformUtils.MoveElement(m_revitDocument, newDim.Id, moveVector);
                return newDim;
            }

            /// <summary>
            /// Finds the edge reference nearest a point: the edge itself when it is orthogonal to
            /// the dimension direction and lies in the placement plane, otherwise the reference of
            /// its nearer end point.
            /// </summary>
            private Reference findAssociatedReference(ReferenceDefinition rd, XYZ pt, List<ExtendedEdge> edges, XYZ refDir, Transform csys)
            {
                if (!edges.Any())
                    return null;

                // Edges are grouped by distance to the point within 0.0001; only the nearest group
                // is considered.
                var groups = edges.OrderBy(it => it.cv.Distance(pt)).GroupBy(it => it.cv.Distance(pt), new DoubleEqualityComparer(c_eps)).Select(it => it.ToList()).ToList();
                var group = groups.First();
                var tEdge = group.First();
                Autodesk.Revit.DB.Reference res = tEdge.ed.Reference;
                Action set = new Action(() => {
                    var curve = tEdge.cv;
                    var tan = curve.ComputeDerivatives(0.5, true).BasisX.Normalize();
                    if (tan.isOrthogonal(refDir) && Plane.CreateByNormalAndOrigin(csys.BasisZ, csys.Origin).liesInPlane(curve))
                    {
                        res = tEdge.ed.Reference;
                        return;
                    }

                    // End points at distances 2 and 5 pick end 0; on a tie, end 1 is picked.
                    var dist = new double[] { curve.GetEndPoint(0).DistanceTo(pt), curve.GetEndPoint(1).DistanceTo(pt) };
                    int index = dist[0] < dist[1] ? 0 : 1;
                    res = tEdge.ed.GetEndPointReference(index);
                });
                // Among equally near edges, one orthogonal to the dimension line is preferred,
                // then a parallel one, then a Line, then the first.
                if (group.Count > 1 && refDir != null)
                {
                    tEdge = group.FirstOrDefault(it => it.ed.ComputeDerivatives(0).BasisX.Normalize().isOrthogonal(refDir)) ??
                            group.FirstOrDefault(it => it.ed.ComputeDerivatives(0).BasisX.Normalize().isParallel(refDir)) ??
                            group.FirstOrDefault(it => it.GetType() == typeof(Line)) ??
                            group.First();
                }
                set();
                return res;
            }

            /// <summary>
            /// Rebuilds one stored dimension in a section: the stored line is lengthened and mapped
            /// into the placement, each stored reference is matched to a section edge, and the new
            /// dimension is moved to the stored origin. Logs and returns null when a reference
            /// cannot be matched or the line leaves the view plane.
            /// </summary>
            Dimension createAssociatedDimensionForEdges(DimensionDefinition dm, List<ExtendedEdge> edges, ViewSection view, Transform csys, Transform deformation = null)
            {
                // Bounded from -1000 to 1000 so the line spans the section whatever the stored
                // length; only its position and direction matter to NewDimension.
                var line = dm.Curve.Clone(); line.MakeBound(-1000, 1000);
                // The dimension line is mapped with the placement system even when a deformation
                // exists.
                line = InfraExtension.deformCurve(line, csys);
                // This direction decides which of several equally near edges is taken for each
                // reference.
                var referenceDirection = line.ComputeDerivatives(0, true).BasisX.Normalize();

                var refs = new ReferenceArray();
                foreach (ReferenceDefinition rf in dm.References)
                {
                    Reference r = null;
                    if (rf.GeometricType == ReferenceGeometricType.Point)
                    {
                        var pt = (deformation ?? csys).OfPoint((rf.Geometry as Autodesk.Revit.DB.Point).Coord);
                        r = findAssociatedReference(rf, pt, edges, referenceDirection, csys);
                    }
                    else
                    {
                        // The point and curve references are mapped with the deformation when one
                        // exists, otherwise with the placement system.
                        var curve = InfraExtension.deformCurve(rf.Geometry as Curve, deformation ?? csys); //WARNING this curve is deformed by both placement & section transformation
                        // The curve is already mapped, so no transform is passed and its midpoint
                        // is used as found.
                        r = findAssociatedReference(rf, curve, edges, referenceDirection, null);
                    }
                    if (r != null)
                        refs.Append(r);
                }

                // The dimension is made only when every stored reference has been matched and the
                // dimension line lies in the view plane.
                if (refs.Size != dm.References.Count || !view.ViewDirection.isOrthogonal(((Line)line).Direction, c_eps))
                {

                    BrareRio.Application.Instance.logError($"Dimension cannot be created due to inconsistency in references and their directions wrt to view");
                    return null;
                }
                // References are appended in the stored order, which keeps the segment order of
                // the family dimension.
                Dimension newDim = m_revitDocument.Create.NewDimension(view, line as Line, refs);
                // NewDimension places the text at its own default position; the dimension is moved
                // so its first segment origin matches the one stored from the family.
                var moveVector = csys.OfPoint(dm.Origin) - (newDim.NumberOfSegments < 2 ? newDim.Origin : newDim.Segments.get_Item(0).Origin);
                if (!moveVector.IsZeroLength())
                    ElementTransformUtils.MoveElement(m_revitDocument, newDim.Id, moveVector);
                return newDim;
            }

            /// <summary>
            /// Matches a stored curve reference to the section edge nearest the curve midpoint.
            /// End-point kinds take that edge's matching end reference; when several edges tie, an
            /// edge not orthogonal to the dimension direction gives its nearer end instead of
            /// itself.
            /// </summary>
            private Reference findAssociatedReference(ReferenceDefinition rd, Curve curve, List<ExtendedEdge> edges, XYZ refDir, Transform deformation = null)
            {
                if (!edges.Any())
                    return null;

                // The midpoint by normalized parameter 0.5 is the probe point for the distance to
                // each edge.
                var pt = curve.Evaluate(0.5, true);
                if (deformation != null)
                    pt = deformation.OfPoint(pt);
                var groups = edges.OrderBy(it => it.cv.Distance(pt)).GroupBy(it => it.cv.Distance(pt), new DoubleEqualityComparer(c_eps)).Select(it => it.ToList()).ToList();
                var group = groups.First();
                var tEdge = group.First();
                Autodesk.Revit.DB.Reference res = tEdge.ed.Reference;
                Action<bool> set = new Action<bool>((bool dir) => {
                    // The EndPoint0 and EndPoint1 flags both include the Curve bit (0b0010_0000),
                    // so the endpoint checks must run before any plain Curve test, or an endpoint
                    // reference would be taken for the whole edge.
                    if (rd.GeometricType.HasFlag(ReferenceGeometricType.EndPoint0))
                    {
                        res = tEdge.ed.GetEndPointReference(0);
                        return;
                    }

                    if (rd.GeometricType.HasFlag(ReferenceGeometricType.EndPoint1))
                    {
                        res = tEdge.ed.GetEndPointReference(1);
                        return;
                    }
                    /* algorithm refDir ~ isOrthogonal refDir ~ isParallel refDir is slighlty complicated due to edges are sometimes in opposite directions however straight forward modification of this
                     * procedure in cases when derivative is sitcly parallel to refdir brought only problems. refDir is therefore evaluated only in this case (i.e. bFalse==dir && isOrthogonal..)
                     */
                    if (dir && !tEdge.ed.ComputeDerivatives(0).BasisX.Normalize().isOrthogonal(refDir))
                    {
                        var line = tEdge.cv;
                        var dist = new double[] { line.GetEndPoint(0).DistanceTo(pt), line.GetEndPoint(1).DistanceTo(pt) };
                        int index = dist[0] < dist[1] ? 0 : 1;
                        res = tEdge.ed.GetEndPointReference(index);
                    }
                });
                // isList also tells set whether to test direction; a single nearest edge is kept
                // whole unless an end point was stored.
                bool isList = group.Count > 1 && refDir != null;
                if (isList)
                {
                    tEdge = group.FirstOrDefault(it => it.ed.ComputeDerivatives(0).BasisX.Normalize().isOrthogonal(refDir)) ??
                            group.FirstOrDefault(it => it.ed.ComputeDerivatives(0).BasisX.Normalize().isParallel(refDir)) ??
                            group.First();
                    // The chosen edge's own reference is the default that set may replace.
                    res = tEdge.ed.Reference;
                }
                set(isList);
                return res;
            }

            /// <summary>
            /// Sets the engine up from elements made earlier: it keeps any alignment and override
            /// name already computed and rebuilds placements and their paired items from the stored
            /// station records. Stationing options are not used to make new placements, and it
            /// succeeds even when no item remains.
            /// </summary>
            public bool processAxisData(IEnumerable<RelatedAxisPlacement> source)
            {
                m_initialized = false;
                m_alignment = m_alignment ?? InfraCurveFactory.computeSofGeoCurve(m_axisData.geometry);
                m_axis = m_axis ?? InfraCurveFactory.toGeoCurve(m_alignment);
                if (m_axis == null)
                    return false;

                m_overridenAxisName = m_overridenAxisName ?? getOverridenAxisName();

                (m_placements, m_existingItems) = generatePlacementsOnAxis(source);

                m_initialized = true;
                return m_initialized;
            }

            /// <summary>
            /// Builds one placement and one matching item per source entry that can still be
            /// placed, in station order, filling both lists in the same loop so they stay aligned
            /// by index.
            /// </summary>
            private (List<Placement>, List<PlacementElement>) generatePlacementsOnAxis(IEnumerable<RelatedAxisPlacement> source)
            {
                List<Placement> placementsOnAxis = new List<Placement>();
                List<PlacementElement> existingPlacmentItems = new List<PlacementElement>();
                if (!source.Any())
                    return (placementsOnAxis, existingPlacmentItems);

                // Sorted by stored station; the Update methods depend on this order matching
                // m_placements.
                var ordered = source.OrderBy(pl => pl.Definition.Station).ToList();

                var stations = InfraCurveFactory.getStastions(m_axisData.geometry.plan_view);
                var end = stations.Last();
                // The alignment is computed afresh here, independent of m_alignment.
                var alignment = InfraCurveFactory.computeSofGeoCurve(m_axisData.geometry);
                // Domain of the alignment curve, used to drop supplementary stations that now fall
                // outside it.
                BrareRio.Geometry.Interval domain = new BrareRio.Geometry.Interval(alignment.domain().minVal(), alignment.domain().maxVal());

                foreach (var pl in ordered)
                {
                    Placement placement = null;

                    if (!pl.Definition.IsSupplementary)
                    {
                        // Non-supplementary entries whose placement no longer exists on the axis
                        // are skipped, along with their elements.
                        if (pl.Placement is null)
                            continue;
                        //Exchange default orientation parameter even though the placement has own declared. Has to be done due to referencing of axis as placement along!

                        brarerio.model.bridge.Placement config = new brarerio.model.bridge.Placement
                        {
                            id = pl.Placement.id,
                            station = pl.Placement.station,
                            type = pl.Placement.type,
                            uid = pl.Placement.uid,
                            default_orientation = pl.Definition.Orientation,
                            layout_direction = pl.Definition.ApplyRotations ? pl.Placement.layout_direction : null,
                            local_xform = pl.Definition.ApplyRotations ? pl.Placement.local_xform : new brarerio.model.bridge.PlacementLocalXform { x = null, y = null, z = null }
                        };
                        // The system comes straight from the placement config;
                        // defineCoordinateSystem is not applied, so no blended rotation or
                        // deformation is set.
                        var sys = InfraCurveFactory.getPlacementCoordinateSystem(alignment, config);
                        placement = Placement.createFromSofPlacement(AxisName, pl.Placement.id, pl.Placement.uid, pl.Placement.station, sys, (Placement.Properties)pl.Placement.type,
                                                                     -InfraCurveFactory.CoordinateSystem.BasisZ);
                        // Same end-of-axis handling as for newly created placements: at the final
                        // station X is reversed so the section faces back along the axis.
                        if (placement.S.isEqual(end, c_eps))
                        {
                            //treat end rotation as bi-directional
                            var sys2 = Transform.Identity;
                            sys2.BasisX = -sys.BasisX;
                            sys2.BasisZ = sys.BasisZ;
                            sys2.BasisY = sys2.BasisZ.CrossProduct(sys2.BasisX).Normalize();
                            sys2.Origin = sys.Origin;
                            placement = Placement.createFromSofPlacement(AxisName, pl.Placement.id, pl.Placement.uid, pl.Placement.station, sys2, (Placement.Properties)pl.Placement.type,
                                                                         -InfraCurveFactory.CoordinateSystem.BasisZ);
                        }
                    }
                    else
                    {
                        // Supplementary stations that now fall outside the alignment domain are
                        // dropped.
                        if (!domain.contains(pl.Definition.Station))
                            continue;

                        //supplementary placements HAVE TO BE created withount explicit default orientation. The distortion is then conserved
                        var sys = InfraCurveFactory.getDerivativesAtStation(alignment, pl.Definition.Station, pl.Definition.Orientation == brarerio.model.bridge.PlacementOrientation.right);
                        // Supplementary placements take the curve frame at their station, with the
                        // right-orientation flag set from the stored orientation.
                        placement = Placement.createFromSofPlacement(AxisName, pl.Definition.Placement.Name, pl.Definition.Placement.Guid, pl.Definition.Station, sys,
                                                                     Placement.Properties.ResultSection, -InfraCurveFactory.CoordinateSystem.BasisZ);
                    }
                    if (placement != null)
                    {
                        placementsOnAxis.Add(placement);
                        // The item keeps the stored settings but takes the recomputed placement
                        // station.
                        existingPlacmentItems.Add(new PlacementElement()
                        {
                            Element = pl.Element,
                            Definition = new ShopDrawingStation()
                            {
                                ApplyRotations = pl.Definition.ApplyRotations,
                                AxisId = m_axisData.uid,
                                IsSupplementary = pl.Definition.IsSupplementary,
                                Orientation = pl.Definition.Orientation,
                                Placement = new PlacementId(pl.Definition.Placement),
                                Station = placement.S,
                                TypeOfStation = pl.Definition.TypeOfStation,
                                StartStationIncrement = pl.Definition.StartStationIncrement
                            }
                        });
                    }
                }
                return (placementsOnAxis, existingPlacmentItems);
            }

            /// <summary>
            /// Moves and turns existing grids to their recomputed placements, renames
            /// non-supplementary ones to axis name plus placement name, refreshes their station
            /// data and returns the ids changed.
            /// </summary>
            public List<ElementId> UpdatePlacmentGrids()
            {
                // Same shared length rule as createPlacmentGrids: half the largest cut-face size
                // over all placements, at least 10.
                double dim = 10.0;
                foreach (var pl in m_placements)
                {
                    var component = getRelatedComponent(pl);
                    if (component != null)
                        foreach (Solid sl in component.Geometry)
                        {
                            Face face = GeomFunc.defineFaceAt(sl, pl.Plane);
                            if (face != null)
                            {
                                var box = face.GetBoundingBox();
                                dim = Math.Max(dim, face.Evaluate(box.Max).DistanceTo(face.Evaluate(box.Min)) * 0.5);
                                break;
                            }
                        }
                }
                var updated = new List<ElementId>();
                // Zip pairs by index, so m_existingItems must keep the same station order as
                // m_placements; both are filled in one loop in generatePlacementsOnAxis.
                foreach (var (pl, itm) in m_placements.Zip(m_existingItems, (pl, rl) => (pl, rl)))
                {
                    // Items that are not grids, such as sections or detail items, are passed over.
                    var grid = itm.Element as Grid;
                    if (grid != null)
                    {
                        // The grid midpoint is both the position tested against the placement
                        // plane and the point moved to the placement origin.
                        var position = grid.Curve.Evaluate(0.5, true);
                        var parallel = grid.Curve.ComputeDerivatives(0.5, true).BasisX.Normalize().isParallel(pl.CoordinateSystem.BasisY);
                        // A grid that already lies in the placement plane and is parallel to the
                        // placement Y axis is left untouched.
                        if (parallel && pl.Plane.distanceToPlane(position).isEqual(0, c_eps))
                            continue;

                        // A new grid line from the placement at the shared length; only its
                        // direction is used, to get the turning angle.
                        Line newLocation = pl.getGridCurve(dim);
                        // Angle about global Z from the grid's current direction to the new one;
                        // AngleOnPlaneTo gives it from 0 to 2 pi.
                        double angle = grid.Curve.ComputeDerivatives(0.5, true).BasisX.AngleOnPlaneTo(newLocation.Direction, InfraCurveFactory.CoordinateSystem.BasisZ);
                        Line axis = Line.CreateBound(pl.CoordinateSystem.Origin, pl.CoordinateSystem.Origin + InfraCurveFactory.CoordinateSystem.BasisZ);
                        // The grid is moved to the placement origin first, then rotated about a
                        // vertical line through that origin; the move must come first so the pivot
                        // is right.
                        ElementTransformUtils.MoveElement(m_revitDocument, grid.Id, pl.CoordinateSystem.Origin - position);
                        ElementTransformUtils.RotateElement(m_revitDocument, grid.Id, axis, angle);
                        setStationData(itm, grid);
                        if (grid != null)
                        {
                            if (!itm.Definition.IsSupplementary)
                            {
                                // Axis "A" and placement "P3" give "A-P3"; a unique variant is
                                // made when that name is taken.
                                var name = AxisName + "-" + itm.Definition.Placement.Name;
                                if (grid.Name != name)
                                    grid.Name = m_revitDocument.makeUniqueName<Grid>(name, null);
                            }
                            updated.Add(grid.Id);
                        }
                    }
                }

                return updated;
            }

            /// <summary>
            /// Moves and turns existing section viewers to their recomputed placements and resets
            /// their crop boxes; returns the ids of views changed.
            /// </summary>
            public List<ElementId> UpdateSections()
            {
                // One size is used for every section: the cut-face size of the last placement
                // whose component gives a face, or 10 when none does.
                double dim = 10.0;
                foreach (var pl in m_placements)
                {
                    var component = getRelatedComponent(pl);
                    if (component != null)
                        foreach (Solid sl in component.Geometry)
                        {
                            Face face = GeomFunc.defineFaceAt(sl, pl.Plane);
                            if (face != null)
                            {
                                var box = face.GetBoundingBox();
                                dim = face.Evaluate(box.Max).DistanceTo(face.Evaluate(box.Min));
                                break;
                            }
                        }
                }
                var updated = new List<ElementId>();
                // Viewer elements are collected once and matched to each view by name below.
                var viewers = m_revitDocument.collectElementsOfCategory(BuiltInCategory.OST_Viewers);
                foreach (var (pl, itm) in m_placements.Zip(m_existingItems, (pl, rl) => (pl, rl)))
                {
                    var view = itm.Element as ViewSection;
                    if (view != null)
                    {
                        // The crop box the section would get if it were created now at this
                        // placement.
                        var toBB = pl.createSectionBoundingBox(null, dim, 0.030480000000000004);
                        var fromBB = view.CropBox;
                        // A section whose origin already matches and whose crop Z faces opposite
                        // to the new one is taken as current and skipped.
                        if (toBB.Transform.Origin.IsEqual(fromBB.Transform.Origin, c_eps) && toBB.Transform.BasisZ.isCodirectional(-fromBB.Transform.BasisZ))
                            continue;
                        // The viewer element is found by its name matching the view name, so
                        // renaming either one breaks the match.
                        Element viewer = viewers.FirstOrDefault(e => e.Name == view.Name);
                        if (viewer == null)
                            BrareRio.Application.Instance.logError("ShopDrawingEngine: Cannot create find Viewer Element for View " + view.Name);
                        else
                        {
                            // The viewer is moved by the difference between the new origin and the
                            // current crop origin.
                            viewer.Location.Move(pl.CoordinateSystem.Origin - fromBB.Transform.Origin);
                            if (!fromBB.Transform.BasisZ.isParallel(toBB.Transform.BasisZ, c_rad_eps))
                            {
                                // When the normals differ, the viewer is turned about their common
                                // perpendicular so its crop Z points opposite to the new one,
                                // which is the state the skip test above expects.
                                var perp = toBB.Transform.BasisZ.CrossProduct(fromBB.Transform.BasisZ).Normalize();
                                double angle = fromBB.Transform.BasisZ.AngleOnPlaneTo(-toBB.Transform.BasisZ, perp);
                                Line axis = Line.CreateBound(pl.CoordinateSystem.Origin, pl.CoordinateSystem.Origin + perp);
                                viewer.Location.Rotate(axis, angle);
                            }
                            else if (!fromBB.Transform.BasisZ.isCodirectional(-toBB.Transform.BasisZ, c_rad_eps))
                            {
                                //180 degree rotation
                                var perp = toBB.Transform.BasisY.Normalize();
                                // The normals are parallel but not opposite, so a half turn about
                                // the new Y flips the viewer.
                                double angle = Math.PI;
                                Line axis = Line.CreateBound(pl.CoordinateSystem.Origin, pl.CoordinateSystem.Origin + perp);
                                viewer.Location.Rotate(axis, angle);
                            }

                            // The crop box is set after the viewer is moved and rotated, so it is
                            // applied to the viewer in its final position.
                            view.CropBox = toBB;
                            setStationData(itm, view);
                            updated.Add(view.Id);
                        }
                    }
                }
                return updated;
            }

            /// <summary>
            /// Re-places existing station detail items in their own plan views by handing the
            /// existing instance to createGridStationAnnotations, with the grid found by the stored
            /// placement guid.
            /// </summary>
            public List<ElementId> UpdateStationDetails()
            {
                var updated = new List<ElementId>();
                foreach (var (pl, itm) in m_placements.Zip(m_existingItems, (pl, rl) => (pl, rl)))
                {
                    var symbol = itm.Element as FamilyInstance;
                    if (symbol != null)
                    {
                        var view = m_revitDocument.getElement<ViewPlan>(symbol.OwnerViewId);
                        if (view != null)
                        {
                            // A missing grid gives null, and the item is laid out as an on-axis
                            // station.
                            var grid = m_revitDocument.getElement<Grid>(itm.Definition.Placement.Guid);
                            if (createGridStationAnnotations(pl, view, grid, symbol) is Element el)
                                updated.Add(el.Id);
                        }
                    }
                }
                return updated;
            }

            /// <summary>
            /// Keeps an axis grid whose segments still match the recomputed curve; otherwise
            /// deletes it and calls createAxisGrid, which gives InvalidElementId when the envelope
            /// is off.
            /// </summary>
            public ElementId updateAxisGrid(MultiSegmentGrid axisGrid)
            {
                if (axisGrid == null)
                    return null;
                IGeoCurve icurve = InfraCurveFactory.hasAlignmentData(m_axisData.geometry) ? InfraCurveFactory.computeCurve(m_axisData.geometry.plan_view, null)
                                                                                            : InfraCurveFactory.toGeoCurve(InfraCurveFactory.CreateHorizontalProjection(m_axisData.geometry.curve, m_axisData.geometry.plan_view?.station ?? 0, ParametrizationMode.HorizontalProjection));
                if (icurve == null)
                    return null;

                // The reference curves are built as in createAxisGrid, so an unchanged axis
                // compares equal.
                var basicCurves = icurve.toCurve(1E-8).toBasicCurves(c_approxCurves, false);
                List<Curve> currentCurves = new List<Curve>();

                foreach (ElementId id in axisGrid.GetGridIds())
                {
                    var grid = m_revitDocument.getElement<Grid>(id);
                    // Collection stops at the first segment id that is not a Grid, so only the
                    // leading run of segments is compared.
                    if (grid == null)
                        break;
                    currentCurves.Add(grid.Curve);
                }

                if (currentCurves.Any())
                {
                    //ToList since lazy evaluation is applied
                    currentCurves = currentCurves.makeContiguous(1E-9)?.ToList();
                }

                // A null result from makeContiguous skips the comparison and leads to a rebuild.
                if (currentCurves != null)
                {
                    // Existing grid segments are reversed when they begin at the other end, so the
                    // comparison does not depend on curve direction.
                    if (!currentCurves.First().GetEndPoint(0).IsAlmostEqualTo(basicCurves.First().GetEndPoint(0), c_eps))
                        currentCurves = currentCurves.Select(cv => cv.CreateReversed()).Reverse().ToList();
                    CurveComparer comparer = new CurveComparer(c_approxCurves, false);
                    // The grid is kept only when it has the same number of segments and each
                    // matches within 0.01; otherwise it is deleted and built again.
                    if (currentCurves.Count == basicCurves.Count && currentCurves.Zip(basicCurves, (a, b) => new { a, b }).All(it => comparer.Equals(it.a, it.b)))
                        return axisGrid.Id;
                }

                // The old grid is deleted before the new one is made.
                m_revitDocument.Delete(axisGrid.Id);
                return createAxisGrid();
            }

            /// <summary>
            /// Deletes this axis's station annotations from the view and creates them all again
            /// with the increment setting stored on the view; null when the family is missing.
            /// </summary>
            public List<ElementId> UpdateAxisParametersAnnotations(ViewPlan view)
            {
                if (AxisAnnotation == null)
                    return null;

                var stationItems = view.collectElements().Where(it =>
                {
                    var data = readAxisStationData(it);
                    // Only annotations tagged with this axis uid are deleted; other items in the
                    // view stay.
                    return data != null && data.AxisId == m_axisData.uid;
                });
                foreach (var item in stationItems)
                    m_revitDocument.Delete(item.Id);

                var axisItem = readAxisItemData(view);
                // The increment setting stored on the view overrides the current stationing
                // setting, so the rebuilt annotations match their original format.
                m_stationing.StartStationIncrement = axisItem != null ? axisItem.ConsiderStationIncrement : false;
                return createAxisParametersAnnotations(view);
            }

            public void Dispose()
            {
                // Deferred actions run in one committed transaction when the engine is disposed.
                if (ComplementaryActions != null)
                {
                    // Nothing runs when no action was added to ComplementaryActions.
                    Document doc = m_revitDocument;
                    using (var tr = new InfraImportTransaction(doc, "FinilizeProcessEngine"))
                    {
                        tr.Start();
                        ComplementaryActions(doc);
                        tr.Commit();
                    }
                }
            }

            /// <summary>
            /// Snapshot of one dimension reference from the family: stable representation, copied
            /// geometry, reference type and the point or curve kind derived from them.
            /// </summary>
            private class ReferenceDefinition
            {
                public String Representation;
                public GeometryObject Geometry;
                public ElementReferenceType Type;
                public ReferenceGeometricType GeometricType;
            }

            /// <summary>
            /// Keys for the two end annotations of a plan-view segment.
            /// </summary>
            private enum AxisLocation
            {
                Start = 0,
                End = 1
            }

            /// <summary>
            /// Kind of a stored reference; the bit patterns let HasFlag tell points, whole curves
            /// and each curve end apart.
            /// </summary>
            [Flags]
            private enum ReferenceGeometricType
            {
                Undefined = 0b0000_0000,
                /// <summary>
                /// Point carries bit 0b0001_0000 as well as its own low bit, so HasFlag(Point)
                /// never matches a Curve, EndPoint0 or EndPoint1 value, and the reverse holds too.
                /// </summary>
                Point = 0b0001_0001,
                Curve = 0b0010_0000,
                /// <summary>
                /// EndPoint0 is 0b0010_0010, which contains Curve (0b0010_0000); HasFlag(Curve) is
                /// therefore true for both endpoint kinds.
                /// </summary>
                EndPoint0 = 0b0010_0010,
                EndPoint1 = 0b0010_0100
            }

            /// <summary>
            /// Snapshot of a family dimension at one station: unique id, shape, value, line,
            /// first-segment origin and references, enough to rebuild it in a section view.
            /// </summary>
            private class DimensionDefinition
            {
                public String Guid;
                public XYZ Origin;
                public Curve Curve;
                public double? Value;
                public DimensionShape Shape;
                public List<ReferenceDefinition> References;
            }
        }
    }
