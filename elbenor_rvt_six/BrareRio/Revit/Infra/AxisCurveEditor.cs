/*
 * Turns an axis stored as a DirectShape into an editable curve in a family document, then writes
 * the edited curve back to the axis. The constructor reads the axis data from the shape and
 * registers this editor type in the shared base-class list. collectGeometry gathers the axis
 * interpolation points and the solids of project elements near the axis into a CurveMap.
 * createModelInFamilyDocument turns that map into free-form solids and a reference-point curve,
 * and records which family curve belongs to which axis. The static update follows that record
 * back, rebuilds each axis from its family curve, rescales its stations and redraws the shape.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using BrareRio.DBUtils;
using static BrareRio.ExternalCommandBase;
using BrareRio.Geometry;
using BrareRio.Revit;
using BrareRio.Revit.Geometry;
using brarerio.model.bridge;
using Polgon3d = System.Collections.Generic.List<BrareRio.Geometry.Point3d>;
using PolGon2d = System.Collections.Generic.List<BrareRio.Geometry.Point2d>;

namespace BrareRio.Revit.Infra
{
    class AxisCurveEditor : GeometryEditor
    {
        /// <summary>
        /// Carries collected data to createModelInFamilyDocument. Points pairs each position with
        /// the vector that orients its reference point. Host maps an element's integer id to its
        /// solids. Element is the axis shape.
        /// </summary>
        private class CurveMap : IMapGeometry
        {
            public List<Tuple<XYZ, XYZ>> Points;
            public Dictionary<int, List<Solid>> Host;
            public DirectShape Element;
        }

        /// <summary>
        /// Marks editor documents. isAxisCurveEditor looks for this text in a document path, and
        /// getEditorSufix returns it.
        /// </summary>
        private static readonly string s_editor_sufix = "_AXIS_CURVE_EDITOR";
        private static readonly string s_ediotr_id = "BrareRio_AXIS_CURVE_EDITOR";
        
        private DirectShape m_axisElement;
        private Axis m_axis;
        private Curve3d m_axisGeometry;
        
        /// <summary>
        /// Axis data is read from the shape's stored data and then located using the shape. The
        /// EditorType built here ties the data key and data type to this class.
        /// </summary>
        public AxisCurveEditor(Autodesk.Revit.ApplicationServices.Application app, DirectShape ax, Axis axis = null) : 
            base(app, ax.Document)
        {
            m_axisElement = ax;
            if(m_axis == null)
            {
                m_axis = AxisModeler.readAxisData(ax);
                AxisModeler.setLocation(m_axis, ax);
            }

            EditorType tp = new EditorType
            {
                DataKey = AxisCurveEditorData.Sof_Key,
                EditorSufix = s_editor_sufix,
                Id = s_ediotr_id,
                DataType = typeof(AxisCurveEditorData),
                EditorClass = typeof(AxisCurveEditor)
            };
            s_geoEditors.Add(tp);
        }

        /// <summary>
        /// Built on first access from the axis definition and cached. It stays null while there is
        /// no axis, and callers test for that.
        /// </summary>
        private Curve3d AxisGeometry
        {
            get
            {
                if (m_axis == null)
                    return null;
                if (m_axisGeometry == null)
                    m_axisGeometry = InfraCurveFactory.computeSofGeoCurve(m_axis.geometry);
                return m_axisGeometry;
            }
        }

        protected override string getEditorSufix()
        {
            return s_editor_sufix;
        }

        protected override bool getVisibilityOptions()
        {
            return true;
        }
     

        public override void update(Document rvtDoc, Document fDoc, GeometryEditorData data)
        {
            // Data of any other editor type is ignored.
            if (!(data is AxisCurveEditorData))
                return;
            update(rvtDoc, fDoc, data as AxisCurveEditorData);
        }

        /// <summary>
        /// Returns null if the axis has no geometry, the curve conversion fails, or no
        /// interpolation points come back. A null result means nothing is built in the family.
        /// </summary>
        protected override IMapGeometry collectGeometry()
        {
            Dictionary<int, List<Solid>> solids = getRelatedGeometry();
            if (solids == null)
                return null;
            
            IGeoCurve geo = InfraCurveFactory.toGeoCurve(AxisGeometry, true, 0.0001, 0.0005);
            if (geo == null)
                return null;
            List<Tuple<double, XYZ, XYZ>> pts = CurveFactory.defineInterpolationPoints(geo);
            if (pts == null)
                return null;
            
            // The first tuple item, a parameter, is dropped. Only the position and the orientation
            // vector are kept.
            List<Tuple<XYZ, XYZ>> pointOrientations = pts.Select(it => Tuple.Create(it.Item2, it.Item3)).ToList();
            CurveMap m = new CurveMap
            {
                Element = m_axisElement,
                Points = pointOrientations,
                Host = solids
            };
            return m;
        }

        /// <summary>
        /// Finds candidate elements with a bounding box around the axis polyline, not an exact
        /// intersection test. Elements whose solid list is null or empty are left out, so the
        /// result can be empty but is never null once the axis exists.
        /// </summary>
        private Dictionary<int, List<Solid>> getRelatedGeometry()
        {
            if (AxisGeometry == null)
                return null;
            List<XYZ> pointList = AxisGeometry.getPolygonalApproximation().Select(pt => pt.ToXYZ()).ToList();
            BoundingBoxXYZ bb = GeomFunc.getOrientedBoundingBox(pointList, Transform.Identity);
            List<ElementId> elements = GeomFunc.findIntersecElements(m_revitDocument, bb);
            Dictionary<int, List<Solid>> solids = new Dictionary<int, List<Solid>>();
            foreach (ElementId eid in elements)
            {
                var list = getSolidGeometry(eid);
                if(list == null)
                    continue;
                if(list.Any())
                    solids[eid.IntegerValue] = list;
                
            }
            return solids;
        }

        protected override List<Solid> getSolidGeometry(ElementId id)
        {
            var e = DocumentHelper.getElement(m_revitDocument, id);
            if (e == null)
                return null;
            return getSolidGeometry(e);
        }

        /// <summary>
        /// Collects the SourceId tags of free-form elements already in the family.
        /// createModelInFamilyDocument uses them so a host element's solids are not imported twice.
        /// </summary>
        private static HashSet<int> getExistingGeometryIds(Document fDoc)
        {
            HashSet<int> ids = new HashSet<int>();
            
            var freeForms = fDoc.collectElements<FreeFormElement>();
            foreach (var ff in freeForms)
            {
                GeometryIdentifier id;
                InfraElementDictionaryAccess da = new InfraElementDictionaryAccess(ff);
                da.deserializeFromDictionary(GeometryIdentifier.Sof_Key, out id);
                if(id != null)
                    ids.Add(id.SourceId);
            }
            return ids;
        }
        
        /// <summary>
        /// Loads the editor data saved in the family, or starts new data holding both document
        /// hashes. All creation happens in one transaction. The data is saved even when curve
        /// creation fails, but then it has no entry for this axis.
        /// </summary>
        protected override GeometryEditorData createModelInFamilyDocument(Document fDoc, IMapGeometry map)
        {
            if (!(map is CurveMap))
                return null;
            var cm = map as CurveMap;
            ProjectDictionaryAccess da = new ProjectDictionaryAccess(fDoc);
            da.deserializeFromDictionary(AxisCurveEditorData.Sof_Key, out AxisCurveEditorData d);
            if (d == null)
                d = new AxisCurveEditorData
                {
                    CurveMap = new Dictionary<string, string>(),
                    ModelDocumentHash = cm.Element.Document.GetHashCode(),
                    EditorDocumentHash = fDoc.GetHashCode()
                };

            // A curve already exists for this axis, so the call creates nothing and returns null.
            if (d.CurveMap.ContainsKey(cm.Element.UniqueId))
                return null;
            
            HashSet<int> idSet = getExistingGeometryIds(fDoc);
            using (InfraImportTransaction tr = new InfraImportTransaction(fDoc, "CreateFreeFormAsFamily"))
            {
                tr.Start();
                foreach (var pair in cm.Host)
                {
                    // The whole host element is skipped once any of its solids is present. Its
                    // remaining solids are not added.
                    if(idSet.Contains(pair.Key))
                        continue;
                    for (int i = 0; i < pair.Value.Count; i++)
                    {
                        var s = pair.Value[i];
                        var ff = FreeFormElement.Create(fDoc, s);
                        if (ff != null)
                        {
                            // Tags the free form with the host element id and its index in that
                            // element's solid list, for example SourceId 512 with Id 0 and Id 1
                            // for two solids.
                            GeometryIdentifier id = new GeometryIdentifier
                            {
                                SourceId = pair.Key,
                                Id = i
                            };
                            InfraElementDictionaryAccess da1 = new InfraElementDictionaryAccess(ff);
                            da1.serializeToDictionary(GeometryIdentifier.Sof_Key, id);
                        }
                    }
                }

                ReferencePointArray points = new ReferencePointArray();
                foreach (var p in cm.Points)
                {
                    var rp = fDoc.FamilyCreate.NewReferencePoint(p.Item1);
                    
                    if (rp != null)
                    {
                        // Builds a basis from the orientation vector and moves its origin to the
                        // point. This makes each reference point's coordinate system follow the
                        // axis.
                        var ortho = GeomFunc.createOrthoNormalAxisBasis(p.Item2);
                        ortho.Origin = p.Item1;
                        rp.ShowNormalReferencePlaneOnly = false;
                        rp.CoordinatePlaneVisibility = CoordinatePlaneVisibility.WhenSelected;
                        rp.SetCoordinateSystem(ortho);
                        points.Append(rp);
                    }
                }

                // The curve passes through the reference points in the order they were appended,
                // which is the order of the interpolation points.
                var curve = fDoc.FamilyCreate.NewCurveByPoints(points);
                if (curve != null)
                {
                    // This entry links the axis shape's UniqueId to the curve's UniqueId. update
                    // uses it to find the pair again.
                    d.CurveMap[cm.Element.UniqueId] = curve.UniqueId;    
                }

                da.serializeToDictionary(AxisCurveEditorData.Sof_Key, d);
                
                tr.Commit();
            }
                
            return d;
        }

        /// <summary>
        /// Entries whose shape, axis data or family curve cannot be found are skipped. The others
        /// are rewritten inside one project transaction.
        /// </summary>
        private static void update(Document rvtDoc, Document fDoc, AxisCurveEditorData data)
        {
            using (InfraImportTransaction tr = new InfraImportTransaction(rvtDoc, "EditisAxisCurve"))
            {
                tr.Start();
                foreach (var dataPair in data.CurveMap)
                {
                    var ds = DocumentHelper.getElement<DirectShape>(rvtDoc, dataPair.Key);
                    if(ds == null)
                        continue;
                    var axis = AxisModeler.readAxisData(ds);
                    if(axis == null)
                        continue;
                    CurveByPoints curve = DocumentHelper.getElement<CurveByPoints>(fDoc, dataPair.Value);
                    if(curve == null)
                        continue;
                    
                    IGeoCurve cg = RvtCurve.create(curve.GeometryCurve.Clone());
                    // When the first placement faces forward, or there are no placements, stations
                    // are spread uniformly along the curve. Any other orientation measures them
                    // along the horizontal projection.
                    ParametrizationMode pm = (axis.placements.FirstOrDefault()?.default_orientation ?? PlacementOrientation.forward) == PlacementOrientation.forward
                        ? ParametrizationMode.UniformDistribution
                        : ParametrizationMode.HorizontalProjection;
                    Curve3d newGeo = InfraCurveFactory.CreateAsGeoCurve(cg, pm);
                    var oldGeo = InfraCurveFactory.computeSofGeoCurve(axis.geometry);
                    var exIntrvl = Interval.create(oldGeo.domain().minVal(), oldGeo.domain().maxVal());
                    var intrvl = Interval.create(newGeo.domain().minVal(), newGeo.domain().maxVal());

                    // Maps a station linearly from the old domain to the new one. For an old
                    // domain of [0,100] and a new one of [0,120], station 50 becomes 0 +
                    // 120·(50−0)/100 = 60.
                    double mapToNew(double s)
                    {
                        return intrvl.I0 + intrvl.length() * (s - exIntrvl.I0) / exIntrvl.length();
                    }
                    
                    // Placements and variable points keep their relative positions along the axis
                    // because every station goes through the same mapping.
                    foreach (var pl in axis.placements)
                    {
                        pl.station = mapToNew(pl.station);
                    }

                    foreach (Variable variable in axis.variables)
                    {
                        variable.points.ForEach(pt => pt.station = mapToNew(pt.station));
                    }

                    // The new curve definition replaces the old geometry. The plan view is reset
                    // to an empty curve list, with the origin taken from the new geometry and the
                    // station set to the new domain start. The elevation view is emptied and
                    // starts at elevation 0.
                    axis.geometry.curve = InfraCurveFactory.ToCurveDefinition(newGeo);
                    axis.geometry.plan_view = new PlanView
                    {
                        curves = new List<PlanViewCurve>(),
                        origin = InfraCurveFactory.GetOrigin(newGeo),
                        station = newGeo.domain().minVal()
                    };

                    axis.geometry.elevation_view = new ElevationView
                    {
                        start_elevation = 0,
                        points = new List<ElevationViewPoint>()
                    };

                    cg.setGraphicsStyle(GetGraphicsStyleMainAxis(rvtDoc));
                    
                    // SetShape replaces the shape's geometry, so placement graphics can only be
                    // appended after this call. Appending them earlier would lose them.
                    ds.SetShape(cg.toGeometryObjects());
                    
                    // The axis data is rewritten under the fixed key only when serialization
                    // yields text. Otherwise the previous stored data stays.
                    string json = AxisModeler.serializeToJson(axis);
                    if(!string.IsNullOrEmpty(json)){ 
                        InfraElementDictionaryAccess da = new InfraElementDictionaryAccess(ds);
                        da.serializeToDictionary("BRARERIO_SIX_AXIS_GEOMETRY_DATA", json);
                    }

                    var supplementary = AxisModeler.readSupplementaryAxisData(ds);
                    // Placement graphics are drawn only when the supplementary data asks for them.
                    if(supplementary == null || !supplementary.CreatePlacementRepresentation)
                        continue;
                    CreatePlacementGeometry(ds, axis, newGeo);
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Reuses the graphics style with this name if one exists. Otherwise it creates a blue
        /// subcategory under Generic Model in family documents or under the axis category in
        /// projects. It returns null when the category is missing or cannot take subcategories, or
        /// when creating the subcategory fails.
        /// </summary>
        private static ElementId GetGraphicsStyleMainAxis(Document rvtDoc)
        {
            var gs = rvtDoc.collectElements<GraphicsStyle>();
            var style = gs.FirstOrDefault(it => it.Name == "BrareRio-Axis-Main");
            if (style == null)
            {
                Category cat = Category.GetCategory(rvtDoc, 
                    rvtDoc.IsFamilyDocument ? BuiltInCategory.OST_GenericModel : AxisFactory.AxisCategory);
                if (cat == null || !cat.CanAddSubcategory)
                    return null;
                var subCat = rvtDoc.Settings.Categories.NewSubcategory(cat, "BrareRio-Axis-Main");
                if (subCat == null)
                    return null;
                subCat.LineColor = new Color(0, 0, 255);
                style = subCat.GetGraphicsStyle(GraphicsStyleType.Projection);
            }

            return style.Id;
        }

        #region PlacementRepTemp

        /// <summary>
        /// In family documents no text family is loaded, so the symbol is null. Shapes are appended
        /// only when the representation list is not empty.
        /// </summary>
        private static void CreatePlacementGeometry(DirectShape ds, Axis axisData, Curve3d geo)
        {
            if (ds == null)
                return;
            Family family = ds.Document.IsFamilyDocument ? null : getPlacementTextFamily(ds.Document);

            FamilySymbol familySymbol = family != null ? family.getFamilySymbol(true) : null;
            var list = BrareRio.Analysis.Placement.CreatePlacementRepresentation(axisData, geo, familySymbol, ds);
            if(list.Any())
                ds.AppendShape(list);
        }

        private static Family getPlacementTextFamily(Document rvtDoc)
        {
            string family_name = InfraExtension.getPlacementTextName();
            return rvtDoc.getOrLoadFamily(family_name);
        }

        #endregion
        
        
        /// <summary>
        /// Only a valid family document whose path contains the editor suffix counts as an axis
        /// curve editor.
        /// </summary>
        public static bool isAxisCurveEditor(Document editor)
        {
            return editor != null && editor.IsValidObject && editor.IsFamilyDocument && isAxisCurveEditor(editor.PathName);
        }
        
        public static bool isAxisCurveEditor(string path)
        {
            return !string.IsNullOrEmpty(path) && path.Contains(s_editor_sufix);
        }
    }
}
