/*
 * Places a dimension annotation that follows an arbitrary curve in a view. Generate loads a
 * view-based detail family and renames it, then opens its family document. There the curve is
 * moved into the family's XY plane with its chord along +X, the family's detail curves are
 * replaced by that curve, and tick arrowheads are placed at both ends. Reference planes,
 * alignments and locked dimensions then tie the arrows and tangent lines to the curve ends. The
 * edited family is loaded back and closed, and a second project transaction inserts its second
 * type along the projected chord and writes the label length and offset parameters.
 */
using Autodesk.Revit.DB;
using BrareRio.DBUtils;
using BrareRio.Revit.Geometry;
using BrareRio.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Generate starts and commits its own transactions, so it must be called while no transaction
    /// is open on the view's document.
    /// </summary>
    public sealed class DimensionCreationHandler
    {
        #region Properties

        /// <summary>
        /// Its document is the project, and its ViewDirection and Origin define the plane onto
        /// which the chord is projected for the inserted instance.
        /// </summary>
        private readonly View m_activeView;
        private Document RevitDocument => m_activeView.Document;

        #endregion // Properties

        #region Constructors

        public DimensionCreationHandler(View view)
        {
            m_activeView = view;
        }

        #endregion // Constructors

        #region Methods

        /// <summary>
        /// dimValue is written to the instance's "Dimension_Lenght" parameter, separately from the
        /// geometric length set inside the family, and a null curve returns with no change.
        /// </summary>
        public void Generate(Curve dimCurve, double dimValue)
        {
            if (dimCurve == null)
            {
                return;
            }

            // Errors are written to the console and rethrown, so a rename already committed by the
            // first transaction stays in place while the caller still gets the exception.
            try
            {
                Family family;
                using (var t = new Transaction(RevitDocument, "Load the family"))
                {
                    t.Start();
                    family = GetDimensionDetailFamily();

                    // Appending a new GUID gives the family a name that differs on every call
                    // before it is edited and reloaded for this curve.
                    family.Name += Guid.NewGuid().ToString();

                    t.Commit();
                }

                // Runs between the two project transactions, with none open, because it opens,
                // edits and reloads the family through its own document.
                family = CreateFreeFormDimensionFamily(family, dimCurve);

                using (
                    var t =
                        new Transaction(RevitDocument, "Insert the instance"))
                {
                    t.Start();

                    // The instance uses the family's second type, not its first.
                    var symbol = GetActiveSymbol(family);
                    var p0 = dimCurve.GetEndPoint(0);
                    var p1 = dimCurve.GetEndPoint(1);
                    var dimensionSymbol = InsertDimensionSymbol(symbol, p0, p1);
                    var parameter = dimensionSymbol.LookupParameter(

                        "Dimension_Lenght");
                    parameter.Set(dimValue);
                    // Example: for a straight curve, the midpoint of the chord projects onto
                    // itself, so offset is 0 and the sign test does not matter.
                    var middlePoint = 0.5 * (p0 + p1);
                    var projectPoint = dimCurve.Project(middlePoint).XYZPoint;
                    var offset = middlePoint.DistanceTo(projectPoint);
                    var offsetParameter = dimensionSymbol.LookupParameter(

                        "Label_DimensionLine_offset");
                    // The sign is taken relative to the chord direction: a curve point to the right
                    // of the chord, seen from the view, makes the offset negative.
                    if ((p1 - p0).CrossProduct(projectPoint - middlePoint).DotProduct(m_activeView.ViewDirection) < 0)
                    {
                        offset = -offset;
                    }

                    offsetParameter.Set(offset);

                    t.Commit();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// Falls back to the first ViewPlan when the document reports no active view; all
        /// family-side helpers get their view this way.
        /// </summary>
        private static View GetActiveView(Document document)
        {
            return document.ActiveView ?? ViewHelper.getFirstView<ViewPlan>(document);
        }

        /// <summary>
        /// Builds a detail line starting at the curve end and running along the curve's tangent
        /// there, by copying the reference line whose length matches the value below; returns null
        /// if no such line exists.
        /// </summary>
        private static DetailLine GetTangentModelLine(Curve curve, Document familyDocument, int end)
        {
            var referenceLine = ReferenceLineCollector.Collect(familyDocument);
            // The template's reference line is picked by its length, within 0.00001 of 1/3.048.
            var modelLine = referenceLine.FirstOrDefault(o => BrareRio.Utils.Math.isAlmostEqualTo(o.GeometryCurve.Length, 1 / 3.048, 0.00001)) as ModelLine;
            if (modelLine == null) return null;

            var tangentLine = Duplicate<DetailLine>(modelLine);

            var direction = curve.ComputeDerivatives(end, true).BasisX;
            var point = curve.GetEndPoint(end);

            // The tangent at parameter 1 points away from the curve, so it is flipped; at both
            // ends the line then starts at the end point and heads back along the curve.
            if (end == 1)
            {
                direction = -direction;
            }

            // Bounding the unbound line to parameters 0..5 gives a segment five units long
            // starting at the end point.
            var lengthLine = Line.CreateUnbound(point, direction);
            lengthLine.MakeBound(0, 5);

            tangentLine.SetGeometryCurve(lengthLine, false);

            familyDocument.Regenerate();

            return tangentLine;
        }

        /// <summary>
        /// Copies the element in place (zero translation) in its own document and returns the first
        /// copy cast to T, or null if the copy is not a T.
        /// </summary>
        private static T Duplicate<T>(Element referenceLine) where T : Element
        {
            var document = referenceLine.Document;
            var tangentIds = ElementTransformUtils.CopyElements(document, new List<ElementId> { referenceLine.Id }, XYZ.Zero);
            document.Regenerate();
            return document.GetElement(tangentIds.FirstOrDefault()) as T;
        }

        /// <summary>
        /// Reads the element's geometry in the active view with references computed and hidden
        /// objects included, so the returned curves carry references that can be used for
        /// alignments; ApplyConstraints treats the first result as the dimension curve and the last
        /// as its perpendicular line.
        /// </summary>
        private static IList<GeometryObject> ExtractCurves(Element detailCurve)
        {
            var view = GetActiveView(detailCurve.Document);
            var option = new Options
            {
                IncludeNonVisibleObjects = true,
                ComputeReferences = true,
                View = view
            };

            var geomElem = detailCurve.get_Geometry(option);

            var curveCollector = new CurveCollector(expandInstanceGeom: true);
            return curveCollector.collectGeometryObjects(geomElem);
        }

        /// <summary>
        /// Returns the first element of class T whose name matches exactly, or null if none does.
        /// </summary>
        private static T GetElement<T>(Document document, string name) where T : Element
        {
            var collector = new FilteredElementCollector(document);
            var collection = collector.OfClass(typeof(T)).ToElements();
            return collection.FirstOrDefault(o => (o.Name == name)) as T;
        }

        /// <summary>
        /// Called inside the first project transaction in Generate.
        /// </summary>
        private Family GetDimensionDetailFamily()
        {
            var familyName = InfraExtension.getDimensionDetailName();
            return InfraExtension.getViewBasedFamily(RevitDocument, familyName);
        }

        /// <summary>
        /// The tangent is evaluated with normalized parameters, so 0.0 is the start and 1.0 the
        /// end.
        /// </summary>
        private static XYZ CurveDirection(Curve curve, double parameter)
        {
            return curve.ComputeDerivatives(parameter, true).BasisX;
        }

        /// <summary>
        /// Counterclockwise angle from +X about +Z in [0, 2π); for example (0,1,0) gives π/2 and
        /// (1,0,0) gives 0.
        /// </summary>
        private static double ToAngle(XYZ direction)
        {
            var angle = XYZ.BasisX.AngleOnPlaneTo(direction, XYZ.BasisZ);
            return angle;
        }

        /// <summary>
        /// Moves the start point to the origin and rotates about Z so the chord from start to end
        /// points along +X.
        /// </summary>
        private static Curve TransformCurve(Curve curve)
        {
            var translation = -curve.GetEndPoint(0);
            var translationTransformation = Transform.CreateTranslation(translation);

            var p0 = curve.GetEndPoint(0);
            var p1 = curve.GetEndPoint(1);

            // Example: p0=(2,3,0), p1=(2,5,0) gives p0-p1 at 3π/2, so refAngle is -π/2; after
            // translation the end is (0,2,0), and rotating it by -π/2 gives (2,0,0).
            var refAngle = System.Math.PI - XYZ.BasisX.AngleOnPlaneTo((p0 - p1), XYZ.BasisZ);

            var rotationTransformation = Transform.CreateRotation(XYZ.BasisZ, refAngle);

            return curve.CreateTransformed(rotationTransformation.Multiply(translationTransformation));
        }

        /// <summary>
        /// Turns the element half a turn about an axis through point along the active view's
        /// direction.
        /// </summary>
        private static void RotateArrow(Element arrow, XYZ point)
        {
            var document = arrow.Document;
            var view = GetActiveView(document);
            var axis = Line.CreateUnbound(point, view.ViewDirection);
            ElementTransformUtils.RotateElement(document, arrow.Id, axis, System.Math.PI);
        }

        /// <summary>
        /// Takes the second type id in the family's list; the first type is skipped.
        /// </summary>
        private FamilySymbol GetActiveSymbol(Family family)
        {
            var symbolId = family.GetFamilySymbolIds().Skip(1).FirstOrDefault();
            return DocumentHelper.getElement<FamilySymbol>(RevitDocument, symbolId);
        }

        /// <summary>
        /// Returns null when there is no symbol or when the chord cannot be projected onto the view
        /// plane.
        /// </summary>
        private FamilyInstance InsertDimensionSymbol(FamilySymbol symbol, XYZ p1, XYZ p2)
        {
            if (symbol == null) return null;
            if (!symbol.IsActive)
            {
                symbol.Activate();
            }
            var projectedLine = Line.CreateBound(p1, p2);
            var plane = Plane.CreateByNormalAndOrigin(m_activeView.ViewDirection, m_activeView.Origin);
            // The chord is flattened onto the target view's plane through its origin before it
            // becomes the line-based instance's location.
            projectedLine = GeomFunc.ProjectToPlane(projectedLine, plane, 1e-08) as Line;
            return (null == projectedLine) ? null : RevitDocument.Create.NewFamilyInstance(projectedLine, symbol, m_activeView);
        }

        /// <summary>
        /// Edits the family so its geometry matches planarCurve, loads it back into the project and
        /// closes the family document without saving; returns null if the close fails.
        /// </summary>
        private Family CreateFreeFormDimensionFamily(Family family, Curve planarCurve)
        {
            var manager = new FamilyDocumentManager();
            var document = manager.editFamily(RevitDocument, family);
            using (var t = new Transaction(document, "Create curved dimension family"))
            {
                t.Start();

                // The curve is first mapped from the target view's plane into the family's XY
                // plane, then normalized by TransformCurve.
                var curveOriginalPlane = Plane.CreateByNormalAndOrigin(m_activeView.ViewDirection, m_activeView.Origin);
                var newPlane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);
                var transform = GeomFunc.matchTransformation(curveOriginalPlane, newPlane);
                planarCurve = planarCurve.CreateTransformed(transform);
                planarCurve = TransformCurve(planarCurve);
                // Shifts the curve so its start lies at Z = 0; for a start at Z = 0.2 the
                // translation is (0, 0, -0.2).
                var zTransform = Transform.CreateTranslation(new XYZ(0, 0, newPlane.Origin.Z - planarCurve.GetEndPoint(0).Z));
                planarCurve = planarCurve.CreateTransformed(zTransform);

                var refPlane = GetElement<ReferencePlane>(document, "Left");
                // The driven length parameter is set to the end point's distance from the "Left"
                // reference plane, so the family's length dimension fits the transformed curve.
                var dimLength = GeometryHelper.distanceToPlane(refPlane.GetPlane(), planarCurve.GetEndPoint(1));

                var manager2 = document.FamilyManager;
                var dimLengthParam = manager2.get_Parameter(BuiltInParameter.LINE_LENGTH_DRIVEN_DIMENSIONAL_DEPENDENCY_1);
                manager2.Set(dimLengthParam, dimLength);
                var offsetParam = manager2.get_Parameter("Offset Dimension Line");
                manager2.Set(offsetParam, 0.0);

                var collector = new FilteredElementCollector(document);
                var detailCurves = collector.OfClass(typeof(CurveElement))
                                          .Where(o => o is DetailCurve)
                                          .Select(o => o.Id).ToList();
                // Every detail curve in the family is deleted, so the new curve is the only one
                // left.
                document.Delete(detailCurves);

                var eline = document.FamilyCreate.NewDetailCurve(GetActiveView(document), planarCurve);

                collector = new FilteredElementCollector(document);
                // If the tick family is not found, tickEnd stays null and is passed as is to
                // CreateArrowhead.
                var tickEnd = collector.OfClass(typeof(FamilySymbol)).OfType<FamilySymbol>().FirstOrDefault(o => o.FamilyName == "BrareRio_AnnotationSymbol_Tick_End");
                tickEnd?.Activate();
                var p0 = planarCurve.GetEndPoint(0);
                var a0 = ToAngle(CurveDirection(planarCurve, 0.0));
                var startArrow = CreateArrowhead(tickEnd, p0, a0);
                var p1 = planarCurve.GetEndPoint(1);
                var a1 = ToAngle(CurveDirection(planarCurve, 1.0));
                var endArrow = CreateArrowhead(tickEnd, p1, a1);
                ApplyConstraints(eline, startArrow, endArrow);
                var endPoint = planarCurve.GetEndPoint(1);
                // The end arrow is turned half a turn after the constraints are applied, so it
                // faces the opposite way from the start arrow.
                RotateArrow(endArrow, endPoint);
                document.Regenerate();
                t.Commit();
            }

            family = manager.loadFamily(RevitDocument, document);
            var success = document.Close(false);
            return (!success) ? null : family;
        }

        /// <summary>
        /// Must run inside the family document's open transaction, after both arrows exist, because
        /// it creates reference planes, tangent lines and alignments that refer to them.
        /// </summary>
        private static void ApplyConstraints(DetailCurve detailCurve, FamilyInstance startArrow, FamilyInstance endArrow)
        {
            var points = ExtractCurves(detailCurve);
            var curve = points.FirstOrDefault() as Curve;
            var perpendicularLine = points.LastOrDefault() as Line;

            // Without both the curve and its perpendicular line nothing is constrained.
            if (curve == null || perpendicularLine == null) return;

            var familyDocument = detailCurve.Document;
            var view = GetActiveView(familyDocument);

            var shapeHandle = GetElement<ReferencePlane>(familyDocument, "BrareRio_ShapeHandle");
            Reference shaphHandleReference = null;
            if (shapeHandle != null)
            {
                shaphHandleReference = shapeHandle.GetReference();
            }

            if (shaphHandleReference != null)
            {
                familyDocument.FamilyCreate.NewAlignment(view, perpendicularLine.Reference, shaphHandleReference);
            }

            // Planes at +π/2 at the start and -π/2 at the end both stand normal to the curve at
            // its ends.
            var startPerpendicularReferencePlane = CreateReferencePlane(curve, familyDocument, System.Math.PI / 2.0, 0);
            var endPerpendicularReferencePlane = CreateReferencePlane(curve, familyDocument, -System.Math.PI / 2.0, 1);

            if (startPerpendicularReferencePlane != null)
            {
                familyDocument.FamilyCreate.NewAlignment(view, curve.GetEndPointReference(0), startPerpendicularReferencePlane.GetReference());
            }
            if (endPerpendicularReferencePlane != null)
            {
                familyDocument.FamilyCreate.NewAlignment(view, curve.GetEndPointReference(1), endPerpendicularReferencePlane.GetReference());
            }

            // Arrow references are looked up by name and may be null; each alignment below runs
            // only when both of its references exist.
            var startArrowVerticalProtectionReference = startArrow.GetReferenceByName("BrareRio_ArrowVerticalReference");
            var startArrowHorizontalProtectionReference = startArrow.GetReferenceByName("BrareRio_ArrowHorizontalReference");
            var endArrowVerticalProtectionReference = endArrow.GetReferenceByName("BrareRio_ArrowVerticalReference");
            var endArrowHorizontalProtectionReference = endArrow.GetReferenceByName("BrareRio_ArrowHorizontalReference");
            if (startArrowVerticalProtectionReference != null && startPerpendicularReferencePlane != null)
            {
                familyDocument.FamilyCreate.NewAlignment(view, startArrowVerticalProtectionReference, startPerpendicularReferencePlane.GetReference());
            }
            if (endArrowVerticalProtectionReference != null && endPerpendicularReferencePlane != null)
            {
                familyDocument.FamilyCreate.NewAlignment(view, endArrowVerticalProtectionReference, endPerpendicularReferencePlane.GetReference());
            }

            // Each tangent line starts at its curve end, so its start point is aligned to the
            // shape handle and to that end's perpendicular plane.
            var startTangentLine = GetTangentModelLine(curve, familyDocument, 0);
            var endTangentLine = GetTangentModelLine(curve, familyDocument, 1);

            if (shaphHandleReference != null)
            {
                if (startTangentLine != null)
                {
                    familyDocument.FamilyCreate.NewAlignment(view, startTangentLine.GeometryCurve.GetEndPointReference(0), shaphHandleReference);
                }
                if (endTangentLine != null)
                {
                    familyDocument.FamilyCreate.NewAlignment(view, endTangentLine.GeometryCurve.GetEndPointReference(0), shaphHandleReference);
                }
            }

            if (startTangentLine != null && startPerpendicularReferencePlane != null)
            {
                familyDocument.FamilyCreate.NewAlignment(view, startTangentLine.GeometryCurve.GetEndPointReference(0), startPerpendicularReferencePlane.GetReference());
            }
            if (endTangentLine != null && endPerpendicularReferencePlane != null)
            {
                familyDocument.FamilyCreate.NewAlignment(view, endTangentLine.GeometryCurve.GetEndPointReference(0), endPerpendicularReferencePlane.GetReference());
            }

            // Each tangent line is locked against its end's perpendicular plane before the arrows'
            // horizontal references are aligned to the tangent lines.
            Lock(endPerpendicularReferencePlane, endTangentLine);
            Lock(startPerpendicularReferencePlane, startTangentLine);
            if (endArrowHorizontalProtectionReference != null && endTangentLine != null)
            {
                familyDocument.FamilyCreate.NewAlignment(view, endArrowHorizontalProtectionReference, endTangentLine.GeometryCurve.Reference);
            }
            if (startArrowHorizontalProtectionReference != null && startTangentLine != null)
            {
                familyDocument.FamilyCreate.NewAlignment(view, startArrowHorizontalProtectionReference, startTangentLine.GeometryCurve.Reference);
            }
        }

        /// <summary>
        /// Adds a locked dimension between the plane and a new line perpendicular to the tangent
        /// line at its far end; does nothing unless both exist and the tangent is a straight line.
        /// </summary>
        private static void Lock(ReferencePlane perpendicularReferencePlane, CurveElement tangentLine)
        {
            if (perpendicularReferencePlane == null || tangentLine == null) return;
            if (!(tangentLine.GeometryCurve is Line)) return;

            var revitDocument = tangentLine.Document;
            var view = GetActiveView(revitDocument);

            Line perpendicularLine;
            if ((perpendicularLine = CreatePerpendicularLine(tangentLine).GeometryCurve as Line) == null)
            {
                return;
            }

            var references = new ReferenceArray();
            references.Append(perpendicularLine.Reference);
            references.Append(perpendicularReferencePlane.GetReference());

            // The dimension line passes through the perpendicular line's far end and runs parallel
            // to the tangent.
            var d = revitDocument.FamilyCreate.NewDimension(view, Line.CreateUnbound(perpendicularLine.GetEndPoint(1), ((Line) tangentLine.GeometryCurve).Direction), references);
            d.IsLocked = true;
        }

        /// <summary>
        /// Copies the tangent line and, when it is straight, replaces the copy's geometry with a
        /// unit-length segment from the tangent's far end, turned a quarter turn about the view
        /// direction; otherwise the copy keeps the tangent's geometry.
        /// </summary>
        private static DetailLine CreatePerpendicularLine(CurveElement tangentLine)
        {
            var revitDocument = tangentLine.Document;
            var view = GetActiveView(revitDocument);

            var tangentCurve = tangentLine.GeometryCurve as Line;

            var perpendicularLine = Duplicate<DetailLine>(tangentLine);
            if (tangentCurve != null)
            {
                var transform = Transform.CreateRotationAtPoint(view.ViewDirection, System.Math.PI / 2.0, tangentCurve.GetEndPoint(1));

                perpendicularLine.GeometryCurve = Line.CreateBound(tangentCurve.GetEndPoint(1), tangentCurve.GetEndPoint(1) + transform.OfVector(tangentCurve.Direction));
            }
            revitDocument.Regenerate();

            return perpendicularLine;
        }

        /// <summary>
        /// Makes a reference plane through the curve end that holds the view direction and the
        /// curve's tangent turned by angle about that direction.
        /// </summary>
        private static ReferencePlane CreateReferencePlane(Curve curve, Document familyDocument, double angle, int end)
        {
            var view = GetActiveView(familyDocument);
            var direction = curve.ComputeDerivatives(end, true).BasisX;
            var point = curve.GetEndPoint(end);
            var rotationTransformation = Transform.CreateRotationAtPoint(view.ViewDirection, angle, point);
            // Example: end at (0,0,0), tangent (1,0,0), view direction (0,0,1), angle π/2: (1,0,0)
            // turns to (0,1,0), so the plane holds the Y and Z axes, which is x = 0, normal to the
            // tangent.
            var referencePlane = familyDocument.FamilyCreate.NewReferencePlane(rotationTransformation.OfPoint(point + direction), point, view.ViewDirection, view);
            familyDocument.Regenerate();
            return referencePlane;
        }

        /// <summary>
        /// Places the symbol at point in the active view and turns it about a vertical axis through
        /// that point by the given angle.
        /// </summary>
        private static FamilyInstance CreateArrowhead(FamilySymbol arrowheadSymbol, XYZ point, double angle)
        {
            var revitDocument = arrowheadSymbol.Document;
            var view = GetActiveView(revitDocument);
            var familyInstance = revitDocument.FamilyCreate.NewFamilyInstance(point, arrowheadSymbol, view);
            // ToAngle returns values in [0, 2π), so only an angle of exactly 0 skips the rotation.
            if (angle > 0)
            {
                var axis = Line.CreateBound(point, new XYZ(point.X, point.Y, 1));
                familyInstance.Location.Rotate(axis, angle);
            }

            // When a parameter element named "TypeSelector_Tick_End" exists, its id is written
            // into the instance's type parameter.
            var collector = new FilteredElementCollector(revitDocument);
            var typeSelectorTickEnd = collector.OfClass(typeof(ParameterElement))
                                             .OfType<ParameterElement>()
                                             .FirstOrDefault(o => o.Name == "TypeSelector_Tick_End");
            if (typeSelectorTickEnd != null)
            {
                Parameters.setParameter(familyInstance, BuiltInParameter.ELEM_TYPE_PARAM, typeSelectorTickEnd.Id);
            }

            return familyInstance;
        }

        #endregion

        /// <summary>
        /// Collects Reference Lines from document.
        /// </summary>
        private static class ReferenceLineCollector
        {
            /// <summary>
            /// Collects all reference lines which have <see cref="Curve"/> type in the document.
            /// </summary>
            /// <param name="document"> The document. </param>
            /// <returns> Reference Lines. </returns>
            public static IEnumerable<ModelCurve> Collect(Document document)
            {
                // ToList builds the list once, so the filter is not run again each time the result
                // is enumerated.
                var collector = new FilteredElementCollector(document);
                return collector
                    .OfClass(typeof(CurveElement))
                    .OfType<ModelCurve>()
                    .Where(o => o.IsReferenceLine)
                    .ToList();
            }
        }
    }
}
