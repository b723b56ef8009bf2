/*
 * Drives the shop drawing jobs on a small model axis. The jobs covered are the axis and edge
 * dimension commands, the curved dimension handler, placement sections and grids, the station
 * split and the grid pick of the unfolded view. axisData builds the alignment model, and
 * installDimensionFamily writes the dimension family and its tick symbol next to the add-in
 * assembly. projectWithPlanView gives a project whose active view receives the dimensions, and the
 * nested command subclasses open protected entry points to the tests. Every dimension test
 * reinstalls the family first, overwriting the files, so those tests do not lean on each other's
 * order.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.Infra;
using brarerio.model.bridge;
using Xunit;
using Placement = brarerio.model.bridge.Placement;

namespace BrareRio.Tests
{
    // Shop drawings below their dialogs. The section, grid, plan view, annotation and elevation
    // point jobs hand their stationing (ShopDrawingStationing, whose placements are
    // AlignmentOptions.PlacementItem, a class nested in a WPF control) to ShopDrawingEngine, and the
    // unfolded views read AxisApproximationData (a WPF field): under Mono those are tested below them.
    public class ShopDrawingJobTests
    {
        // 100 m straight along X, then 100 m on a 300 m radius; it rises 2 % from 10 m.
        static Axis axisData()
        {
            var axis = new Axis { uid = "A1" };
            // direction.x = 1 sets the plan off along +X.
            axis.geometry.plan_view.origin.direction.x = 1;
            axis.geometry.plan_view.curves.Add(new PlanViewCurve { kind = PlanViewCurveKind.Line, length = 100 });
            axis.geometry.plan_view.curves.Add(new PlanViewCurve { kind = PlanViewCurveKind.Arc, length = 100, start_radius = 300 });
            axis.geometry.elevation_view.start_elevation = 10;
            axis.geometry.elevation_view.points.Add(new ElevationViewPoint { station = 0, height = 0 });
            // Heights are offsets from start_elevation: 4 over 200 is the 2 % grade.
            axis.geometry.elevation_view.points.Add(new ElevationViewPoint { station = 200, height = 4 });
            // P1 at station 20 lies on the straight; P2 at 150 lies 50 into the arc.
            axis.placements.Add(new Placement { id = "P1", uid = "uP1", station = 20 });
            axis.placements.Add(new Placement { id = "P2", uid = "uP2", station = 150 });
            return axis;
        }

        static UIDocument projectWithPlanView()
        {
            var doc = new Document();
            // Takes the first floor plan view type, puts a plan on a new level at 0 and makes it
            // the active view, where the dimension jobs place their instances.
            var planType = new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>().First(t => t.ViewFamily == ViewFamily.FloorPlan);
            doc.ActiveView = ViewPlan.Create(doc, planType.Id, Level.Create(doc, 0).Id);
            return new UIDocument(doc);
        }

        // The curved dimension family that the add-in's data folder holds: two types, the "Left"
        // plane, the tick symbol and the length and offset parameters the handler sets.
        static void installDimensionFamily()
        {
            // The folder is data\detail beside the assembly holding InfraExtension; it is created
            // if absent so SaveAs has somewhere to write.
            var folder = Path.Combine(Path.GetDirectoryName(typeof(InfraExtension).Assembly.Location), "data" + "\\" + "detail");
            Directory.CreateDirectory(folder);
            // The tick symbol is saved first because the dimension family loads it from its saved
            // path below.
            var tick = new Document { IsFamilyDocument = true };
            tick.SaveAs(Path.Combine(folder, "BrareRio_AnnotationSymbol_Tick_End.rfa"), new SaveAsOptions { OverwriteExistingFile = true });
            var family = projectWithPlanView().Document;
            family.IsFamilyDocument = true;
            family.LoadFamily(tick.PathName, out _);
            family.FamilyCreate.NewReferencePlane(XYZ.Zero, XYZ.BasisY, XYZ.BasisZ, family.ActiveView).Name = "Left";
            family.FamilyManager.NewType("Straight");
            family.FamilyManager.NewType("Curved");
            // The last argument marks instance parameters: the offset is a type parameter, while
            // the length and label offset are per instance.
            family.FamilyManager.AddParameter("Offset Dimension Line", BuiltInParameterGroup.INVALID, ParameterType.Length, false);
            family.FamilyManager.AddParameter("Dimension_Lenght", BuiltInParameterGroup.INVALID, ParameterType.Length, true);
            family.FamilyManager.AddParameter("Label_DimensionLine_offset", BuiltInParameterGroup.INVALID, ParameterType.Length, true);
            family.SaveAs(Path.Combine(folder, "BrareRio_SBM_Detail_Dimension_Curved.rfa"), new SaveAsOptions { OverwriteExistingFile = true });
        }

        class AxisDimension : AxisDimensionCmd
        {
            /// <summary>
            /// Runs the command body through subExecute with command data built on the document's
            /// application and no element set.
            /// </summary>
            public Result run(UIDocument uiDoc, ref string message) => subExecute(new ExternalCommandData(uiDoc.Application), ref message, null);
        }

        class EdgeDimension : EdgeDimensionCmd
        {
            public Result run(UIDocument uiDoc, ref string message) => subExecute(new ExternalCommandData(uiDoc.Application), ref message, null);
        }

        /// <summary>
        /// Every family instance in the document; the projects here hold none before a job runs,
        /// which the Single checks rely on.
        /// </summary>
        static List<FamilyInstance> dimensions(Document doc) =>
            new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().ToList();

        static Grid gridAcrossAxisAt(Document doc, double station)
        {
            // Uses the plan view alone: Origin is the point at the station and BasisX its tangent.
            var at = InfraCurveFactory.getDerivativesAtStation(InfraCurveFactory.computeSofGeoCurve(axisData().geometry.plan_view, null), station);
            // Crossing the tangent with Z gives the horizontal normal to the axis; the factor 20
            // carries the grid past the axis on both sides.
            var across = at.BasisX.CrossProduct(XYZ.BasisZ) * 20;
            return Grid.Create(doc, Line.CreateBound(at.Origin - across, at.Origin + across));
        }

        [Fact]
        public void AxisDimensionMeasuresAlongTheAxisBetweenThePickedGridsOnThePickedSide()
        {
            installDimensionFamily();
            var uiDoc = projectWithPlanView();
            var doc = uiDoc.Document;
            var axis = AxisTestData.axisElement(doc, axisData());
            var straight = gridAcrossAxisAt(doc, 30);
            var onArc = gridAcrossAxisAt(doc, 150);
            // A grid at y = 50 from x = 0 to 100 lies beside the straight part and never meets the
            // axis.
            var alongside = Grid.Create(doc, Line.CreateBound(new XYZ(0, 50, 0), new XYZ(100, 50, 0)));

            // The axis is picked first, then the grids arc-first, yet the dimension starts at the
            // lower station; the point (50, 5) sets the side and distance of the dimension line.
            uiDoc.Selection.SetReferences(new List<Reference> { new Reference(axis), new Reference(onArc), new Reference(straight) });
            uiDoc.Selection.SetPoints(new List<XYZ> { new XYZ(50, 5, 0) });
            string message = "";
            Assert.Equal(Result.Succeeded, new AxisDimension().run(uiDoc, ref message));

            var dimension = Assert.Single(dimensions(doc));
            Assert.Equal(doc.ActiveView.Id, dimension.OwnerViewId);
            // 120 is the station difference 150 - 30, measured along the axis through the arc
            // part; the line starts at station 30, moved 5 toward the picked point.
            Assert.Equal(120, dimension.LookupParameter("Dimension_Lenght").AsDouble(), 6);
            Assert.True(((LocationCurve)dimension.Location).Curve.GetEndPoint(0).IsAlmostEqualTo(new XYZ(30, 5, 0)));

            // A grid that does not cross the axis is dropped: the dimension runs on to the axis end.
            uiDoc.Selection.SetReferences(new List<Reference> { new Reference(axis), new Reference(alongside), new Reference(onArc) });
            uiDoc.Selection.SetPoints(new List<XYZ> { new XYZ(50, 5, 0) });
            Assert.Equal(Result.Succeeded, new AxisDimension().run(uiDoc, ref message));
            // The newest instance has the highest id; it spans 200 - 150 = 50 from the arc grid to
            // the axis end.
            Assert.Equal(50, dimensions(doc).OrderBy(d => d.Id.IntegerValue).Last().LookupParameter("Dimension_Lenght").AsDouble(), 6);
        }

        [Fact]
        public void EdgeDimensionMeasuresThePickedEdgeBesideIt()
        {
            installDimensionFamily();
            var uiDoc = projectWithPlanView();
            var doc = uiDoc.Document;
            // A 10 by 4 rectangle centred on the origin at height z; lofting two of them gives a
            // box 3 high.
            CurveLoop rectangle(double z) => CurveLoop.Create(new List<Curve> {
                Line.CreateBound(new XYZ(-5, -2, z), new XYZ(5, -2, z)), Line.CreateBound(new XYZ(5, -2, z), new XYZ(5, 2, z)),
                Line.CreateBound(new XYZ(5, 2, z), new XYZ(-5, 2, z)), Line.CreateBound(new XYZ(-5, 2, z), new XYZ(-5, -2, z)) });
            var box = DirectShape.CreateElement(doc, new ElementId(BuiltInCategory.OST_GenericModel));
            box.SetShape(new List<GeometryObject> { GeometryCreationUtilities.CreateLoftGeometry(new List<CurveLoop> { rectangle(0), rectangle(3) },
                new SolidOptions(ElementId.InvalidElementId, ElementId.InvalidElementId)) });
            // References are computed so the edge carries one; the edge chosen tessellates only to
            // (-5, -2, 0) and (5, -2, 0), the bottom front edge of length 10.
            var edge = box.get_Geometry(new Options { ComputeReferences = true }).OfType<Solid>().Single().Edges.Cast<Edge>()
                .First(e => e.Tessellate().All(q => q.IsAlmostEqualTo(new XYZ(-5, -2, 0)) || q.IsAlmostEqualTo(new XYZ(5, -2, 0))));

            uiDoc.Selection.SetReferences(new List<Reference> { edge.Reference });
            uiDoc.Selection.SetPoints(new List<XYZ> { new XYZ(0, -6, 0) });
            string message = "";
            Assert.Equal(Result.Succeeded, new EdgeDimension().run(uiDoc, ref message));

            var dimension = Assert.Single(dimensions(doc));
            Assert.Equal(10, dimension.LookupParameter("Dimension_Lenght").AsDouble(), 6);
            var line = ((LocationCurve)dimension.Location).Curve;
            // The line keeps the edge's x range and takes the picked point's y.
            Assert.True(line.GetEndPoint(0).IsAlmostEqualTo(new XYZ(-5, -6, 0)) && line.GetEndPoint(1).IsAlmostEqualTo(new XYZ(5, -6, 0)));
        }

        [Fact]
        public void ACurvedDimensionDrawnRightToLeftHasItsLabelOnTheSideTheCurveBulgesTo()
        {
            installDimensionFamily();
            var doc = projectWithPlanView().Document;

            // An arc through (5, 2) drawn from (10, 0) to (0, 0): the bulge lies to the right of the chord.
            new DimensionCreationHandler(doc.ActiveView).Generate(Arc.Create(new XYZ(10, 0, 0), new XYZ(0, 0, 0), new XYZ(5, 2, 0)), 10);

            // The label offset is -2: the arc rises 2 above its chord at the middle, and for this
            // right-to-left drawing the value is negative.
            Assert.Equal(-2, Assert.Single(dimensions(doc)).LookupParameter("Label_DimensionLine_offset").AsDouble(), 6);
        }

        [Fact]
        public void DimensionJobsWithNothingPickedFailAndMakeNothing()
        {
            installDimensionFamily();
            var uiDoc = projectWithPlanView();
            AxisTestData.axisElement(uiDoc.Document, axisData());
            string message = "";

            // The axis element exists but nothing is selected, so both commands fail.
            Assert.Equal(Result.Failed, new AxisDimension().run(uiDoc, ref message));
            Assert.Equal(Result.Failed, new EdgeDimension().run(uiDoc, ref message));
            Assert.Empty(dimensions(uiDoc.Document));
        }

        // The placements on the axis as ShopDrawingEngine makes them for its sections and grids.
        static List<BrareRio.Analysis.Placement> placementsOnAxis(Axis axis) =>
            axis.placements.Zip(InfraCurveFactory.getPlacementCoordinateSystem(axis.placements, axis.geometry), (p, system) =>
                BrareRio.Analysis.Placement.createFromSofPlacement("A", p.id, p.uid, p.station, system,
                    BrareRio.Analysis.Placement.Properties.Support, -InfraCurveFactory.CoordinateSystem.BasisZ)).ToList();

        [Fact]
        public void SectionsStandAtThePlacementStationsLookingAlongTheAxis()
        {
            var doc = new Document();
            var axis = axisData();
            // The full geometry, plan and elevation, unlike the plan-only curve used for the grids
            // above; sections are compared with points on it.
            var curve = InfraCurveFactory.computeSofGeoCurve(axis.geometry);

            foreach (var placement in placementsOnAxis(axis))
            {
                var section = placement.createAsSection(doc, null, 10, 0.03048);
                var atStation = InfraCurveFactory.getDerivativesAtStation(curve, placement.S);
                // The crop box origin sits on the axis at the placement station, and the view
                // looks along the tangent, normalized before comparing.
                Assert.True(section.CropBox.Transform.Origin.IsAlmostEqualTo(atStation.Origin));
                Assert.True(section.ViewDirection.IsAlmostEqualTo(atStation.BasisX.Normalize()));
            }
            // One section per placement.
            Assert.Equal(2, new FilteredElementCollector(doc).OfClass(typeof(ViewSection)).Count());
        }

        [Fact]
        public void GridsStandAcrossTheAxisAtTheStationsNamedByAxisAndPlacement()
        {
            var doc = new Document();
            var axis = axisData();
            var curve = InfraCurveFactory.computeSofGeoCurve(axis.geometry);
            var onArc = placementsOnAxis(axis).Last();

            var grid = onArc.createAsGrid(doc, null, 10);
            var atStation = InfraCurveFactory.getDerivativesAtStation(curve, onArc.S);
            var line = (Line)grid.Curve;
            // The name joins the axis name "A" given in placementsOnAxis and the placement id with
            // a hyphen.
            Assert.Equal("A-P2", grid.Name);
            // The grid is centred on the station point, at right angles to the tangent, and 20
            // long for the 10 passed, reaching 10 to each side.
            Assert.True(line.Evaluate(0.5, true).IsAlmostEqualTo(atStation.Origin));
            Assert.Equal(0, line.Direction.DotProduct(atStation.BasisX), 9);
            Assert.Equal(20, line.Length, 9);

            // A name taken already gets the number of grids appended.
            Assert.Equal("A-P2_2", onArc.createAsGrid(doc, null, 10).Name);
        }

        [Fact]
        public void StationAnnotationsSplitTheStationIntoKilometresAndMetres()
        {
            // The station goes in as feet through m2ft. With a first argument of 2 and 2500 m, the
            // split is 4 km and 500 m, and the metres part comes back in feet as well.
            var (km, metres) = InfraExtension.defineStationMembers(2, Utils.Units.m2ft(2500), new Document().GetUnits());

            Assert.Equal(4, km);
            Assert.Equal(Utils.Units.m2ft(500), metres, 6);
        }

        class UnfoldedViewOnGrid : CreateUnfoldedViewOnGrid
        {
            public Result pick(UIDocument uiDoc)
            {
                // Fills the two document fields and then calls only select, so the selection step
                // is checked on its own.
                m_UIDocument = uiDoc;
                m_revitDocument = uiDoc.Document;
                string message = "";
                return select(ref message);
            }

            /// <summary>
            /// Expose the datum faces and the cut solid that select leaves in protected fields.
            /// </summary>
            public List<Face> DatumFaces => m_datumFaces;

            public Solid CutSolid => m_substract;
        }

        [Fact]
        public void UnfoldedViewOnAGridCutsAlongTheGridBetweenTheLevels()
        {
            var uiDoc = new UIDocument(new Document());
            var doc = uiDoc.Document;
            // A grid 40 long on the Y axis, with levels at -10 and 30 spanning 40 in height.
            var grid = Grid.Create(doc, Line.CreateBound(new XYZ(0, -20, 0), new XYZ(0, 20, 0)));
            Level.Create(doc, -10);
            Level.Create(doc, 30);
            uiDoc.Selection.SetReferences(new List<Reference> { new Reference(grid) });
            var command = new UnfoldedViewOnGrid();

            Assert.Equal(Result.Succeeded, command.pick(uiDoc));

            var face = (PlanarFace)Assert.Single(command.DatumFaces);
            // The single datum face contains the grid: its normal is parallel to X, and its area
            // is grid length times level span, 40 × 40.
            Assert.True(face.FaceNormal.CrossProduct(XYZ.BasisX).IsZeroLength());
            Assert.Equal(40 * 40, face.Area, 6);
            Assert.NotNull(command.CutSolid);
        }
    }
}
