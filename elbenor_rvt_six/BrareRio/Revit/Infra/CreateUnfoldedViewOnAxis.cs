/*
 * Lets the user pick a line, curve element, edge or axis-tagged direct shape, turns its geometry
 * into a horizontal alignment curve, and builds a vertical lofted face along it that cuts the
 * model into an unfolded view. preprocess gathers the section options from a dialog or, in replay
 * mode, from the journal. getBaseGeometry picks the curve and a reference point, extends the
 * alignment at both ends and builds a cutting solid plus an optional simplified approximation
 * solid. run hands this state to GeometryProjectorTaskManager, and postprocess activates the
 * created view. The fields m_algnmt, m_axisData, m_axisSupplement, m_reversedAxis, m_substract and
 * m_approxSolid are filled by getBaseGeometry and its helpers, and run, setProjectionMethod,
 * getDatumPlaneBoundingBox and getViewName read them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using brarerio.model.bridge;
using BrareRio.Analysis;
using BrareRio.DB;
using BrareRio.Geometry;
using BrareRio.DBUtils;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.Infra.Dialogs;
using BrareRio.Utils;
using Math = BrareRio.Utils.Math;
using Line = Autodesk.Revit.DB.Line;
using Plane = Autodesk.Revit.DB.Plane;
using View3D = Autodesk.Revit.DB.View3D;

namespace BrareRio.Revit.Infra
{
        /// <summary>
        /// Creates an unfolded view by cutting the model with a curve.
        /// </summary>
        [Transaction(TransactionMode.Manual)]
        public class CreateUnfoldedViewOnAxis : CreateUnfoldedView
        {
        
            /// <summary>
            /// Length added before the start and after the end of an alignment that has plan-view
            /// data; the polygonal path extends each end by a tenth of it.
            /// </summary>
            private readonly double c_extLength       = Utils.Units.m2ft(100);
            /// <summary>
            /// Lower bound for the half-height of the lofted cutting face; alignments whose domain
            /// is longer use their domain length instead.
            /// </summary>
            private readonly double c_minHeigh        = Utils.Units.m2ft(100);
            /// <summary>
            /// Selection filter for PickObject: it limits picks to linear references on lines,
            /// generic models or direct shapes tagged as axes or dependent axes.
            /// </summary>
            private class AxisCurveSelectionFilter : ISelectionFilter
            {
                /// <summary>
                /// Document used by AllowReference to resolve a picked reference back to its
                /// element.
                /// </summary>
                private Document m_revitDocument;

                /// <summary>
                /// ApplicationDataId values that mark a direct shape as an axis or a dependent
                /// axis.
                /// </summary>
                private static readonly HashSet<string> m_ids = new HashSet<string>() { AxisFactory.GeoID, AxisFactory.DependentAxisGeoID };
                
                /// <summary>
                /// Category test for elements that are not direct shapes: model lines and generic
                /// models pass.
                /// </summary>
                private static readonly LogicalOrFilter m_validationFilter =
                    new LogicalOrFilter(
                        new List<ElementFilter>()
                        {
                            new ElementCategoryFilter(BuiltInCategory.OST_Lines),
                            new ElementCategoryFilter(BuiltInCategory.OST_GenericModel)
                        } );

                public AxisCurveSelectionFilter(Document doc)
                {
                    m_revitDocument = doc;
                }

                /// <summary>
                /// A direct shape passes only when its ApplicationId matches this application's id
                /// and its data id is one of m_ids, and its category is never checked. Every other
                /// element is judged by category alone.
                /// </summary>
                public bool AllowElement(Element elem)
                {
                    if (null == elem)
                        return false;

                    if (elem is DirectShape ds)
                        return (ds.ApplicationId == StructuralHelper.s_AppID) &&
                               m_ids.Contains(ds.ApplicationDataId);
                    return m_validationFilter.PassesFilter(elem);
                }

                /// <summary>
                /// Only linear references are allowed, and the geometry object they resolve to must
                /// be a Curve; face or point references on an accepted element are refused.
                /// </summary>
                public bool AllowReference(Reference r, XYZ p)
                {
                    if (null == r || (ElementReferenceType.REFERENCE_TYPE_LINEAR != r.ElementReferenceType))
                        return false;
                    Element elem = DocumentHelper.getElement(m_revitDocument, r);
                    if (null == elem)
                        return false;
                    var geo = elem.GetGeometryObjectFromReference(r);
                    return (null != geo) && (geo is Curve);
                }
            }

            /// <summary>
            /// Key under which the confirmed section options are written to the journal and read
            /// back in replay mode.
            /// </summary>
            private const string s_CreateUnfoldedViewData = "BRARERIO_SIX_UNFOLDEDVIEW_AXIS_DATA";
            /// <summary>
            /// Tolerance passed to the curve conversions in getBaseGeometry, and the threshold
            /// below which the element elevation is treated as zero.
            /// </summary>
            private const double c_tol = 0.0001;
            /// <summary>
            /// Added to the accuracy tolerance when the forward alignment is reduced to line
            /// segments for the approximation solid.
            /// </summary>
            private const double c_tol_poligonalApprox = 0.1;
            /// <summary>
            /// If the simplified polyline has more segments than this, no approximation solid is
            /// built.
            /// </summary>
            private const int c_simplified_geo_upper_limit_curves = 250;

            /// <summary>
            /// Axis definition read from an axis direct shape; it stays null for plain curves,
            /// which changes the default dialog data, the extension method and the view name.
            /// </summary>
            private Axis m_axisData;
            private SupplementaryAxisDefinition m_axisSupplement;
            /// <summary>
            /// Horizontal alignment of the picked element, set by extractGeometry and used for side
            /// detection, the bounding box and the projection mode.
            /// </summary>
            private Curve3d m_algnmt;
            private UnfoldedSectionData m_data;
            /// <summary>
            /// True when the picked reference point lies on the side opposite the alignment frame's
            /// BasisY; the cutting curves are then reversed.
            /// </summary>
            private bool m_reversedAxis;
            /// <summary>
            /// Id of the view produced by run, which postprocess tries to activate.
            /// </summary>
            private ElementId m_view;

            /// <summary>
            /// Returns Cancelled when the user does not confirm the dialog or, in replay mode, when
            /// no journal data is found.
            /// </summary>
            protected override Result preprocess (ref string message)
            {
                if (!setConfigutationData())
                    return Result.Cancelled;
                return Result.Succeeded;
            }

            /// <summary>
            /// Virtual so a derived command can keep its replay data under its own key.
            /// </summary>
            protected virtual string getReplayStorageKey() => s_CreateUnfoldedViewData; 

            /// <summary>
            /// Returns null when the journal holds nothing or nothing under the key. The stored
            /// element ids are resolved again in the current document and ids with no element are
            /// dropped, so SelectedElements can be shorter than SelectedElementsIds.
            /// </summary>
            protected UnfoldedSectionData getReplayComponentCreatrorData()
            {
                if (false == RevitJournalData.Any())
                    return null;
                
                var unfoldedSectionData = AqsUtils.getReplayData<UnfoldedSectionData>(this, getReplayStorageKey());
                if (null == unfoldedSectionData)
                    return null;

                //Initializing element
                unfoldedSectionData.SelectedElements = unfoldedSectionData.SelectedElementsIds
                    .Select (id => DocumentHelper.getElement (m_revitDocument, new ElementId (id)))
                    .Where (e => (null != e)).ToList ();

                return unfoldedSectionData;
            }

            /// <summary>
            /// Written under the same key that getReplayComponentCreatrorData reads, so a replay
            /// run gets these options without the dialog.
            /// </summary>
            protected void setReplayComponentCreatrorData (UnfoldedSectionData def)
            {
                AqsUtils.writeReplayDataToJournal (this, getReplayStorageKey(), def);
            }

            /// <summary>
            /// Sets the section data
            /// </summary>
            private bool setConfigutationData ()
            {
                // In replay mode no window is shown, and success depends only on journal data
                // being present.
                if (AQS.IsAQS)
                {
                    m_data = getReplayComponentCreatrorData();
                    return (m_data != null);
                }
                // Predefined options are passed only when there is no axis data or the axis has no
                // alignment data; they set station increment on and vertical alignment, grids,
                // optimisation and alignment mode off. With alignment data, null is passed
                // instead.
                UnfoldedSectionData defaultData = ((null == m_axisData) || false == InfraCurveFactory.hasAlignmentData(m_axisData.geometry))
                    ? new UnfoldedSectionData()
                    {
                        StartStationIncrement = true,
                        VerticalAlignment = false,
                        Grids = false,
                        Optimize = false,
                        IsAlignment = false
                    }
                    : null;
                
                var sectionWindow = new UnfoldedSectionWindow (m_UIDocument, defaultData);
                WindowHandle.setRevitAsOwner (sectionWindow);

                // ShowDialog is called again while it returns no result or the window does not
                // report itself closed, so the loop exits only when both hold.
                bool? res = null;
                while (!res.HasValue || !sectionWindow.IsClosed)
                    res = sectionWindow.ShowDialog();

                // A cancelled or empty result returns false before anything is written to the
                // journal.
                if (!res.HasValue || (false == res.Value))
                    return false;

                m_data = sectionWindow.getData().UnfoldedSection;

                // Records the confirmed options so that a later replay reproduces this run.
                setReplayComponentCreatrorData(m_data);
                return true;
            }

            /// <summary>
            /// Flattens the point to z = 0, finds its parameter on m_algnmt and takes the frame at
            /// that station. It then compares the vector from the frame origin to the point with
            /// the frame's BasisY: the same sense gives false, and any other sense gives true
            /// (reversed). Without an alignment it returns false.
            /// </summary>
            bool getCurveOrientation4View (XYZ pt)
            {
                if (null == m_algnmt)
                    return false;
                // Do not consider the z-coordinate
                pt = new XYZ (pt.X, pt.Y, 0);
                var p = m_algnmt.getParamAtPoint(new Point3d (pt.X, pt.Y, pt.Z));
                Transform tr = InfraCurveFactory.getDerivativesAtStation(m_algnmt, p);
                var diff = pt - tr.Origin;
                bool reversed = false == diff.hasSameSense(tr.BasisY, 1e-11);
                return reversed;
            }
            /// <summary>
            /// Creates the unfolded view from the selected axis.
            /// </summary>
            protected override Result run (ref string message)
            {
                // Create a temporary box for temporarily created elements.
                BoundingBoxXYZ tmpBox = getDatumPlaneBoundingBox();// using the datum plane bounding box as the initial datum plane is maybe not created.
                // Without a box the command fails and a localized error text is appended to the
                // message.
                if (null == tmpBox)
                {
                    message += InfraResources.Instance.Provider.GetString ("SIX_ERROR_GEOMETRYPROJECTOR_GRID_BBOX");
                    return Result.Failed;
                }
                Result result;
                // The task manager receives all state gathered by getBaseGeometry and preprocess,
                // and the using block disposes it on every exit, including the early Failed
                // return.
                using (var tm = new GeometryProjectorTaskManager(m_app, m_UIDocument, m_element, 
                           tmpBox, m_data, m_reversedAxis, m_excludeHost, m_axisData, m_axisSupplement, m_algnmt, m_curve,
                           m_substract, m_datumFaces, m_approxSolid))
                {
                    // If initialization fails, no model generation is attempted.
                    if (false == tm.initialize())
                        return Result.Failed;
                    result = tm.processModelGeneration(out message);
                    // The view id is kept only when generation succeeded and actually produced a
                    // view.
                    if ((result == Result.Succeeded) && (tm.CreatedView != null))
                        m_view = tm.CreatedView;
                }

                return result;
            }

            /// <summary>
            /// Postprocess steps are done in a transaction (activate the view if needed).
            /// </summary>
            protected override void postprocess()
            {
                // Activation runs only for a valid id, and an exception while switching views is
                // logged as a warning instead of failing the command.
                if ((null != m_view) && (ElementId.InvalidElementId != m_view))
                {
                    try
                    {
                        var view = DocumentHelper.getElement<View>(m_revitDocument, m_view);
                        if (null != view)
                            m_UIDocument.ActiveView = view;
                    }
                    catch (Exception e)
                    {
                        Application.Instance.logWarning("Cannot open created view: " + e.Message);
                    }
                }
            }

            /// <summary>
            /// Projection uses a curve-based solid intersection with the cutting solid m_substract
            /// along m_algnmt; the approximation face is added only when getBaseGeometry managed to
            /// build it.
            /// </summary>
            protected override void setProjectionMethod(GeometryProjector geoPrj)
            {
                geoPrj.setProjectionMode(GeometryProjector.ProjectionMethod.CurveBasedSolidIntersection, m_substract, m_algnmt);
                if (m_approxSolid != null)
                    geoPrj.setApproximationSolidFace(m_approxSolid);
            }

            /// <summary>
            /// Starts from the default distance and tolerance, which are also returned when the
            /// document is null or stores no approximation data. Each stored value is either
            /// absolute or relative: a relative distance is scaled by the curve length (length
            /// times computeRelativeInterpolationDistance of the relative value), while a relative
            /// tolerance does not depend on length.
            /// </summary>
            public static (double distance, double tolerance) getAccuracySettings (Document rvtDoc, double length)
            {
                // Get the default approximation settings
                double dist = StructuralComponent.s_DefaultInterpolationDistance;
                double tol  = StructuralComponent.s_DefaultinterpolationTolerance;
                if (null == rvtDoc)
                    return (dist, tol);

                ProjectDictionaryAccess dict = new ProjectDictionaryAccess (rvtDoc);
                dict.deserializeFromDictionary (AxisApproximationData.Sof_Key, out AxisApproximationData axialApprox);
                if (axialApprox != null)
                {
                    dist = axialApprox.InterpolationDistance.UseAbsolute
                        ? axialApprox.InterpolationDistance.RawAbsoluteTol
                        : length * InfraCurveFactory.computeRelativeInterpolationDistance (axialApprox.InterpolationDistance.RelativeTol);
                    tol =  axialApprox.InterpolationTolerance.UseAbsolute
                            ? axialApprox.InterpolationTolerance.RawAbsoluteTol
                            : InfraCurveFactory.computeRelativeTolerance (axialApprox.InterpolationTolerance.RelativeTol);
                }

                return (dist, tol);
            }

            /// <summary>
            /// Extracts a bridge axis geometry from a given element if it contains one.
            /// </summary>
            private Curve3d extractGeometry (Element source, Reference rfElem)
            {
                // Axis direct shapes go to extractAxisGeometry, which also fills m_axisData,
                // m_axisSupplement and m_algnmt; every other element, dependent-axis direct shapes
                // included, goes to extractCurveGeometry.
                if (source is DirectShape ds)
                {
                    // SOF bridge axes
                    if (ds.ApplicationDataId == AxisFactory.GeoID)
                        return extractAxisGeometry (ds);
                }

                Curve3d geo = extractCurveGeometry (source, rfElem);
                return geo;
            }

            /// <summary>
            /// Extracts the curve geometry from the given element if it contains one.
            /// </summary>
            private Curve3d extractCurveGeometry (Element source, Reference rfElem)
            {
                // Holds the picked curve in Revit form until it is projected horizontally at the
                // end.
                RvtCurve geometry;
                if (source is DirectShape ds)
                {
                    // SOF dependent axes
                    if (ds.ApplicationDataId == AxisFactory.DependentAxisGeoID)
                    {
                        // A dependent axis is rebuilt from its stored definition. If the
                        // referenced axis is still found in the document, its current data
                        // replaces the stored copy. A copy with the same plan view, curve and
                        // placements but no elevation view is then offset by the U offset with an
                        // empty variable progression. This curve is returned as is, without the
                        // horizontal projection below.
                        DependentAxisDefinition axisDef = AxisModeler.readDependentAxisData (source);
                        if (null == axisDef)
                            return null;
                        var refAxis = AxisModeler.getRelatedAxis (axisDef.AxisId, m_revitDocument);
                        if (null != refAxis)
                            axisDef.Axis = refAxis.Item2;
                        
                        var axis = new Axis()
                        {
                            geometry = new AxisGeometry()
                            {
                                plan_view = axisDef.Axis.geometry.plan_view,
                                elevation_view = null,
                                curve = axisDef.Axis.geometry.curve
                            },
                            placements = axisDef.Axis.placements
                        };
                        var curve = InfraCurveFactory.computeSofDependentCurve (axis, axisDef.Offsets[DependentAxisDefinition.OffsetDirection.U],
                            new Variable() { points = new List<VariableProgression>() }, null, ParametrizationMode.DistanceOnCurve);
                        return curve;
                    }
                }
                // A picked curve or edge is converted directly, and family instance geometry is
                // moved into model coordinates by the instance's total transform.
                var geometryObj = source.GetGeometryObjectFromReference(rfElem);
                if ((null != geometryObj) && (geometryObj is Curve || geometryObj is Edge))
                {
                    if (geometryObj is Curve)
                        geometry = RvtCurve.create((geometryObj as Curve)!);
                    else
                        geometry = RvtCurve.create ((geometryObj as Edge)!.AsCurve ());
                    if (source is FamilyInstance fi)
                         geometry = (RvtCurve) geometry.createTransformed (fi.GetTotalTransform());
                    m_excludeHost = false;
                }
                else
                {
                    // When the picked object is neither a curve nor an edge, a curve element
                    // supplies its GeometryCurve. Any other element must contain exactly one curve
                    // in its fine-detail geometry, taken in instance coordinates, or null is
                    // returned.
                    if (source is CurveElement curveElement)
                    {
                        geometry = RvtCurve.create(curveElement.GeometryCurve)!;
                    }
                    else
                    {
                        var curveCollector = new CurveCollector(false);
                        curveCollector.setConvertFromSymbolToInstanceCoordinates(true);
                        // Profiles
                        var options = new Options() { ComputeReferences = false, DetailLevel = ViewDetailLevel.Fine };
                        var crvs = curveCollector.collectGeometryObjects(source.get_Geometry(options))
                            .Select(it => it as Curve).ToList();
                        if (crvs.Count != 1)
                            return null;

                        geometry = RvtCurve.create(crvs.First());
                    }
                }
                
                if (null == geometry)
                    return null;

                // Every plain curve is turned into a horizontal projection parametrized by
                // HorizontalProjection; a failed projection yields null.
                var geoAx = InfraCurveFactory.CreateHorizontalProjectionAsGeoCurve (geometry, ParametrizationMode.HorizontalProjection, 0);
                if (null == geoAx)
                    return null;
                return geoAx;
            }
            /// <summary>
            /// Extracts a bridge axis geometry from a given element if it contains one.
            /// </summary>
            private Curve3d extractAxisGeometry (DirectShape source)
            {
                // Reads from m_element, which getBaseGeometry sets to the picked element before
                // this call, so it is the same element as source.
                Axis axisDefinition = AxisModeler.readAxisData (m_element);
                if (null == axisDefinition)
                    return null;
                // Update the location
                AxisModeler.setLocation(axisDefinition, m_element);
                m_axisData = axisDefinition;
                // Initialize supplementary data
                m_axisSupplement = AxisModeler.readSupplementaryAxisData (m_element);
                // Missing supplementary data is replaced by a default definition using the
                // ESTACIONAMIENTO coordinate system.
                if (null == m_axisSupplement)
                {
                    m_axisSupplement = new SupplementaryAxisDefinition();
                    m_axisSupplement.CoordinateSystem = CoordinateSystemType.ESTACIONAMIENTO;
                }

                // With alignment data, the plan view is turned into a geo curve. Otherwise the
                // axis curve is projected horizontally, starting at the plan-view station or at 0
                // when there is no plan view.
                m_algnmt = InfraCurveFactory.hasAlignmentData (axisDefinition.geometry)
                          ? InfraCurveFactory.computeSofGeoCurve (axisDefinition.geometry.plan_view, null)
                          : InfraCurveFactory.CreateHorizontalProjection (axisDefinition.geometry.curve, axisDefinition.geometry.plan_view?.station??0, ParametrizationMode.HorizontalProjection); //horizontal projection
                return m_algnmt;
            }

            /// <summary>
            /// Returns null when the curve pick or the point pick is cancelled, when the face
            /// cannot be built, or when the geometry is unusable, which also sets
            /// m_invalidGeometry. The result holds the unextended alignment raised to the element
            /// elevation and the base face. The extended alignment feeds only the cutting and
            /// approximation solids.
            /// </summary>
            protected override Tuple<IGeoCurve, List<Face>> getBaseGeometry()
            {
                (Element source, Reference rfElem) = selectAxisCurve (m_UIDocument);
                m_element = source;
                if (null == m_element)
                    return null;
                m_algnmt = extractGeometry (m_element, rfElem);
                if (null == m_algnmt)
                {
                    m_invalidGeometry = true;
                    return null;
                }

                // The interpolation distance is scaled by the alignment's domain length, and the
                // tolerance is reused for all conversions below.
                var (dist, tol) = getAccuracySettings (m_revitDocument, m_algnmt.domain().length());

                IGeoCurve origAlignment = InfraCurveFactory.toGeoCurve (m_algnmt,
                    true,
                    c_tol,
                    tol);
                
                // Get the height by the element
                double elevation = AxisModeler.getAxisElementEndPoint(m_element)?.Z ?? 0;
                // A non-zero elevation lifts the returned alignment to the height of the element's
                // end point; a missing end point counts as 0.
                if(!Math.isEqual(elevation, 0, c_tol))
                {
                    var transform = Transform.CreateTranslation(XYZ.BasisZ * elevation);
                    origAlignment = origAlignment.createTransformed(transform);
                }
                
                // Reference point
                XYZ point = InfraExtension.SelectPoint(m_UIDocument, InfraResources.Instance.Provider.GetString("SIX_GEOMETRYPROJECTOR_SELECT_POINT"));
                if (null == point)
                    return null;
                // The side of the picked point decides whether the cutting curves are reversed
                // below.
                m_reversedAxis = getCurveOrientation4View (point);
                
                Curve3d extendedAlignment;
                // With plan-view data, the start point is moved back along the normalized origin
                // direction by c_extLength, and a line of that length is added before and after
                // the original segments. Example: direction (3, 4) normalizes to (0.6, 0.8), so
                // the origin moves by (-0.6·E, -0.8·E) for E = c_extLength.
                if ((m_axisData != null) && InfraCurveFactory.hasAlignmentData(m_axisData.geometry))
                {
                    var versor = new UV(m_axisData.geometry.plan_view.origin.direction.x, m_axisData.geometry.plan_view.origin.direction.y).Normalize() * c_extLength;
                    PlanView hView = new PlanView ()
                    {
                        origin = new PlanViewOrigin()
                            {
                                direction = m_axisData.geometry.plan_view.origin.direction,
                                point = new brarerio.model.geometry.Point2()
                                {
                                    x = m_axisData.geometry.plan_view.origin.point.x - versor.U,
                                    y = m_axisData.geometry.plan_view.origin.point.y - versor.V
                                }
                            },
                            station = m_axisData.geometry.plan_view.station,
                            curves = new List<PlanViewCurve>()
                    };
                    hView.curves.Add (new PlanViewCurve()
                    {
                        length = c_extLength,
                        kind = PlanViewCurveKind.LINE
                    });
                    m_axisData.geometry.plan_view.curves.ForEach (cv => {
                        hView.curves.Add (new PlanViewCurve ()
                        {
                            length = cv.length,
                            kind = cv.kind,
                            start_radius = cv.start_radius,
                            end_radius = cv.end_radius
                        });
                    }
                    );
                    hView.curves.Add (new PlanViewCurve()
                    {
                        length = c_extLength,
                        kind = PlanViewCurveKind.LINE
                    });
                    extendedAlignment = InfraCurveFactory.computeSofGeoCurve (hView, null);
                }
                else
                {
                    // Otherwise the alignment is sampled at the accuracy tolerance, and one point
                    // is added before the first and after the last sample at c_extLength/10 along
                    // the end derivatives. The end tangents are duplicated so both lists stay the
                    // same length. With exactly four points (two samples plus the two added), a
                    // straight line from first to last replaces the NURBS interpolation.
                    var polygon = m_algnmt.getPolygonalApproximation (tol).ToList();
                    var paramenters = polygon.Select (pt => m_algnmt.getParamAtPoint (pt)).ToList();
                    var tangents = paramenters.Select (p => m_algnmt.getFirstDerivAtParam (p)).Select (pt => pt).ToList();
                    polygon.Insert (0, polygon.First() - tangents.First() * c_extLength/10);
                    polygon.Add (polygon.Last() + tangents.Last() * c_extLength/10);
                    tangents.Insert (0, tangents.First());
                    tangents.Add (tangents.Last());
                    extendedAlignment = (polygon.Count != 4)
                                        ? CurveFactory.NurbsByInterpolation (polygon, tangents)
                                        : Line3d.create (polygon.First(), polygon.Last());
                }
                
                IGeoCurve geoAlignment = InfraCurveFactory.toGeoCurve (extendedAlignment,
                    true,
                    c_tol,
                    tol);

                if (null == geoAlignment)
                    return null;
                // Keeps the unreversed direction for the approximation solid, which is reversed on
                // its own further down.
                IGeoCurve fwdAlignment = geoAlignment;

                if (m_reversedAxis)
                    geoAlignment = geoAlignment.createReversed();
                
                // Half-height of the cutting face: for example, an alignment shorter than
                // c_minHeigh uses c_minHeigh, and a longer one uses its domain length.
                double maxElevation =  System.Math.Max(c_minHeigh, m_algnmt.domain().length());
                Tuple<Face, Solid> baseFace = buildFaceOnAxis (geoAlignment, maxElevation, elevation);
                if (null == baseFace)
                    return null;
                // The lofted solid becomes the body subtracted during projection.
                m_substract = baseFace.Item2;
                
                // For the approximation solid
                PolyCurve approxExtendedAlignment = PolyCurve.create(GeomFunc.toLines(GeomFunc.toCurve(fwdAlignment, c_tol, false, 0.001),
                    System.Math.Abs(tol) + c_tol_poligonalApprox, false));
                if ((null == approxExtendedAlignment) || approxExtendedAlignment.Count > c_simplified_geo_upper_limit_curves)
                    return new Tuple<IGeoCurve, List<Face>>(origAlignment, new List<Face>() { baseFace.Item1 });
                // Reversed under the same condition as the main cutting curve, so both solids face
                // the same way.
                if (m_reversedAxis)
                    approxExtendedAlignment = approxExtendedAlignment.createReversed() as PolyCurve;
                var approxFace = buildFaceOnAxis (approxExtendedAlignment, maxElevation, elevation);
                if (null != approxFace)
                    m_approxSolid = approxFace;
                
                return new Tuple<IGeoCurve, List<Face>> (origAlignment, new List<Face>() { baseFace.Item1 });
            }


            /// <summary>
            /// Copies the curve up by len + elevation and down by elevation - len and lofts a solid
            /// between the two loops. For example, len 100 and elevation 5 put the loops at +105
            /// and -95. Polycurves are appended segment by segment, and other curves as one
            /// converted curve. Returns the solid's first face with the solid, or null when the
            /// loft gives no solid or no faces.
            /// </summary>
            private Tuple<Face, Solid> buildFaceOnAxis (IGeoCurve curve, double len, double? elevation)
            {
                double elev = elevation ?? 0;
                var up   = Transform.CreateTranslation (XYZ.BasisZ * (len + elev));
                var down = Transform.CreateTranslation (XYZ.BasisZ * (-len + elev));
                IGeoCurve curveUp = curve.createTransformed (up);
                IGeoCurve curveDown = curve.createTransformed (down);
                
                List<CurveLoop> loop = new List<CurveLoop>();
                var lp0 = new CurveLoop();
                if (curveUp is PolyCurve)
                {
                    (curveUp as PolyCurve)!.Curves.ForEach (cv => {
                        lp0.Append(cv);
                    });
                }
                else
                {
                    lp0.Append (curveUp.toCurve(1e-08, false, 0.001));
                }
                loop.Add (lp0);

                var lp1 = new CurveLoop();
                if (curveDown is PolyCurve)
                {
                    (curveDown as PolyCurve)!.Curves.ForEach (cv => {
                        lp1.Append(cv);
                    });
                }
                else
                {
                    lp1.Append (curveDown.toCurve(1e-08, false, 0.001));
                }
                loop.Add (lp1);

                Solid solid = GeometryCreationUtilities.CreateLoftGeometry(loop, new SolidOptions(ElementId.InvalidElementId, ElementId.InvalidElementId));
                if (null == solid || solid.Faces.Size == 0)
                    return null;

                Face baseFace = solid.Faces[0];
                return Tuple.Create (baseFace, solid);
            }
            
            /// <summary>
            /// Same loop construction as buildFaceOnAxis; the loft runs inside Task.FromResult, so
            /// it executes synchronously on the calling thread before the await.
            /// </summary>
            private async Task<Tuple<Face, Solid>> buildFaceOnAxisAsync (IGeoCurve curve, AlignmentCurve3d alignment, double len, double? elevation)
            {
                double elev = elevation ?? 0;
                var up   = Transform.CreateTranslation (XYZ.BasisZ * (len + elev));
                var down = Transform.CreateTranslation (XYZ.BasisZ * (-len + elev));
                IGeoCurve curveUp = curve.createTransformed (up);
                IGeoCurve curveDown = curve.createTransformed (down);
                
                List<CurveLoop> loop = new List<CurveLoop>();
                var lp0 = new CurveLoop();
                if (curveUp is PolyCurve)
                {
                    (curveUp as PolyCurve)!.Curves.ForEach (cv => {
                        lp0.Append(cv);
                    });
                }
                else
                {
                    lp0.Append (curveUp.toCurve(1e-08, false, 0.001));
                }
                loop.Add (lp0);

                var lp1 = new CurveLoop();
                if (curveDown is PolyCurve)
                {
                    (curveDown as PolyCurve)!.Curves.ForEach (cv => {
                        lp1.Append(cv);
                    });
                }
                else
                {
                    lp1.Append (curveDown.toCurve(1e-08, false, 0.001));
                }
                loop.Add (lp1);
                
                var solid = await CreateLoftGeometryAsync(loop);
                if (null == solid || solid.Faces.Size == 0)
                    return null;

                Face baseFace = solid.Faces[0];
                
                return Tuple.Create (baseFace, solid);
            }
            
            async Task<Solid> CreateLoftGeometryAsync(List<CurveLoop> loop)
            {
                var solid = await Task.FromResult(GeometryCreationUtilities.CreateLoftGeometry(loop,
                    new SolidOptions(ElementId.InvalidElementId, ElementId.InvalidElementId)));
                return solid;
            }
            
            /// <summary>
            /// Without an alignment, the element's model bounding box is used, else its box in the
            /// active 3D view or the first 3D view, else null. With an alignment, the box spans the
            /// tessellation points of m_curve and is widened downward and upward by the alignment's
            /// domain length.
            /// </summary>
            protected override BoundingBoxXYZ getDatumPlaneBoundingBox()
            {
                BoundingBoxXYZ bbox = new Autodesk.Revit.DB.BoundingBoxXYZ();
                if (null == m_algnmt)
                {
                    bbox = m_element.get_BoundingBox(null);
                    if (null != bbox)
                        return bbox;
                    // Try 3d View for views on Zero Level
                    bbox = m_element.get_BoundingBox(m_revitDocument.ActiveView is View3D ? m_revitDocument.ActiveView : m_revitDocument.getFirstView<View3D>());
                    if (null != bbox)
                        return bbox;
                    return null;
                }
                var axPt = m_curve.tessellate();
                bbox.Max = axPt.First();
                bbox.Min = bbox.Max;
                foreach (var pt in axPt)
                    bbox.insert (pt, true);
                
                // Extend the bounding box to the alignment domain
                var alDomain = m_algnmt.domain();
                bbox.Min = bbox.Min - XYZ.BasisZ * alDomain.length();
                bbox.Max = bbox.Max + XYZ.BasisZ * alDomain.length();
                return bbox;
            }
            
            /// <summary>
            /// Uses the axis name when axis data exists, otherwise the element name, behind a
            /// localized prefix, and makes it unique among the document's views.
            /// </summary>
            protected override string getViewName()
            {
                string axisName = (null != m_axisData) ? m_axisData.getAxisName() : m_element.Name;
                string theName = InfraResources.Instance.Provider.GetString ("SIX_GEOMETRYPROJECTOR_VIEW_PREFIX") + axisName;
                theName = InfraExtension.makeUniqueName<View>(m_revitDocument, theName);
                return theName;
            }

            /// <summary>
            /// Picks a point on an element through AxisCurveSelectionFilter; any exception,
            /// including the user cancelling the pick, returns (null, null).
            /// </summary>
            public static (Element element, Reference styleReference) selectAxisCurve (UIDocument uiDoc)
            {
                AxisCurveSelectionFilter selectionFilter = new AxisCurveSelectionFilter(uiDoc.Document);
                Reference reference;
                try
                {
                    reference = uiDoc.Selection.PickObject(ObjectType.PointOnElement, selectionFilter,
                        InfraResources.Instance.Provider.GetString("SIX_UNFOLDEDSECTION_SELECT_CURVE"));
                }
                catch (Exception)
                {
                    reference = null;
                    return (null, null);
                }
                Element elem = DocumentHelper.getElement(uiDoc.Document, reference);

                return (elem, reference);
            }
        }
}
