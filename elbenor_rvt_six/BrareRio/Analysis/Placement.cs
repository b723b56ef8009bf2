/*
 * Represents a station on a structural axis as a positioned coordinate frame. The frame's BasisX
 * is the axis tangent, and the cross-section plane uses that tangent as its normal. Factory
 * methods build a placement either from a Revit-side StructuralAxis parameter or from an external
 * bridge-model placement converted by InfraCurveFactory. The placement can then be turned into
 * Revit output: a flat marker solid, a DirectShape, 3D label text from a family, a grid line, or a
 * section view. CreatePlacementRepresentation ties these together for a whole axis. It orders the
 * placements by station, creates one placement per coordinate system and collects text or marker
 * geometry inside a sub-transaction that is always rolled back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using BrareRio.DBUtils;
using BrareRio.Revit;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.Revit.Infra;
using BrareRio.Revit.Geometry;
using Math = BrareRio.Utils.Math;
using sofAxis = brarerio.model.bridge.Axis;
using brarerio.model.bridge;

namespace BrareRio.Analysis
{
    class Placement
    {
        /// <summary>
        /// Bit flags. Midface is 12, which is Startface | Endface, so HasFlag(Midface) is true only
        /// when both of those bits are set.
        /// </summary>
        [Flags]
        public enum Properties { Support = 1, ConstructionJoint = 2, Startface = 4, Endface = 8, Midface = 12, Connection = 128, ResultSection = 256, GeneratedPlacement = 1024};
        public Properties PlacementType { get; private set; }
        private Placement() { }

        /// <summary>
        /// Accepts a normalized axis parameter and snaps values just outside [0,1] back onto the
        /// bound within 0.001. For example, 1.0005 becomes 1.0 and -0.0004 becomes 0.0, while 1.01
        /// returns null. The frame comes from the axis derivatives at that parameter.
        /// </summary>
        public static Placement createAtAxis(StructuralAxis axis, string id, string uid, double param, double rot, double rotx, double roty, double rotz, Properties props, XYZ gravityDirection)
        {
            if ((Math.isGreater(param, 1.0) || Math.isLess(param, 0.0)))
            {
                if (Math.isEqual(param, 1.0, 0.001))
                    param = 1.0;
                else if (Math.isEqual(param, 0.0, 0.001))
                    param = 0.0;
                else
                    return null;
            }
            // The normalized derivative frame at param supplies the origin and the tangent BasisX
            // that the overload below relies on.
            var xForm = axis.computeDerivatives(param).normalize();
            return createAtAxis(axis, id, uid, param, xForm, rot, rotx, roty, rotz, props, gravityDirection);
        }

        /// <summary>
        /// Repairs a non-conformal frame, applies the optional rotations, then stores origin, frame
        /// and cross-section plane. Returns null when the axis or the frame is null.
        /// </summary>
        public static Placement createAtAxis(StructuralAxis axis, string id, string uid, double param, Transform xForm, double rot, double rotx, double roty, double rotz, Properties props, XYZ gravityDirection)
        {
            if (axis == null || xForm == null)
                return null; 

            // Rebuilds BasisZ and BasisY from BasisX and a world helper axis. BasisX is kept, so
            // the tangent direction survives the repair.
            if (!xForm.IsConformal)
            {
                XYZ helperDir = XYZ.BasisX;
                // The helper starts as world X. It switches to world Y if that is parallel to
                // BasisX, and to world Z if world Y is parallel to the frame's BasisY, so the
                // cross product is not degenerate.
                if (GeometryHelper.isParallel(helperDir, xForm.BasisX))
                {
                    helperDir = XYZ.BasisY;
                    if (GeometryHelper.isParallel(helperDir, xForm.BasisY))
                        helperDir = XYZ.BasisZ;
                }
                XYZ zDir = xForm.BasisX.CrossProduct(helperDir).Normalize();
                xForm.BasisZ = zDir;
                xForm.BasisY = xForm.BasisZ.CrossProduct(xForm.BasisX).Normalize();
            }

            // Each rotation is applied only when its angle is positive. This one replaces xForm
            // with a translation to the current origin times a rotation about gravityDirection.
            if (Math.isGreater(rot, 0.0))
            {
                Transform translation = Transform.CreateTranslation(xForm.Origin);
                Transform rotation = Transform.CreateRotation(gravityDirection, rot);
                xForm = translation.Multiply(rotation);
            }
            // The X, Y and Z rotations run in that order. Each is about the current frame's own
            // axis through its origin, so later rotations use axes already turned by earlier ones.
            if (Math.isGreater(rotx, 0.0))
            {
                Transform rotationX = Transform.CreateRotationAtPoint(xForm.BasisX, rotx, xForm.Origin);
                xForm = rotationX.Multiply(xForm);
            }
            if (Math.isGreater(roty, 0.0))
            {
                Transform rotationY = Transform.CreateRotationAtPoint(xForm.BasisY, roty, xForm.Origin);
                xForm = rotationY.Multiply(xForm);
            }
            if (Math.isGreater(rotz, 0.0))
            {
                Transform rotationZ = Transform.CreateRotationAtPoint(xForm.BasisZ, rotz, xForm.Origin);
                xForm = rotationZ.Multiply(xForm);
            }

            // An empty or null uid is replaced by a fresh GUID string, so every placement built
            // here has a non-empty UId.
            var placement = new Placement { m_axisId = axis.Id, m_id = id, m_uid = (string.IsNullOrEmpty(uid) ? System.Guid.NewGuid().ToString() : uid), m_s = param, m_pt = xForm.Origin, m_csys = xForm.normalize(), PlacementType = props };

            // The section plane's normal is the tangent BasisX and it passes through the origin.
            placement.m_plane = Plane.CreateByNormalAndOrigin(placement.m_csys.BasisX, placement.m_pt);
            return placement;
        }

        /// <summary>
        /// Converts an external bridge-model frame into Revit coordinates. When verticalSections is
        /// true, the frame is rotated so its BasisZ points against gravity, keeping sections
        /// upright. No GUID fallback is applied to uid here.
        /// </summary>
        public static Placement createFromSofPlacement(string axisId, string id, string uid, double param,  Transform xForm, Properties props, XYZ gravityDirection, bool? verticalSections = null)
        {
            if (xForm == null)
                return null;

            Transform webXForm = InfraCurveFactory.SiX2Rvt(xForm);

            if (verticalSections != null && verticalSections.Value && !webXForm.BasisZ.isParallel(gravityDirection))
            {
                // The alignment is skipped when BasisZ is already parallel to gravity, which
                // covers both directions.
                Transform verticalForm = GeomFunc.matchTransformation(webXForm.BasisZ, -gravityDirection, webXForm.Origin);
                webXForm = verticalForm.Multiply(webXForm);
            }

            var placement = new Placement { m_axisId = axisId, m_id = id, m_uid = uid, m_s = param, m_pt = webXForm.Origin, m_csys = webXForm.normalize(), PlacementType = props };
            // Revit rejects geometry outside its length limits. The frame keeps the far origin,
            // but the plane is then anchored at world zero with the same normal.
            if (XYZ.IsWithinLengthLimits(placement.m_pt))
                placement.m_plane = Plane.CreateByNormalAndOrigin(placement.m_csys.BasisX, placement.m_pt);
            else
            {
                Application.Instance.logError(string.Format("Placement origin is located outside LengthLimits -> [{0}, {1}, {2} ]", placement.m_pt.X, placement.m_pt.Y, placement.m_pt.Z));
                placement.m_plane = Plane.CreateByNormalAndOrigin(placement.m_csys.BasisX, XYZ.Zero);
            }

            return placement;
        }

        /// <summary>
        /// Names of the instance parameters that the label family must expose. The create3DText
        /// methods look them up and set the placement id and the formatted station.
        /// </summary>
        static string c_placementFamilyId = "BrareRio_Placement_ID";
        static string c_placementFamilyStation = "BrareRio_Placement_Station";

        // Properties
        public bool IsValid => m_pt != null && Math.isGreaterOrEqual(m_s, 0.0) && Math.isLessOrEqual(m_s, 1.0);
        public string Id => m_id;
        public string UId => m_uid;

        public string HostAxisId => m_axisId;
        public double S => m_s;

        public Plane Plane => m_plane;
        public Transform CoordinateSystem => m_csys;
        public Transform Deformation { get; set; }

        // internal/private shorthands -----------------------------------
        string m_id;
        string m_uid;
        string m_axisId;
        double m_s;
        XYZ m_pt;
        Transform m_csys;
        Plane m_plane;

        // placement representation
        ElementId DefaultViewType { get; set; }

        /// <summary>
        /// Lazily caches the first section view type found. When none exists, null is not cached
        /// and the document is searched again on the next call.
        /// </summary>
        private ElementId getDefaultViewType(Document doc)
        {
            if (DefaultViewType != null)
                return DefaultViewType;

            List<ElementId> typeIds = findGridTypes(doc);
            DefaultViewType = typeIds.FirstOrDefault();
            return DefaultViewType;
        }

        /// <summary>
        /// Collects the ids of every element-type ViewFamilyType whose family is Section, in
        /// collector order.
        /// </summary>
        private List<ElementId> findGridTypes(Document revitDoc)
        {
            List<ElementId> gridTypes = new List<ElementId>();
            var collector = new FilteredElementCollector(revitDoc);
            collector
                .OfClass(typeof(ViewFamilyType))
                .WhereElementIsElementType();

            foreach (ViewFamilyType viewFamilyType in collector)
            {
                if (viewFamilyType != null && viewFamilyType.ViewFamily == ViewFamily.Section)
                    gridTypes.Add(viewFamilyType.Id);
            }
            return gridTypes;
        }

        /// <summary>
        /// Builds a square of half-diagonal dim in the frame's Y-Z plane, the cross-section plane.
        /// myX and mirrorZ are orthogonal unit vectors at 45 degrees between BasisY and BasisZ, so
        /// with dim 10 each corner lies 10 units from the centre.
        /// </summary>
        public Solid createAsSolid(XYZ insertPt = null, double dim = 10, ElementId materialId = null)
        {
            // Some objects have no relevant geometry. In this case we create an octagonal representation in the x-y-plane and transform the complete
            // structure to fit to the placement.
            // Note that start and end placement will thereby also be on top of one another.
            // Since the representative geometries are flat, we can fake a solid representation by a face extruded to center.
            XYZ insertPoint = insertPt ?? m_pt;
            // If the insert point is beyond Revit's length limits, the outline is built around
            // world zero and moved afterwards.
            bool createAtOrigin = !XYZ.IsWithinLengthLimits(insertPoint);
            if (createAtOrigin)
                insertPoint = XYZ.Zero;

            XYZ myX = (m_csys.BasisY + m_csys.BasisZ).Normalize();
            XYZ mirrorZ = (m_csys.BasisY - m_csys.BasisZ).Normalize();


            XYZ rightCorner = insertPoint + myX * dim;
            XYZ downCorner = insertPoint - mirrorZ * dim;
            XYZ leftCorner = insertPoint - myX * dim;
            XYZ upCorner = insertPoint + mirrorZ * dim;

            Solid placementSolid = GeomFunc.createFaceAsSolid(new List<Curve>{Line.CreateBound(rightCorner, downCorner),
                                                                      Line.CreateBound(downCorner, leftCorner),
                                                                      Line.CreateBound(leftCorner, upCorner),
                                                                      Line.CreateBound(upCorner, rightCorner)}, null, materialId);

            // The translation uses the original point, insertPt or m_pt, not the zeroed
            // insertPoint, so the solid ends up where the caller asked.
            if(createAtOrigin && placementSolid != null)
                placementSolid = SolidUtils.CreateTransformed(placementSolid, Transform.CreateTranslation(insertPt ?? m_pt));

            return placementSolid;
        }

        /// <summary>
        /// Wraps the marker solid in a DirectShape tagged with the app id, the axis id and this
        /// placement's uid. Returns null when no solid could be built.
        /// </summary>
        public DirectShape createAsSurface(Document revitDoc, XYZ insertPt = null, double dim = 10, BuiltInCategory cat = BuiltInCategory.OST_GenericModel)
        {
            Solid placementSolid = createAsSolid(insertPt, dim);
            if (placementSolid == null)
                return null;

            DirectShape dshape = GeomFunc.createAsDirectShape(new List<GeometryObject> { placementSolid }, revitDoc, cat, StructuralHelper.s_AppID, m_axisId, m_uid);

            return dshape;
        }

        /// <summary>
        /// Places a temporary instance of the label family at the world origin, fills its id and
        /// station parameters, and regenerates so the text geometry reflects them. It then copies
        /// the solids into the placement frame. The sub-transaction is rolled back, so the instance
        /// does not remain in the document, while the transformed solids are returned to the
        /// caller.
        /// </summary>
        public List<Solid> create3DText(FamilySymbol textSymbol)
        {
            List<Solid> solids = new List<Solid>();
            Document dBDoc = textSymbol.Document;
            Units activeUnits = dBDoc.GetUnits();
            using (SubTransaction st = new SubTransaction(dBDoc))
            {
                st.Start();
                FamilyInstance textInstance = dBDoc.Create.NewFamilyInstance(XYZ.Zero, textSymbol, StructuralType.NonStructural);
                if (textInstance != null)
                {
                    Parameter parameterId = textInstance.LookupParameter(c_placementFamilyId);
                    if (parameterId != null && !parameterId.IsReadOnly)
                    {
                        string placementID = m_id;
                        parameterId.Set(placementID);
                    }
                    Parameter parameterStation = textInstance.LookupParameter(c_placementFamilyStation);
                    if (parameterStation != null && !parameterStation.IsReadOnly)
                    {
                        // The station is formatted as a length in the document's active units from
                        // m_s.
                        String stationString = UnitFormatHelper.Format(activeUnits, UnitType.UT_Length, m_s, false, true);
                        parameterStation.Set(stationString);
                    }

                    // Regeneration is needed before reading geometry, otherwise the text would
                    // still show the previous parameter values.
                    dBDoc.Regenerate();

                    Options opt = new Options();
                    opt.ComputeReferences = false;
                    opt.IncludeNonVisibleObjects = false;
                    opt.DetailLevel = ViewDetailLevel.Fine;
                    SolidCollector solidExtractor = new SolidCollector();
                    solidExtractor.ValidateSolid = false;
                    // Symbol geometry is converted to instance coordinates. Because the instance
                    // sits at the origin, transforming by m_csys then places the text at the
                    // placement.
                    solidExtractor.setConvertFromSymbolToInstanceCoordinates(true);

                    GeometryElement textGeometryElem = textInstance.get_Geometry(opt);
                    foreach (Solid geometry in solidExtractor.collectGeometryObjects(textGeometryElem))
                    {
                        // Null or face-less solids are dropped, so the list may be empty when the
                        // family yields no solid text.
                        if (geometry != null && !geometry.Faces.IsEmpty)
                        {
                            Solid res = SolidUtils.CreateTransformed(geometry, m_csys);
                            solids.Add(res);
                        }
                    }
                }
                st.RollBack();
            }

            return solids;
        }

        /// <summary>
        /// Same extraction as the symbol overload, but it reuses a caller-owned instance and opens
        /// no transaction of its own. Parameter changes stay on that instance until the caller
        /// rolls back or commits. A blank id is written as AxisModeler.InvalidId.
        /// </summary>
        public List<Solid> create3DText(FamilyInstance instance)
        {
            List<Solid> solids = new List<Solid>();
            Document dBDoc = instance.Document;
            Units activeUnits = dBDoc.GetUnits();
            Parameter parameterId = instance.LookupParameter(c_placementFamilyId);
            if (parameterId != null && !parameterId.IsReadOnly)
                parameterId.Set((string.IsNullOrWhiteSpace(m_id) ? AxisModeler.InvalidId : m_id));
            Parameter parameterStation = instance.LookupParameter(c_placementFamilyStation);
            if (parameterStation != null && !parameterStation.IsReadOnly)
            {
                parameterStation.Set(UnitFormatHelper.Format(activeUnits, UnitType.UT_Length, m_s, false, true));
            }

            dBDoc.Regenerate();

            Options opt = new Options();
            opt.ComputeReferences = false;
            opt.IncludeNonVisibleObjects = false;
            opt.DetailLevel = ViewDetailLevel.Fine;
            SolidCollector solidExtractor = new SolidCollector();
            solidExtractor.ValidateSolid = false;
            solidExtractor.setConvertFromSymbolToInstanceCoordinates(true);

            GeometryElement textGeometryElem = instance.get_Geometry(opt);
            foreach (Solid geometry in solidExtractor.collectGeometryObjects(textGeometryElem))
            {
                if (geometry != null && !geometry.Faces.IsEmpty)
                {
                    Solid res = SolidUtils.CreateTransformed(geometry, m_csys);
                    solids.Add(res);
                }
            }

            return solids;
        }

        // helper
        //----------------------------------
        public Line getGridCurve(double dim, XYZ insertPt = null)
        {
            // Create the normal of the axis - this is computed from the Coordinate system (m_csyX will be the tangent vector to m_axis in the placement point)
            XYZ identZ = XYZ.BasisZ;

            // A vertical tangent has no horizontal projection, so no grid direction exists and
            // null is returned.
            if (XYZ.BasisZ.isParallel(m_csys.BasisX.Normalize()))
                return null;

            // Plane through point and base Z direction (Plane normal is cross product of axis compound)
            XYZ pt = (insertPt == null ? m_pt : insertPt);
            // Horizontal plane through the insert point; both grid ends are projected onto it.
            Plane sect = Plane.CreateByNormalAndOrigin(identZ, pt);

            // Project CSYS vector in axis direction into work plane in order to have the direction of grid
            Plane projPlane = Plane.CreateByNormalAndOrigin(identZ, XYZ.Zero);
            // Dropping the tangent into the XY plane gives its horizontal direction. Crossing that
            // with Z below yields the horizontal direction across the axis.
            XYZ xMyZProj = GeometryHelper.orthoProjectIntoPlane(projPlane, m_csys.BasisX);

            // Normalise the direction of the grid to have it with length of input parameter - do to center
            XYZ heavyX = xMyZProj.CrossProduct(identZ).Normalize() * dim;

            // Ortho project grid corners -- Create Grid line
            XYZ left = GeometryHelper.orthoProjectIntoPlane(sect, pt + heavyX);
            // The line runs from pt + heavyX to pt - heavyX, so its length is 2 * dim. With dim 20
            // the grid is 40 units long, centred on the point.
            XYZ right = GeometryHelper.orthoProjectIntoPlane(sect, pt - heavyX);
            Line crv = Line.CreateBound(left, right);
            return crv;
        }


        /// <summary>
        /// Creates a grid across the axis at the placement and tries to name it "{axisId}-{id}".
        /// Returns null for a vertical tangent.
        /// </summary>
        public Grid createAsGrid(Document revitDoc, XYZ insertPt = null, double dim = 20)
        {
            // Create the normal of the axis - this is computed from the Coordinate system (m_csyX will be the tangent vector to m_axis in the placement point)
            Line crv = getGridCurve(dim, insertPt ?? this.m_pt);
            if (crv == null)
                return null;

            Grid grid = Grid.Create(revitDoc, crv);
            string stateName = string.Format("{0}-{1}", m_axisId, m_id);
            if (grid != null && grid.Name != stateName)
            {
                // The name is only changed when the grid does not already carry the candidate
                // name.
                grid.Name = makeUniqueGridName(revitDoc, stateName);
            }

            return grid;
        }

        /// <summary>
        /// When a grid with the candidate name exists, the current grid count is appended. For
        /// example, with 7 grids, "A1-P3" becomes "A1-P3_7".
        /// </summary>
        string makeUniqueGridName(Document revitDoc, string candidate)
        {
            List<Grid> existingGrids = revitDoc.collectElements<Grid>();
            if (existingGrids.Any(gr => gr.Name == candidate))
                candidate = candidate + "_" + existingGrids.Count;

            return candidate;
        }


        /// <summary>
        /// Builds a section box whose view direction, BasisZ, is the axis tangent. Its X axis comes
        /// from the frame's BasisZ when that is not vertical.
        /// </summary>
        public BoundingBoxXYZ createSectionBoundingBox(XYZ insertPt = null, double dim = 10, double depth = 0.1 * Utils.Units.FT_2_M_FAC)
        {
            XYZ pt = (insertPt == null ? m_pt : insertPt);
            Transform boxSys = Transform.Identity;
            boxSys.Origin = pt;
            boxSys.BasisZ = m_csys.BasisX;
            // If the frame's BasisZ is vertical, it becomes the box's up direction, flipped when
            // it points downward, and X is derived from up × view.
            if (GeometryHelper.isParallel(m_csys.BasisZ, XYZ.BasisZ))
            {
                boxSys.BasisY = GeometryHelper.isCodirectional(m_csys.BasisZ, XYZ.BasisZ) ? m_csys.BasisZ : -m_csys.BasisZ;
                boxSys.BasisX = (boxSys.BasisY.CrossProduct(boxSys.BasisZ)).Normalize();
            }
            else
            {
                // Otherwise the frame's BasisZ serves as the box's X and Y is view × X, which
                // keeps the box right-handed.
                boxSys.BasisX = m_csys.BasisZ;
                boxSys.BasisY = (boxSys.BasisZ.CrossProduct(boxSys.BasisX)).Normalize();
            }
            if (!boxSys.IsConformal)
            {
                boxSys = boxSys.makeConformal();
            }

            XYZ myX = (boxSys.BasisX + boxSys.BasisY).Normalize();
            XYZ mirrorZ = (boxSys.BasisX - boxSys.BasisY).Normalize();

            XYZ rightCorner = pt + myX * dim;
            XYZ downCorner = pt - mirrorZ * dim;
            XYZ leftCorner = pt - myX * dim;
            XYZ upCorner = pt + mirrorZ * dim;

            BoundingBoxXYZ boundingBox = new BoundingBoxXYZ();
            // Max and Min start at the box-local image of pt, which is the local origin because
            // boxSys.Origin is pt. The insert calls then grow the box from there.
            boundingBox.Max = boxSys.Inverse.OfPoint(pt);
            boundingBox.Min = boundingBox.Max;
            boundingBox.Transform = boxSys;

            boundingBox.insert(rightCorner);
            boundingBox.insert(downCorner);
            boundingBox.insert(leftCorner);
            boundingBox.insert(upCorner);
            // The four corners are also inserted offset by depth along the view direction, giving
            // the box its far extent.
            boundingBox.insert(rightCorner + boxSys.BasisZ*depth);
            boundingBox.insert(downCorner + boxSys.BasisZ * depth);
            boundingBox.insert(leftCorner + boxSys.BasisZ * depth);
            boundingBox.insert(upCorner + boxSys.BasisZ * depth);

            return boundingBox;
        }

        /// <summary>
        /// Returns null and logs a warning when the document has no section view type, because
        /// CreateSection needs one.
        /// </summary>
        public ViewSection createAsSection(Document revitDoc, XYZ insertPt = null, double dim = 10, double depth = 0.1 * Utils.Units.FT_2_M_FAC)
        {
            BoundingBoxXYZ boundingBox = createSectionBoundingBox(insertPt, dim, depth);

            if (getDefaultViewType(revitDoc) == null)
            {
                Application.Instance.logWarning("NO view Family Type for section defined in Document");
                return null;
            }

            ViewSection viewSection = ViewSection.CreateSection(revitDoc, getDefaultViewType(revitDoc), boundingBox);
            return viewSection;
        }

        /// <summary>
        /// Copies the frame and plane into new objects so changes to the clone's transform do not
        /// touch this placement.
        /// </summary>
        public Placement clone()
        {
            var placement = new Placement {
                m_axisId = m_axisId,
                m_id = m_id,
                m_s = m_s,
                m_pt = m_pt,
                m_csys = new Transform(m_csys),
                PlacementType = PlacementType,
                m_plane = Plane.CreateByOriginAndBasis(m_plane.Origin, m_plane.XVec, m_plane.YVec)
            };
            return placement;
        }

        /// <summary>
        /// Returns a new placement with origin, frame and plane mapped by xForm. The axis, id,
        /// parameter and type are carried over unchanged.
        /// </summary>
        public Placement transform(Transform xForm)
        {
            var placement = new Placement {
                m_axisId = m_axisId,
                m_id = m_id,
                m_s = m_s,
                m_pt = xForm.OfPoint(m_pt),
                m_csys = xForm.Multiply(m_csys),
                PlacementType = PlacementType,
                m_plane = Plane.CreateByOriginAndBasis(xForm.OfPoint(m_plane.Origin), xForm.OfVector(m_plane.XVec), xForm.OfVector(m_plane.YVec))
            };

            return placement;
        }

        /// <summary>
        /// Builds display geometry for all placements of one external axis. When a label symbol is
        /// given, each placement produces 3D text from a single shared temporary instance.
        /// Otherwise, or when a placement yields no text, it produces the flat marker solid with
        /// dim 10.
        /// </summary>
        public static List<GeometryObject> CreatePlacementRepresentation(sofAxis axisData, BrareRio.Geometry.Curve3d axis = null, FamilySymbol symbol = null, DirectShape ds = null)
        {  
            axis = axis ?? InfraCurveFactory.computeSofGeoCurve(axisData.geometry);
            // Placements are sorted by station so they pair in order with the coordinate systems
            // computed from the same sorted list.
            var bridgeData = axisData.placements.OrderBy(it => it.station).ToList();
            List<Transform> coordinateSystems = InfraCurveFactory.getPlacementCoordinateSystem(axis, bridgeData);

            var result = new List<GeometryObject>();
            bool createTextGeometry = symbol != null;
            Document revitDoc = symbol?.Document;
            // Regeneration runs before the sub-transaction starts, so pending document changes are
            // resolved first.
            if (createTextGeometry)
                revitDoc.Regenerate();

            // With no symbol the sub-transaction is null. The ?. calls then skip Start and
            // RollBack, and no document is touched.
            using (SubTransaction st = createTextGeometry == false ? null : new SubTransaction(revitDoc))
            {
                try
                {
                    st?.Start();
                    FamilyInstance textInstance = createTextGeometry == false ? null : revitDoc.Create.NewFamilyInstance(XYZ.Zero, symbol, StructuralType.NonStructural);

                    // Zip stops at the shorter sequence, so any surplus coordinate systems or
                    // placements are ignored.
                    foreach (var pair in coordinateSystems.Zip(bridgeData, (sys, p) => new { sys, p }))
                    {
                        // Gravity is taken as the negative BasisZ of the infrastructure coordinate
                        // system. The numeric type is cast straight to the Properties flags.
                        var placement = createFromSofPlacement(axisData.uid, pair.p.id, pair.p.uid, pair.p.station, pair.sys, (Properties)pair.p.type, -InfraCurveFactory.CoordinateSystem.BasisZ);
                        if (placement == null)
                            continue;

                        var texts = createTextGeometry ? placement.create3DText(textInstance) : null;

                        if (texts == null || !texts.Any())
                        {
                            var solid = placement.createAsSolid(null, 10, null);
                            if (solid == null)
                                continue;

                            texts = new List<Solid>(1) { solid };
                        }

                        // When a DirectShape is given, only geometry it accepts is kept, so some
                        // placements may add nothing.
                        result.AddRange(ds != null ? texts.Where(geo => ds.IsValidGeometry(geo)) : texts);
                    }
                }
                finally
                {
                    // The rollback in finally discards the temporary text instance even if
                    // geometry creation throws. Only the in-memory solids survive.
                    st?.RollBack();
                }
            }

           return result;
        }
    }
}
