/*
 * Produces shop-drawing output for the elevation points of a component's cross-section profile: a
 * drafting view with the undeformed section and named point marks, a key schedule of point
 * elevations per station, and a key schedule of lateral offsets. processSectionData must run
 * first. It opens each component's profile family and, for every related placement, sets family
 * parameters inside a transaction that is rolled back, capturing the undeformed section once and
 * one placed section per station into m_sections. The three create methods then read that state
 * and return null on failure, InvalidElementId when their option is off, or the new view's id.
 * Section node indices are matched against the ids in m_pointMapping, and coordinates are
 * converted into the chosen coordinate system, cached per type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BrareRio.DB;
using BrareRio.DBUtils;
using Autodesk.Revit.DB;

using Autodesk.Revit.UI;
using BrareRio.Analysis;

namespace BrareRio.Revit.Infra {
    class ShopDrawingElevationEngine : ShopDrawingEngine {
        /// <summary>
        /// Kept so createElevationParameters can reach the application and open the project
        /// standards file.
        /// </summary>
        private UIDocument? m_UIDocument;
        /// <summary>
        /// Null until processSectionData finds profile curves, and set only once. All three create
        /// methods return null while it is still null.
        /// </summary>
        private ElevationSection? m_undeformedSection;
        /// <summary>
        /// One entry per processed placement, in processing order. Each entry becomes one row in
        /// the elevation table, or one row per active point in the lateral offset table.
        /// </summary>
        private List<ElevationSection> m_sections;
        /// <summary>
        /// Holds only active points, keyed by their Id. That Id is compared with section node
        /// indices throughout, so a node is output only when its index equals an active point's Id.
        /// Duplicate active Ids make ToDictionary throw in the constructor.
        /// </summary>
        private Dictionary<int, CrossSectionPoint> m_pointMapping;
        private BrareRio.DB.CoordinateSystemType m_coordinateSystem;
        /// <summary>
        /// Cache filled lazily by GetCoordinateSystem, so each transform is computed once per
        /// engine.
        /// </summary>
        private Dictionary<BrareRio.DB.CoordinateSystemType, Transform> m_csystems;
        private bool m_createSchematicCrossSection;
        private bool m_createElevationsTable;
        private bool m_IncludeAxisElevation;
        private bool m_createOffsetTable;
        /// <summary>
        /// Radius of the fallback point mark, the value 0.02 passed through Units.m2ft.
        /// </summary>
        static private readonly double s_pointMarkRad = BrareRio.Utils.Units.m2ft(0.02);
        static private readonly BuiltInCategory s_elevationScheduleCategory = unchecked((BuiltInCategory)(-2009645));
        static private readonly string s_elevationScheduleParameter = "Station";
        static private readonly string s_elevationParameterPrefix = "BrareRio_Elevation_";
        static public readonly int MaxNumberOfPoints = 100;
        /// <summary>
        /// Lateral offset tables use parameter slots 0 to 3 for X, Y, Z and lateral offset, in that
        /// order.
        /// </summary>
        static public readonly int s_requiredParametersLateralOffset = 4;
        /// <summary>
        /// Negative keys keep these special columns apart from node indices, which start at 0, when
        /// both share the same fields dictionary.
        /// </summary>
        static public readonly int s_LateralOffset_PointId_Key = -1000;
        static public readonly int s_Elevation_Axis_Key = -1001;
        /// <summary>
        /// Column headings indexed like the four lateral offset slots. Their order must match the
        /// fields[0] to fields[3] writes in createLateralOffsetInTable.
        /// </summary>
        static private readonly List<string> s_lateralOffset_parameters = new List<string> {
            InfraResources.Instance.Provider.GetString("SIX_LATERAL_OFFSET_TABLE_X"),
            InfraResources.Instance.Provider.GetString("SIX_LATERAL_OFFSET_TABLE_Y"),
            InfraResources.Instance.Provider.GetString("SIX_LATERAL_OFFSET_TABLE_Z"),
            InfraResources.Instance.Provider.GetString("SIX_LATERAL_OFFSET_TABLE_LATERAL")
        };
        private Family? m_ElevationPointAnnotation;
        /// <summary>
        /// Only the first component names the created view and schedules.
        /// </summary>
        private ExtendedComponent? Component {
            get {
                return m_components == null ? null : m_components.FirstOrDefault();
            }
        }
        /// <summary>
        /// Loaded on first use. While the lookup still returns null, every access retries it.
        /// </summary>
        private Family? ElevationPointAnnotation {
            get {
                if(m_ElevationPointAnnotation == null) {
                    m_ElevationPointAnnotation = getElevationPointAnnotationFamily();
                }
                return m_ElevationPointAnnotation;
            }
        }
        public ShopDrawingElevationEngine(UIDocument rvtDoc, ElevationPointsCreatorData data, List<RelatedComponent> related, List<ReferencedAxis>? dependentAxes = null) : base(rvtDoc.Document, data, related, null, dependentAxes) {
            m_UIDocument = rvtDoc;
            m_undeformedSection = null;
            m_sections = new List<ElevationSection>();
            // A null point mapping gives an empty dictionary, in which case no point marks,
            // elevation columns or lateral offset rows are produced.
            m_pointMapping = data.PointMapping == null ? new Dictionary<int, CrossSectionPoint>() : data.PointMapping.Where(it => it.Active).ToDictionary(it => it.Id, it => it);
            m_coordinateSystem = data.CoordinateSystem;
            m_createElevationsTable = data.CreateElevationsTable;
            m_IncludeAxisElevation = data.IncludeAxisElevation;
            m_createSchematicCrossSection = data.CreateSectionSketch;
            m_createOffsetTable = data.CreateLateralOffsetTable;
            m_csystems = new Dictionary<CoordinateSystemType, Transform>();
        }

        /// <summary>
        /// Looks up a view-based family in the project by the name InfraExtension supplies.
        /// </summary>
        private Family? getElevationPointAnnotationFamily() {
            var name = InfraExtension.getElevationPointDetailName();
            return InfraExtension.getViewBasedFamily(m_revitDocument, name);
        }

        /// <summary>
        /// Null means no component or no undeformed section, InvalidElementId means the sketch is
        /// switched off. A view id is returned even when drawing the geometry fails, which is only
        /// logged as a warning.
        /// </summary>
        public ElementId? createSchematicCrossSection() {
            //make planar cross sections with structure contour
            if(Component == null || m_undeformedSection == null)
                return null;
            if(!m_createSchematicCrossSection)
                return ElementId.InvalidElementId;
            var rView = InfraExtension.createDraftingView(m_revitDocument, InfraResources.Instance.Provider.GetString("SIX_ELEVATION_POINTS_VIEW_PREFIX") + Component.Component.Instance.Name);
            if(rView == null)
                return null;
            // m_viewTemplate comes from the base engine.
            rView.ViewTemplateId = m_viewTemplate;
            rView.Discipline = ViewDiscipline.Structural;
            rView.DisplayStyle = DisplayStyle.Wireframe;
            rView.Scale = 50;
            if(!createInView(rView, m_undeformedSection)) {
                Application.Instance.logWarning($"createSchematicCrossSection: Cannot create section geometry in view. Comoponent {Component.Component.Instance.Id.IntegerValue}");
            }
            return rView.Id;
        }

        /// <summary>
        /// Fallback mark when the annotation symbol cannot be placed. A filled circle uses the
        /// first filled region type, otherwise an open arc detail curve is drawn. A text note with
        /// the point name is centred on the point only if some text note type exists.
        /// </summary>
        private void createPointInViewAsText(View view, XYZ pt, string name) {
            //possibly there is just one filled regions - use only one
            var filledRegionTypes = BrareRio.Revit.Common.collectElementTypes<FilledRegionType>(m_revitDocument);
            var textTypes = BrareRio.Revit.Common.collectElementTypes<TextNoteType>(m_revitDocument);
            if(filledRegionTypes.Any()) {
                //add filled circle region
                Arc a1 = Arc.Create(pt, s_pointMarkRad, 0, Math.PI, XYZ.BasisX, XYZ.BasisY);
                Arc a2 = Arc.Create(pt, s_pointMarkRad, Math.PI, 2 * Math.PI, XYZ.BasisX, XYZ.BasisY);
                CurveLoop curveLoop = new CurveLoop();
                curveLoop.Append(a1);
                curveLoop.Append(a2);
                var l = new List<CurveLoop>() { curveLoop };
                var rRegion = FilledRegion.Create(m_revitDocument, filledRegionTypes.First().Id, view.Id, l);
            } else {
                //add a simple open arc
                var rArc = Arc.Create(pt, s_pointMarkRad, 0, 0.5 * Math.PI, XYZ.BasisX, XYZ.BasisY);
                rArc.MakeUnbound();
                m_revitDocument.Create.NewDetailCurve(view, rArc);
            }
            //add text
            if(textTypes.Any()) {
                var options = new TextNoteOptions {
                    HorizontalAlignment = HorizontalTextAlignment.Center,
                    VerticalAlignment = VerticalTextAlignment.Middle,
                    TypeId = textTypes.First().Id
                };
                var rText = TextNote.Create(m_revitDocument, view.Id, pt, name, options);

            }
        }

        /// <summary>
        /// Draws the undeformed section mirrored and places one annotation per node whose index is
        /// an active point Id. Returns false only for missing nodes. A missing annotation family
        /// still returns true, with the curves drawn but no points.
        /// </summary>
        private bool createInView(View view, ElevationSection geo, int id0 = 0) {
            // The reflection plane has normal X and passes through the origin, so x is negated.
            // For example, a node at (1.5, 2, 0) is drawn at (-1.5, 2, 0). Curves and nodes get
            // the same reflection, so the marks stay on the outline.
            var rRefl = Transform.CreateReflection(Plane.CreateByNormalAndOrigin(XYZ.BasisX,XYZ.Zero));
            foreach(var cv in geo.getOriginalCurves()) {
                m_revitDocument.Create.NewDetailCurve(view, cv.CreateTransformed(rRefl));
            }
            //define symbol instances
            var rPts = geo.getOriginalNodes().Select(nd => rRefl.OfPoint(nd)).ToList();
            if(rPts == null) {
                Application.Instance.logWarning("ShopDrawingEngine: Cannot define section nodes");
                return false;
            }
            if(ElevationPointAnnotation == null) {
                Application.Instance.logWarning("ShopDrawingEngine: Cannot get annotation family for elevation points");
                return true;
            }
            var symbol = ElevationPointAnnotation.getFamilySymbol(true);
            for(var i = 0; i < rPts.Count; i++) {
                XYZ vPt = rPts[i];
                CrossSectionPoint pt;
                if(m_pointMapping.TryGetValue(i, out pt)) {
                    // The instance is created at the origin and then moved. If creation fails, or
                    // the move fails (that instance is deleted first so no stray symbol stays at
                    // the origin), the point falls back to a drawn mark with text.
                    FamilyInstance symbolIst = m_revitDocument.Create.NewFamilyInstance(XYZ.Zero, symbol, view);
                    if(symbolIst == null) {
                        Application.Instance.logWarning($"ShopDrawingEngine: Cannot create detail item for family {symbol.Name}.");
                        createPointInViewAsText(view, vPt, pt.Name);
                    } else if(!symbolIst.Location.Move(vPt)) {
                        m_revitDocument.Delete(symbolIst.Id);
                        Application.Instance.logWarning($"ShopDrawingEngine: Cannot set location for symbol {symbol.Name}.");
                        createPointInViewAsText(view, vPt, pt.Name);
                    } else {
                        // The symbol shows the point name through the ElevationPoints_Name
                        // parameter.
                        ShopDrawingParameters.SetParameter(symbolIst, ShopDrawingParameterNames.ElevationPoints_Name, pt.Name);
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// Returns false when the base engine is not initialized. Components whose profile family
        /// cannot be opened are skipped. The family document is always closed without saving, even
        /// on an exception.
        /// </summary>
        public override bool processSectionData() {
            if(!m_initialized) {
                return false;
            }
            initializeVariables(m_components);
            foreach (var cmp in m_components) {
                Document? rDoc = null;
                try {
                    var rFMngr = new BrareRio.DBUtils.FamilyDocumentManager();
                    rDoc = rFMngr.editFamily(cmp.Component.Instance.Document, cmp.Component.Profile.Family);

                    if (rDoc == null)
                        continue;
                    // Curves are sorted by element id, so the node order, and thus the indices
                    // matched against m_pointMapping, is the same for every placement and for the
                    // re-collection below.
                    var lCurves = InfraExtension.collectAssociateCurves(rDoc).Select(it => new { id = it.Id, e = it }).OrderBy(cv => cv.id).ToList();
                    //loop over the linked components
                    foreach (var pl in getRelatetPlacements(cmp)) {
                        var baseSys = getPlacementReferenceSystem(pl);
                        var sys = baseSys.Item1;
                        var sysPlReference = baseSys.Item2;
                        // The placement's own reference system wins over the base system when
                        // present.
                        var sysRef = sysPlReference == null ? sys : sysPlReference;
                        if(sysRef != null) {
                            // The transaction is always rolled back below, so parameter changes
                            // never stay in the family and each placement starts from the same
                            // state.
                            using var rCTrans = new InfraFamilyCreationTransaction(rDoc, "SetParameterValues");
                            rCTrans.Start();
                            // Captured only from the first placement that has curves. The family
                            // type is switched to the profile's type first, and the capture
                            // happens before setParameterValuesInFamily, so the section shows the
                            // type's own values.
                            if(m_undeformedSection == null
                           && lCurves.Any()) {
                                if(rDoc.FamilyManager.CurrentType != null
                                && rDoc.FamilyManager.CurrentType.Name != cmp.Component.Profile.Name) {
                                    var typ = InfraExtension.getFamilyType(rDoc.FamilyManager, cmp.Component.Profile);
                                    if(typ != null) {
                                        rDoc.FamilyManager.CurrentType = typ;
                                    }
                                }
                                m_undeformedSection = InfraExtension.defineSectionFromProfile(lCurves.Select(cv => cv.e.GeometryCurve.Clone()).ToList());
                            }
                            // The base system is passed only when a separate placement reference
                            // exists. Otherwise null is passed.
                            setParameterValuesInFamily(rDoc, cmp.Component.Profile, pl.station, sysPlReference != null ? sys : null, cmp);
                            // Changing parameters can invalidate the curve elements, so they are
                            // collected again in the same id order.
                            if(lCurves.Any(cv => !cv.e.IsValidObject))
                                lCurves = InfraExtension.collectAssociateCurves(rDoc).Select(it => new { id = it.Id, e = it }).OrderBy(cv => cv.id).ToList();
                            // Unlike the undeformed section, this one is placed in sysRef and
                            // tagged with the placement's station and id. A null result adds no
                            // table row.
                            var section = InfraExtension.defineSectionFromProfile(lCurves.Select(cv => cv.e.GeometryCurve.Clone()).ToList(), sysRef, pl.station, pl.id);
                            if(section != null)
                                m_sections.Add(section);
                            rCTrans.RollBack();                                
                        }
                    }
                } finally {
                    // close the related component in project after getting the data
                    if (rDoc != null) rDoc.Close(false);
                }
            }

            return true;
        }


        /// <summary>
        /// Returns null unless the loops use every input curve. For example, 5 curves grouped into
        /// loops of 3 and 1 give a sum of 4, not 5, so it returns null. Each loop becomes an
        /// AxisSection in the XY2YZ base system at position 0.
        /// </summary>
        private List<BrareRio.Analysis.AxisSection>? defineSectionLoops(List<Curve> curves) {
            var lLoopsCurves = BrareRio.Revit.Geometry.GeomFunc.defineCurveLoops(curves);
            if(lLoopsCurves == null || lLoopsCurves.Sum(lp => lp.Count) != curves.Count) {
                Application.Instance.logWarning("ShopDrawingEngine: Cannot define section loops");
                return null;
            }
            var baseSystem = BrareRio.Revit.Infra.InfraCurveFactory.XY2YZ();
            var lSections = lLoopsCurves
                .Select(lp => AxisSection.CreateSection(Revit.Geometry.PolyCurve.create(lp), baseSystem, 0)).ToList();

            if(!lSections.Any())
                return null;
            return lSections;
        }
        /// <summary>
        /// Compares the GUID's string form exactly. Guid.ToString gives lowercase hyphenated text,
        /// so an uppercase guid argument never matches.
        /// </summary>
        private static bool IsSharedParameterSchedulableField(Document document, ElementId parameterId, string guid) {
            var field = document.GetElement(parameterId) as SharedParameterElement;
            return field?.GuidValue.ToString() == guid;
        }

        /// <summary>
        /// The profile's curve count sets how many parameter slots the elevation table checks. It
        /// is 0 before a section exists.
        /// </summary>
        public int getNumberOfrequiredParameters() {
            if (m_undeformedSection == null)
                return 0;
            return m_undeformedSection.Curves.Count;
        }
        public ElementId? createElevationPointsTable() {
            if (Component == null || m_undeformedSection == null)
                return null;
            if (!m_createElevationsTable)
                return ElementId.InvalidElementId;

            // Schedules are created on a fixed category, and each section later adds a key row to
            // them.
            var schedule = InfraExtension.createKeySchedule(m_revitDocument, s_elevationScheduleCategory, InfraResources.Instance.Provider.GetString("SIX_ELEVATION_POINTS_VIEW_PREFIX") + Component.Component.Instance.Name);
            if (schedule == null) {
                return null;
            }
            schedule.KeyScheduleParameterName = s_elevationScheduleParameter;
            // Field 0 is the key column, given the station parameter name as its heading.
            schedule.Definition.GetField(0).ColumnHeading = s_elevationScheduleParameter;
            var valParameter = getNumberOfrequiredParameters();
            var fields = createTableParameters(schedule, valParameter, false, m_IncludeAxisElevation);
            // The axis key also counts toward fields.Count. Active Ids at or beyond the curve
            // count never get a field. For example, with 4 curves and active Ids {0, 2, 5}, only 0
            // and 2 are added, so 2 < 3 and the table is rejected.
            if(fields == null || fields.Count < m_pointMapping.Count || (m_IncludeAxisElevation && !fields.ContainsKey(s_Elevation_Axis_Key))) {
                Application.Instance.logError("ShopDrawingEngine: cannot create schedule parameters");
                return null;
            }
            // One key row per section, in the order processSectionData produced them.
            foreach (var geo in m_sections) {
                createInTable(schedule, geo, fields);
            }
            return schedule.Id;
        }
        /// <summary>
        /// Maps keys to (parameter element id, schedulable field, parameter element, added schedule
        /// field). Columns are added in this order: point id, axis, then indices. Elevation tables
        /// take only indices that are active point Ids, while lateral tables take every index below
        /// nParameters. Missing indices are logged and skipped, not fatal.
        /// </summary>
        private Dictionary<int, Tuple<ElementId, SchedulableField, ParameterElement, ScheduleField>>? createTableParameters(ViewSchedule view, int nParameters, bool isLateralOffset = false, bool axisElevation = false) {
            var paramDict = createElevationParameters(nParameters, view, isLateralOffset, axisElevation, out var pontIdParam, out var axisParam);
            if (paramDict == null)
                return null;

            // Pairs each schedulable field with its ParameterElement id. Fields with no such
            // element, such as built-in ones, are dropped.
            var lSchFields =
                (from it in view.Definition.GetSchedulableFields()
                    select new { doc = m_revitDocument.getElement(it.ParameterId), it }
                    into it
                    where it.doc is ParameterElement
                    select new { it.it, id = (it.doc as ParameterElement)!.Id }).ToList();
            Dictionary<int, Tuple<ElementId, SchedulableField, ParameterElement, ScheduleField>> retVal = new Dictionary<int, Tuple<ElementId, SchedulableField, ParameterElement, ScheduleField>>();
            if (isLateralOffset && pontIdParam != null) {
                var fld = lSchFields.FirstOrDefault(it=>it.id == pontIdParam.Id);
                if(fld != null) {
                    var rSch = view.Definition.AddField(fld.it);
                    rSch.ColumnHeading = InfraResources.Instance.Provider.GetString("SIX_LATERAL_OFFSET_TABLE_POINT");
                    retVal[s_LateralOffset_PointId_Key] = Tuple.Create<ElementId, SchedulableField, ParameterElement, ScheduleField>(fld.id, fld.it, pontIdParam, rSch);
                }
            }
            if(axisElevation && axisParam != null) {
                var fld = lSchFields.FirstOrDefault(it => it.id == axisParam.Id);
                if (fld != null) {
                    var rSch = view.Definition.AddField(fld.it);
                    rSch.ColumnHeading = InfraResources.Instance.Provider.GetString("SIX_ELEVATION_POINTS_AXIS");
                    retVal[s_Elevation_Axis_Key] = Tuple.Create<ElementId, SchedulableField, ParameterElement, ScheduleField>(fld.id, fld.it, axisParam, rSch);
                }
            }
            for (int i = 0; i < nParameters; i++) {
                ParameterElement? p;
                CrossSectionPoint? pt = null;
                if (isLateralOffset || m_pointMapping.TryGetValue(i, out pt)) {
                    if (!paramDict.TryGetValue(i, out p)) {
                        Application.Instance.logError($"ShopDrawingEngine: target parameter Element not found. BrareRio_Elevation_{i}");
                        continue;
                    }
                    var fld = lSchFields.FirstOrDefault(it => it.id == p.Id);
                    if (fld == null) {
                        Application.Instance.logError($"ShopDrawingEngine: target parameter not found. BrareRio_Elevation_{i}");
                        continue;
                    }
                    var rSch = view.Definition.AddField(fld.it);
                    // Elevation columns are headed with point names. pt stays null for lateral
                    // tables, whose headings createLateralOffsetTable sets afterwards.
                    if(pt != null) {
                        rSch.ColumnHeading = pt.Name;
                    }
                    retVal[i] = Tuple.Create<ElementId, SchedulableField, ParameterElement, ScheduleField>(fld.id, fld.it, p, rSch);
                }
            }
            return retVal;
        }
        /// <summary>
        /// Finds the BrareRio_Elevation_&lt;n&gt; parameters already schedulable in the view. Any
        /// needed index, point id or axis parameter that is missing is copied in from the project
        /// standards document, which is opened from file and always closed without saving.
        /// </summary>
        private Dictionary<int, ParameterElement>? createElevationParameters(int nParams, ViewSchedule view, bool isLateralOffset, bool withAxisElevation, out ParameterElement? pointId, out ParameterElement? axisElevationId) {
            Dictionary<int, ParameterElement> retVal = new Dictionary<int, ParameterElement>();
            var lTableParams =
                (from fl in view.Definition.GetSchedulableFields() 
                      select m_revitDocument.getElement(fl.ParameterId)
                     into it
                     where it != null 
                           && it is ParameterElement 
                      select (ParameterElement)it).ToList();
            // Names are matched by removing the prefix and parsing the rest, so only names of the
            // form BrareRio_Elevation_<integer> count. Point_Id and Axis fail to parse and are
            // left out.
            var lInds = (from pr in lTableParams
                         let w = pr.Name.Replace(s_elevationParameterPrefix, "")
                         where int.TryParse(w, out int n)
                         select new { id = System.Convert.ToInt32(w), e = pr }).Where(it => it != null).OrderBy(it => it.id).ToList();
            
            //the required first
            List<int> w1 = new List<int>();
            // Existing parameters fill retVal. Missing indices go to w1 to be transferred.
            for (int i = 0; i < nParams; i++) {
                if(isLateralOffset || m_pointMapping.ContainsKey(i)) {
                    var q = lInds.FirstOrDefault(it => it.id == i);
                    if (q != null) {
                        retVal[q.id] = q.e;
                    } else {
                        w1.Add(i);
                    }
                }
            }
            pointId = null;
            if (isLateralOffset) {
                pointId = lTableParams.FirstOrDefault(p => p.Name == "BrareRio_Elevation_Point_Id");
            }
            axisElevationId = null;
            if (withAxisElevation) {
                axisElevationId = lTableParams.FirstOrDefault(p => p.Name == "BrareRio_Elevation_Axis");
            }
            // Nothing is missing, so the standards document is never opened.
            if (!w1.Any()
              && (isLateralOffset ? pointId != null : true)
              && ( withAxisElevation? axisElevationId != null : true))
                return retVal; //all parameters are there

            var fName = InfraExtension.getProjectStandardsName();
            if (string.IsNullOrEmpty(fName)) {
                Application.Instance.logError("Cannot find Project Standards project.");
                return null;
            }
            var rDoc = m_UIDocument.Application.Application.OpenDocumentFile(fName);
            List<ElementId>? lIds = null;
            if (rDoc == null) {
                Application.Instance.logError("Cannot open Project Standards project.");
                return null;
            }
            try {
                //case of detail view (only range of nParamters is required)
                lIds = InfraExtension.transferElevationParameters(rDoc, m_revitDocument, w1.Select(it => it.ToString()).ToList());

                // Elevation tables need every missing index transferred, or the whole result is
                // null. Lateral tables accept a partial result, and createLateralOffsetTable
                // rejects it later if slots 0 to 3 or the point id are absent.
                if (!isLateralOffset) {
                    if (lIds == null || lIds.Count != w1.Count)
                        return null;
                }
                if (isLateralOffset && pointId == null) {
                    var parId = InfraExtension.transferElevationPointIdParameter(rDoc, m_revitDocument);
                    if (parId != null) {
                        pointId = m_revitDocument.getElement<ParameterElement>(parId);
                    }
                }
                if(withAxisElevation && axisElevationId == null) {
                    var parId = InfraExtension.transferElevationAxisParameter(rDoc, m_revitDocument);
                    if (parId != null) {
                        axisElevationId = m_revitDocument.getElement<ParameterElement>(parId);
                    }
                }
            } finally {
                rDoc.Close(false);
            }
            // Reached with null only in the lateral case, which returns the parameters found
            // before the transfer.
            if (lIds == null)
                return retVal;
            foreach (var parId in lIds) {
                var par = m_revitDocument.getElement<ParameterElement>(parId);
                if (par == null)
                    return null;
                // The index comes back from the transferred parameter's name. For example,
                // BrareRio_Elevation_7 gives 7. One unreadable element or name discards the whole
                // result.
                var w = par.Name.Replace(s_elevationParameterPrefix, "");
                int ind;
                if (!int.TryParse(w, out ind)) {
                    return null;
                }
                retVal[ind] = par;
            }                
            return retVal;
        }

        private void createElevationParameterFile(int nParameters) {
            string filePath = "D:\\repo\\bim_data_2019\\common\\shared_parameter\\guids.txt";
            using StreamWriter file = new StreamWriter(filePath);
            List<string> guids = new List<string>();
            for (int j = 0; j < 100; j++) {
                var guid = Guid.NewGuid();
                file.WriteLine(guid.ToString());
                guids.Add(guid.ToString());
            }
            file.WriteLine("");
            for (int j = 0; j < 100; j++) {
                file.WriteLine($"PARAM\t{guids[j]}\tBrareRio_Elevation_{j}\tLENGTH\t\t1\t1\t\t1");
            }
            file.WriteLine("");
            for (int j = 0; j < 100; j++) {
                file.WriteLine($"s_parameter2GuidMap[Parameter.BrareRio_Elevation_{j}]                   = new Guid(\"{guids[j]}\");");
            }
            file.WriteLine("");
            for (int j = 0; j < 100; j++) {
                file.WriteLine($"BrareRio_Elevation_{j},");
            }
            file.Close();
            return;
        }
        //gets from schedule element and not directly from view elements
        private bool createInTable(ViewSchedule view, ElevationSection geo, Dictionary<int, Tuple<ElementId, SchedulableField, ParameterElement, ScheduleField>> fields) {
            var lNds = geo.getNodes();
            var table = view.GetTableData();
            var body = table.GetSectionData(SectionType.Body);
            body.InsertRow(body.LastRowNumber);
            var lEls = BrareRio.Revit.Common.collectKeyScheduleElements(view);
            var rEl = lEls.OrderBy(e => e.Id.IntegerValue).LastOrDefault();
            if(rEl == null) {
                Application.Instance.logError($"Cannot get ViewSchedule Row Elements. {view.Id.IntegerValue}");
                return false;
            }
            var stationPar = rEl.get_Parameter(unchecked((BuiltInParameter)(-1007850)));
            if(stationPar != null) {
                // A null station label is written as an empty string.
                stationPar.Set(getStationLabel(m_axisSupplement.StationingBeginning, geo.Station) ?? "");
            }
            if(m_IncludeAxisElevation && fields.TryGetValue(s_Elevation_Axis_Key, out var axis)) {
                var rPar = rEl.get_Parameter(axis.Item3.GetDefinition());
                if(rPar != null && !rPar.IsReadOnly) {
                    var mPt = ToCurrentCoordinates(geo.Origin);
                    rPar.Set(mPt.Z);
                }
            }
            // Node index i maps to field key i. Nodes without a column, and read-only or missing
            // parameters, are skipped silently.
            for (var i = 0; i < lNds.Count; i++) {
                if (fields.TryGetValue(i, out var field)) {
                    var par = rEl.get_Parameter(field.Item3.GetDefinition());
                    if (par != null && !par.IsReadOnly) {
                        var pt = ToCurrentCoordinates(lNds[i]);
                        par.Set(pt.Z);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Results are cached per type, including Identity for unlisted types. For project and
        /// shared coordinates, only the origin is divided by FT_2_M_FAC, and the basis vectors are
        /// left as returned.
        /// </summary>
        private Transform? GetCoordinateSystem(CoordinateSystemType csys) {
            Transform? coor;
            if(m_csystems.TryGetValue(csys, out coor))
                return coor;
            switch (csys) {
            case CoordinateSystemType.PROJECT:
                coor = m_revitDocument.getProjectCoordinatesTransformation();
                coor.Origin = coor.Origin / Utils.Units.FT_2_M_FAC;
                break;
            case CoordinateSystemType.SHARED:
                coor = m_revitDocument.getSharedCoordinatesTransformation();
                coor.Origin = coor.Origin / Utils.Units.FT_2_M_FAC;
                break;
            default:
                coor = Transform.Identity;
                break;
            }
            m_csystems[csys] = coor;
            return coor;
        }

        /// <summary>
        /// CURRENT skips the transform lookup and returns the point unchanged.
        /// </summary>
        private XYZ ToCurrentCoordinates(XYZ point) {
            if (m_coordinateSystem == CoordinateSystemType.CURRENT) return point;

            var csys = GetCoordinateSystem(m_coordinateSystem);
            return csys.OfPoint(point);
        }

        /// <summary>
        /// Inverse of ToCurrentCoordinates, using the same cached transform.
        /// </summary>
        private XYZ FromCurrentCoordinates(XYZ point) {
            if (m_coordinateSystem == CoordinateSystemType.CURRENT) return point;

            var csys = GetCoordinateSystem(m_coordinateSystem);
            return csys.Inverse.OfPoint(point);
        }

        /// <summary>
        /// Same return rules as the other create methods. It needs four indexed parameters plus the
        /// point id parameter, and does not check the section's curve count.
        /// </summary>
        public ElementId? createLateralOffsetTable() {
            //create the schedule
            if (Component == null || m_undeformedSection == null)
                return null;
            if (!m_createOffsetTable)
                return ElementId.InvalidElementId;
            var schedule = InfraExtension.createKeySchedule(m_revitDocument, s_elevationScheduleCategory, InfraResources.Instance.Provider.GetString("SIX_LATERAL_OFFSET_VIEW_PREFIX") + Component.Component.Instance.Name);
            if (schedule == null) {
                return null;
            }
            schedule.KeyScheduleParameterName = s_elevationScheduleParameter;
            schedule.Definition.GetField(0).ColumnHeading = s_elevationScheduleParameter;
            var valParameter = s_requiredParametersLateralOffset;
            var fields = createTableParameters(schedule, valParameter, true, false);
            // Rejects the table unless the point id key and each of keys 0 to 3 are present.
            if(fields == null || fields.Count <  s_requiredParametersLateralOffset || !fields.ContainsKey(s_LateralOffset_PointId_Key) || !Enumerable.Range(0, s_requiredParametersLateralOffset).All(fields.ContainsKey)) {
                Application.Instance.logError("ShopDrawingEngine: cannot create schedule parameters");
                return null;
            }
            // Keys 0 to 3 are present here because the key checks above passed for a
            // four-parameter request.
            for(var i=0; i< s_requiredParametersLateralOffset; i++) {
                fields[i].Item4.ColumnHeading = s_lateralOffset_parameters[i];
            }
            foreach (var geo in m_sections) {
                createLateralOffsetInTable(schedule, geo, fields);
            }
            return schedule.Id;
        }
        /// <summary>
        /// Writes one row per active point per section, with point name, X, Y and Z in output
        /// coordinates and a signed lateral offset. Each value is written only if every earlier one
        /// succeeded, so a missing or read-only parameter leaves the rest of that row empty.
        /// </summary>
        private bool createLateralOffsetInTable(ViewSchedule view, ElevationSection geo, Dictionary<int, Tuple<ElementId, SchedulableField, ParameterElement, ScheduleField>> fields) {
            var lNds = geo.getNodes();
            var table = view.GetTableData();
            var body = table.GetSectionData(SectionType.Body);
            for (var i = 0; i < lNds.Count; i++) {
                CrossSectionPoint pt;
                if (m_pointMapping.TryGetValue(i, out pt)) {
                    var crdPoint = ToCurrentCoordinates(lNds[i]);
                    // A row is inserted only for active points. The newest key element, taken by
                    // highest id, is assumed to be the row just inserted.
                    body.InsertRow(body.LastRowNumber);
                    var lEls = BrareRio.Revit.Common.collectKeyScheduleElements(view);
                    var rEl = lEls.OrderBy(e => e.Id.IntegerValue).LastOrDefault();
                    if (rEl == null) {
                        Application.Instance.logError($"Cannot get ViewSchedule Row Elements. {view.Id.IntegerValue}");
                        return false;
                    }
                    var stationPar = rEl.get_Parameter(unchecked((BuiltInParameter)(-1007850)));
                    if (stationPar != null) {
                      stationPar.Set(getStationLabel(m_axisSupplement.StationingBeginning, geo.Station) ?? "");
                    }
                    var par = rEl.get_Parameter(fields[s_LateralOffset_PointId_Key].Item3.GetDefinition());
                    if (par != null && !par.IsReadOnly) {
                        par.Set(pt.Name);
                        //x
                        par = rEl.get_Parameter(fields[0].Item3.GetDefinition());
                        if (par != null && !par.IsReadOnly) {
                            par.Set(crdPoint.X);
                            //y
                            par = rEl.get_Parameter(fields[1].Item3.GetDefinition());
                            if (par != null && !par.IsReadOnly) {
                                par.Set(crdPoint.Y);
                                //z
                                par = rEl.get_Parameter(fields[2].Item3.GetDefinition());
                                if (par != null && !par.IsReadOnly) {
                                    par.Set(crdPoint.Z);
                                    //lateral
                                    par = rEl.get_Parameter(fields[3].Item3.GetDefinition());
                                    if (par != null && !par.IsReadOnly) {
                                        var origin = ToCurrentCoordinates(geo.Origin);
                                        var w = new XYZ(origin.X, origin.Y, 0.0);
                                        var w1 = new XYZ(crdPoint.X, crdPoint.Y, 0.0);
                                        // The sign comes from the node's direction relative to the
                                        // section origin in internal coordinates, compared with
                                        // the section's BasisY. The distance is horizontal and
                                        // measured in output coordinates. For example, origin (10,
                                        // 5, 2) and point (13, 9, 1) give 5, stored as -5 when
                                        // GeomFunc.hasSameSense reports no agreement.
                                        var sgnVec = (lNds[i] - geo.Origin).Normalize();
                                        var dir = BrareRio.Revit.Geometry.GeomFunc.hasSameSense(sgnVec, geo.Xform.BasisY) ? 1 : -1;
                                        par.Set(dir * w.DistanceTo(w1));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }
    }
}
