using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio;
using BrareRio.Infrastructure;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.Infra;
using BrareRio.Revit.Infra.Dialogs;
using Xunit;
using static BrareRio.Tests.AxisTestData;

namespace BrareRio.Tests
{
    public class AxisJobTests
    {
        /// <summary>
        /// Compares each coordinate to the given number of decimal places, 3 by default; xUnit
        /// rounds both values to that precision first, so 199.33468 against 199.3347 passes.
        /// </summary>
        static void near(double x, double y, double z, XYZ pt, int digits = 3)
        {
            Assert.Equal(x, pt.X, digits);
            Assert.Equal(y, pt.Y, digits);
            Assert.Equal(z, pt.Z, digits);
        }

        [Fact]
        public void AnAxisMadeFromAxisDataIsKnownToOtherAddInsAndFollowsItsAlignment()
        {
            var doc = new Document();
            var ds = axisElement(doc, lineAndArc());

            // The element carries axis data, so it counts as an axis and its uid is read back; its
            // geometry comes as a sequence of curves, the line first and the arc last.
            Assert.True(AxisAccess.IsAxis(ds));
            Assert.Equal("A1", AxisAccess.GetAxisData(ds).uid);
            var curves = AxisAccess.GetAxisGeometry(ds);
            near(0, 0, 0, curves.First().GetEndPoint(0));
            // End of the line at station 100, half way up.
            near(100, 0, 5, curves.First().Evaluate(0.5, true));
            // 0.2 rad along the arc of R 500 turning right: x = 100 + 500 sin 0.2, y = -500 (1 - cos 0.2).
            near(199.3347, -9.9667, 10, curves.Last().GetEndPoint(1));

            // A direct shape of the axis category without axis data is no axis.
            var other = DirectShape.CreateElement(doc, new ElementId(AxisFactory.AxisCategory));
            Assert.False(AxisAccess.IsAxis(other));
            Assert.Null(AxisAccess.GetAxisGeometry(other));

            // The tolerance of TestEqual lies between 5e-5 and 2e-4: a difference of 0.00005
            // counts as equal, one of 0.0002 does not.
            Assert.True(BrareRio.Infrastructure.Utils.TestEqual(1.0, 1.00005));
            Assert.False(BrareRio.Infrastructure.Utils.TestEqual(1.0, 1.0002));
        }

        [Fact]
        public void TheDynamoNodeGivesTheAxisCurveInMetersAndNullForAnotherElement()
        {
            var doc = new Document();
            var axis = new global::Revit.Elements.Element(axisElement(doc, lineAndArc()));
            var other = new global::Revit.Elements.Element(DirectShape.CreateElement(doc, new ElementId(AxisFactory.AxisCategory)));

            // The node takes the element wrapped as a Dynamo element and answers like AxisAccess,
            // with false and null for a shape without axis data.
            Assert.True(BrareRio.Dynamo.Infra.Axis.IsAxis(axis));
            var curve = BrareRio.Dynamo.Infra.Axis.GetAxisGeometry(axis);
            near(0, 0, 0, curve.Pieces.First().GetEndPoint(0));
            // Lengths come back in meters, so each foot value is scaled by 0.3048: the end at
            // 199.3347 ft lies at about 60.757 m.
            near(199.3347 * 0.3048, -9.9667 * 0.3048, 10 * 0.3048, curve.Pieces.Last().GetEndPoint(1));

            Assert.False(BrareRio.Dynamo.Infra.Axis.IsAxis(other));
            Assert.Null(BrareRio.Dynamo.Infra.Axis.GetAxisGeometry(other));
        }

        [Fact]
        public void ReversingAnAxisSwapsItsStationsAndRunsItBackwards()
        {
            var axis = lineAndArc();
            axis.placements.Add(new brarerio.model.bridge.Placement { id = "P0", station = 0 });
            axis.placements.Add(new brarerio.model.bridge.Placement { id = "P1", station = 150 });

            // The axis is 200 ft long (a 100 ft line plus an arc of 500 × 0.2 = 100 ft), so a
            // placement at station s moves to 200 - s: P1 goes from 150 to 50 and comes first, and
            // P0 goes from 0 to 200.
            var reversed = InfraCurveFactory.CreateReversed(axis);

            Assert.Equal(new[] { "P1", "P0" }, reversed.placements.Select(p => p.id));
            Assert.Equal(new[] { 50.0, 200.0 }, reversed.placements.Select(p => p.station));
            // The reversed geometry starts where the arc ended and ends at the old origin.
            var curve = InfraCurveFactory.computeCurve(reversed.geometry);
            near(199.3347, -9.9667, 10, curve.getEndPoint(0));
            near(0, 0, 0, curve.getEndPoint(1));

            // An axis given by its curve alone starts along the reversed curve as well.
            axis.geometry.curve = InfraCurveFactory.ToCurveDefinition(InfraCurveFactory.computeSofGeoCurve(axis.geometry));
            // With the plan curves cleared, only the curve definition is left to reverse. The
            // original ends heading (cos 0.2, -sin 0.2) ≈ (0.980, -0.199), so the reversed start's
            // x is about -0.98, below -0.9.
            axis.geometry.plan_view.curves.Clear();
            var direction = InfraCurveFactory.CreateReversed(axis).geometry.plan_view.origin.direction;
            Assert.True(direction.x < -0.9, "reversed start direction " + direction.x);
        }

        // The heights of the axis' profile at the stations, each with its expected value.
        static void heights(brarerio.model.bridge.Axis axis, params (double station, double height)[] expected)
        {
            // eval must report success with EvaluationMode.Within, so a station off the axis fails
            // the test; the height is the point's z, compared to six decimals.
            var curve = InfraCurveFactory.computeSofGeoCurve(axis.geometry);
            foreach (var (station, height) in expected)
            {
                var pt = new BrareRio.Geometry.Point3d();
                Assert.True(curve.eval(station, pt, new BrareRio.Geometry.Vector3d(), BrareRio.Geometry.Curve3d.EvaluationMode.Within));
                Assert.Equal(height, pt.z(), 6);
            }
        }

        [Fact]
        public void AProfilePointWithoutARoundingIsAKinkBetweenItsGrades()
        {
            // 300 ft long; heights 0 at 0, 4 at 100, 0 at 200 and 300, no roundings: grades of +4 %, -4 % and 0.
            var axis = lineAndArc();
            // The test data's plan view is 200 ft long; a 100 ft line is appended so that the
            // profile point at station 300 lies on the axis.
            axis.geometry.plan_view.curves.Add(new brarerio.model.bridge.PlanViewCurve { kind = brarerio.model.bridge.PlanViewCurveKind.Line, length = 100 });
            axis.geometry.elevation_view.points = new[] { 0.0, 100, 200, 300 }.Zip(new[] { 0.0, 4, 0, 0 },
                (s, h) => new brarerio.model.bridge.ElevationViewPoint { station = s, height = h }).ToList();
            // Without roundings the heights are linear between points: 50 is halfway from 0 to 4,
            // giving 2; 150 is halfway from 4 back to 0, giving 2; 250 lies on the flat grade at
            // 0.
            heights(axis, (50, 2), (100, 4), (150, 2), (250, 0));

            // A parabola of R 1000 at 100 only: T = R |dg| / 2 = 40, from 60 to 140, 0.8 below the
            // point (T |dg| / 4); 200 stays a kink.
            axis.geometry.elevation_view.points[1].radius = 1000;
            // The grade change is dg = 0.04 - (-0.04) = 0.08, so T = 1000 × 0.08 / 2 = 40 and the
            // point drops by 40 × 0.08 / 4 = 0.8, to 3.2. Past 140 the -4 % grade holds: 4 - 0.04
            // × 50 = 2 at 150 and 4 - 0.04 × 70 = 1.2 at 170. Station 50, before 60, stays on the
            // +4 % grade.
            heights(axis, (50, 2), (100, 3.2), (150, 2), (170, 1.2), (250, 0));
        }

        static string file(string extension, params string[] lines)
        {
            // A new Guid in each name keeps the files of separate calls apart; with no lines the
            // file is written empty, which the empty-csv test needs.
            var path = Path.Combine(Path.GetTempPath(), "axis_job_" + System.Guid.NewGuid() + extension);
            File.WriteAllLines(path, lines);
            return path;
        }

        // As the csv dialog hands them on: the preview the reader read (as SetupAlignment gives
        // it), its mapping rows mapped by the user, values in meters.
        static CsvImportData csvColumns(CsvReader reader, params CsvReader.ColumnMap[] columns)
        {
            // Mappings are set by position, the i-th map on the i-th column, so there must be at
            // least as many columns as maps.
            var data = new CsvImportData { Content = reader.BuildTable(), SelectedPosition = AlignmentPosition.AlignmentLocation };
            for (int i = 0; i < columns.Length; i++)
                data.Columns[i].Map = columns[i];
            return data;
        }

        [Fact]
        public void ACsvFileImportsAsAnAxisThroughItsPointsAndSkipsAMalformedLine()
        {
            var doc = new Document();
            // After a comment line and the header come four data lines. The third has x as its X
            // value and is skipped, leaving stations 0, 50 and 100.
            var reader = new CsvReader(file(".csv", "# survey", "Station;X;Y;Z", "0;10;20;100", "50;60;20;101", "70;x;20;101", "100;110;20;102"), doc);
            string message = "";
            Assert.True(reader.ParseSource(ref message));

            var data = csvColumns(reader, CsvReader.ColumnMap.Station, CsvReader.ColumnMap.X, CsvReader.ColumnMap.Y, CsvReader.ColumnMap.Z);
            // The column names come from the file's header row.
            Assert.Equal(new[] { "Station", "X", "Y", "Z" }, data.Columns.Select(column => column.Name));
            var (axis, supData) = reader.CreateAxis(data);

            // The first point is the axis' origin; meters become feet.
            var curve = InfraCurveFactory.computeCurve(axis.geometry);
            // Points are taken relative to the first one, (10, 20, 100) m. The last one, (110, 20,
            // 102), lies 100 m along X and 2 m up, about 328.084 ft and 6.562 ft.
            near(0, 0, 0, curve.getEndPoint(0));
            near(100 / 0.3048, 0, 2 / 0.3048, curve.getEndPoint(1));
            Assert.Equal(0, axis.placements.First().station, 3);
            Assert.Equal(100 / 0.3048, axis.placements.Last().station, 3);
            // The supplementary data names the axis it belongs to by uid.
            Assert.Equal(axis.uid, supData.AxisUid);

            // Without a column mapped to Z there are no points to make an axis of.
            Assert.Null(reader.CreateAxis(csvColumns(reader, CsvReader.ColumnMap.Station, CsvReader.ColumnMap.X, CsvReader.ColumnMap.Y)).Item1);
        }

        [Fact]
        public void AnEmptyOrMissingCsvFileIsRefused()
        {
            var doc = new Document();
            string message = "";
            // An empty file and a missing one each fail with their own message.
            Assert.False(new CsvReader(file(".csv"), doc).ParseSource(ref message));
            Assert.Equal("Axis import CSV not valid", message);

            message = "";
            Assert.False(new CsvReader(Path.Combine(Path.GetTempPath(), "no_such_axis.csv"), doc).ParseSource(ref message));
            Assert.Equal("Axis import CSV cannot read", message);
        }

        // Writes the axis as ExportAxis does (in meters, under the packed id) to a new database.
        static string writeAxisToCdb(brarerio.model.bridge.Axis axis)
        {
            // The helper writes an empty file; deleting it leaves an unused path, so open starts
            // from no file at all.
            var path = file(".cdb");
            File.Delete(path);
            using (var cdb = new BrareRio.DB.FileCdb())
            {
                cdb.open(path);
                // The database must accept Initialize before the axis record is written; a return
                // of 0 from writeAxisRecord is taken as success.
                Assert.True(new BrarerioInterface(cdb).Initialize(-3));
                Assert.Equal(0, writeAxisRecord(axis, cdb));
            }
            return path;
        }

        // The alignments the reader offers in its dialog, the first one chosen.
        static CdbAxisImportData firstCdbAlignment(CdbAxisReader reader) => new CdbAxisImportData
        {
            Alignments = new System.Collections.ObjectModel.ObservableCollection<CdbAxisReader.AxisSourceData>(
                (System.Collections.Generic.List<CdbAxisReader.AxisSourceData>)typeof(CdbAxisReader)
                    .GetField("m_axes", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(reader)),
            SelectedPosition = AlignmentPosition.AlignmentLocation
        };

        /// <summary>
        /// Evaluates the axis' curve at a station and fails the test if the station is off the
        /// axis; the point is in the axis' own units, here feet.
        /// </summary>
        static BrareRio.Geometry.Point3d at(brarerio.model.bridge.Axis axis, double station)
        {
            var pt = new BrareRio.Geometry.Point3d();
            Assert.True(InfraCurveFactory.computeSofGeoCurve(axis.geometry).eval(station, pt, new BrareRio.Geometry.Vector3d(), BrareRio.Geometry.Curve3d.EvaluationMode.Within));
            return pt;
        }

        [Fact]
        public void AnAxisWrittenToAnAnalysisDatabaseIsReadBackWithItsCurveStationsAndPlacements()
        {
            var doc = new Document();
            // Both stationed from 1000 to 1200: an alignment, and an axis through points (its curve alone).
            var alignment = lineAndArc();
            // Shifting the plan view's start station and every profile station by 1000 moves the
            // alignment's 200 ft of stationing to 1000–1200.
            alignment.geometry.plan_view.station = 1000;
            alignment.geometry.elevation_view.points.ForEach(pt => pt.station += 1000);
            // The point axis gets one station per point, matching the alignment's range, so the
            // placement at 1150 lies inside both axes.
            var byPoints = InfraCurveFactory.ToAxisDefinition(new System.Collections.Generic.List<XYZ> { XYZ.Zero, new XYZ(100, 20, 5), new XYZ(200, 0, 10) },
                new System.Collections.Generic.List<double> { 1000, 1100, 1200 }, doc);
            foreach (var axis in new[] { alignment, byPoints })
            {
                // The id is packed with encodeAxisId before writing, and it must decode back to AX
                // after reading.
                axis.id = "AX".encodeAxisId();
                axis.placements = new System.Collections.Generic.List<brarerio.model.bridge.Placement> { new brarerio.model.bridge.Placement { id = "P1", uid = "U1", station = 1150 } };
                var reader = new CdbAxisReader(writeAxisToCdb(axis), doc);
                string message = "";
                Assert.True(reader.ParseSource(ref message));

                // The reader's first alignment is chosen; the supplementary data is not needed
                // here.
                var (read, _) = reader.CreateAxis(firstCdbAlignment(reader));

                Assert.Equal("AX", read.id.decodeAxisId());
                var curve = InfraCurveFactory.computeCurve(read.geometry);
                var written = InfraCurveFactory.computeCurve(axis.geometry);
                // Ends are compared to two decimals only, since the axis is written in meters and
                // read back.
                near(written.getEndPoint(0).X, written.getEndPoint(0).Y, written.getEndPoint(0).Z, curve.getEndPoint(0), 2);
                near(written.getEndPoint(1).X, written.getEndPoint(1).Y, written.getEndPoint(1).Z, curve.getEndPoint(1), 2);
                var placement = read.placements.Single();
                Assert.Equal("P1", placement.id);
                Assert.Equal(1150, placement.station, 2);
                // The stations are kept: the axis starts at 1000 and the placement lies where it was.
                Assert.Equal(1000, InfraCurveFactory.computeSofGeoCurve(read.geometry).domain().start(), 2);
                Assert.True(at(read, placement.station).distanceTo(at(axis, 1150)) < 1e-2);
            }
        }

        [Fact]
        public void AnAnalysisDatabaseWithoutAxesIsRefused()
        {
            var path = file(".cdb");
            File.Delete(path);
            // The database is opened and closed with no axis written, which the reader refuses.
            using (var cdb = new BrareRio.DB.FileCdb())
                cdb.open(path);
            string message = "";
            Assert.False(new CdbAxisReader(path, new Document()).ParseSource(ref message));
            Assert.Equal("Axis import CDB no alignment", message);
        }

        /// <summary>
        /// Equal values at stations 0 and 200 with linear progression make the variable constant
        /// over the 200 ft test axis.
        /// </summary>
        static brarerio.model.bridge.Variable constant(double value) => new brarerio.model.bridge.Variable
        {
            points =
            {
                new brarerio.model.bridge.VariableProgression { station = 0, value = value, progression = brarerio.model.bridge.Progression.LINEAR },
                new brarerio.model.bridge.VariableProgression { station = 200, value = value, progression = brarerio.model.bridge.Progression.LINEAR }
            }
        };

        /// <summary>A dependent axis "D1" 5 ft to the left of the axis, stored on its element as AxisModeler.createDependentAxes stores it.</summary>
        static DirectShape dependentAxisElement(Document doc, brarerio.model.bridge.Axis axis)
        {
            // The stored definition and the curve built into the element use the same offsets, U 5
            // and V 0. The element's last argument, the main uid plus -D1, is what the disconnect
            // test later reads as the element's Name.
            var definition = new DependentAxisDefinition
            {
                Id = "D1",
                Axis = axis,
                Offsets = new System.Collections.Generic.Dictionary<DependentAxisDefinition.OffsetDirection, brarerio.model.bridge.Variable>
                {
                    { DependentAxisDefinition.OffsetDirection.U, constant(5) },
                    { DependentAxisDefinition.OffsetDirection.V, constant(0) }
                }
            };
            var element = InfraCurveFactory.computeDependentCurve(axis, constant(5), constant(0))
                .createModelAsDirectShape(doc, AxisFactory.AxisCategory, BrareRio.Analysis.StructuralHelper.s_AppID, AxisFactory.DependentAxisGeoID, axis.uid + "-D1");
            // The definition goes into the element's dictionary under the dependent-axis key.
            new InfraElementDictionaryAccess(element).serializeToDictionary(AxisModeler.s_DependentAxisModelData, AxisModeler.serializeDependentAxis(definition));
            return element;
        }

        [Fact]
        public void ADependentAxisFollowsItsMainAxis()
        {
            var doc = new Document();
            var axis = lineAndArc();
            // Both elements are built from the unmoved axis data.
            axisElement(doc, axis);
            dependentAxisElement(doc, axis);

            // The main axis is moved 50 ft along Y: its dependent axis is found and rebuilt beside it.
            var moved = lineAndArc();
            moved.geometry.plan_view.origin.point.y = 50;
            // The moved axis comes from lineAndArc as well, so it carries the same uid, A1. Its
            // dependent axis is found even though its stored curve lies 50 ft away.
            var dependent = AxisModeler.CollectDependentAxes(moved, doc).Single();
            var curve = InfraCurveFactory.computeDependentCurve(moved, dependent.Offsets[DependentAxisDefinition.OffsetDirection.U],
                dependent.Offsets[DependentAxisDefinition.OffsetDirection.V]);

            Assert.Equal("D1", dependent.Id);
            // The start moves to y 50, and 5 ft to the left of the +X start direction adds 5 to y,
            // giving (0, 55, 0). At the arc's end, 5 sin 0.2 ≈ 0.993 and 5 cos 0.2 ≈ 4.900 give
            // about (200.328, 44.934, 10).
            near(0, 55, 0, curve.getEndPoint(0));
            // 5 ft to the left of the arc's end, normal to its direction (cos 0.2, -sin 0.2).
            near(199.3347 + 5 * System.Math.Sin(0.2), 50 - 9.9667 + 5 * System.Math.Cos(0.2), 10, curve.getEndPoint(1));
        }

        [Fact]
        public void AnAxisExportedAsJsonInMetersImportsBackInFeet()
        {
            var path = file(".json");
            // ExportAxis writes the axis in meters, ImportAxis reads it and converts back.
            File.WriteAllText(path, AxisModeler.serializeToJson(InfraCurveFactory.ToMeters(lineAndArc())));
            // A 100 ft plan curve is written as 100 × 0.3048 = 30.48 m.
            Assert.Contains("\"length\":30.48", File.ReadAllText(path));

            var imported = InfraCurveFactory.FromMeters(AxisModeler.readAxisDataFromFile(path));

            // Back in feet, the arc, the second plan curve, has length 100 and radius 500 to six
            // decimals, and the curve ends where the original did.
            Assert.Equal(100, imported.geometry.plan_view.curves[1].length, 6);
            Assert.Equal(500, imported.geometry.plan_view.curves[1].start_radius.Value, 6);
            near(199.3347, -9.9667, 10, InfraCurveFactory.computeCurve(imported.geometry).getEndPoint(1));
        }

        [Fact]
        public void AnAxisFromACurveRunsAlongIt()
        {
            var doc = new Document();
            var line = doc.Create.NewModelCurve(Line.CreateBound(new XYZ(10, 0, 0), new XYZ(40, 40, 10)),
                SketchPlane.Create(doc, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero)));

            // As AxisFromCurve takes the picked curve and makes its axis data.
            var (geometry, _) = InfraCurveFactory.ExtractGeometryCurve(line, line.GeometryCurve.Reference, ParametrizationMode.HorizontalProjection);
            // The geometry is parametrized by its horizontal projection, and the axis built from
            // it uses the same placement orientation.
            var axis = InfraCurveFactory.ToAxisDefinition(geometry, brarerio.model.bridge.PlacementOrientation.HorizontalProjection, doc);

            var curve = InfraCurveFactory.computeCurve(axis.geometry);
            // Unlike the csv import, the curve keeps its model position: it starts at (10, 0, 0),
            // not at the origin, and its first placement is at station 0.
            near(10, 0, 0, curve.getEndPoint(0));
            near(40, 40, 10, curve.getEndPoint(1));
            Assert.Equal(0, axis.placements.First().station, 6);
        }

        [Fact]
        public void TheAxisCurveEditorMapsTheSelectedAxisCurveIntoAFamilyDocumentAndWritesItBackWhenTheProjectViewIsActivatedAgain()
        {
            var doc = new Document();
            // The document is prepared with the girder tests' templates, the axis is made through
            // three points, and TestHost.show makes the document the active one.
            GirderJobHelpers.withTemplates(doc);
            var axis = axisElement(doc, InfraCurveFactory.ToAxisDefinition(new System.Collections.Generic.List<XYZ> { XYZ.Zero, new XYZ(50, 10, 0), new XYZ(100, 0, 2) }, null, doc));
            var ui = TestHost.show(doc).ActiveUIDocument;
            string message = "";

            // An axis of plan and elevation data is no free curve: selected alone, the command fails.
            ui.Selection.SetElementIds(new[] { axisElement(doc, lineAndArc()).Id });
            Assert.Equal(Result.Failed, GirderJobHelpers.runBehindLicence(new AxisCurveEditorCmd(), ui, ref message));

            // Run as the host runs it: the editor the command opens is the active document, and the add-in's.
            ui.Selection.SetElementIds(new[] { axis.Id });
            Assert.Equal(Result.Succeeded, GirderJobHelpers.runBehindLicence(new AxisCurveEditorCmd(), ui, ref message));
            // After the command, the add-in's current document is the family editor, the same
            // document its UI document holds, not the project.
            var editor = BrareRio.Application.Instance.RevitDocument;
            Assert.Same(BrareRio.Application.Instance.RevitUIDocument.Document, editor);
            Assert.True(editor.IsFamilyDocument);

            // Its curve by points runs along the axis.
            var curve = new FilteredElementCollector(editor).OfClass(typeof(CurveByPoints)).Cast<CurveByPoints>().Single();
            // The single CurveByPoints runs from the first axis point to the last, (0, 0, 0) to
            // (100, 0, 2).
            near(0, 0, 0, curve.GeometryCurve.GetEndPoint(0));
            near(100, 0, 2, curve.GeometryCurve.GetEndPoint(1));
            new BrareRio.DBUtils.ProjectDictionaryAccess(editor).deserializeFromDictionary(AxisCurveEditorData.Sof_Key, out AxisCurveEditorData data);
            // The editor's data maps the axis element's UniqueId to the curve's UniqueId, which
            // ties the edited curve to its axis.
            Assert.Equal(curve.UniqueId, data.CurveMap[axis.UniqueId]);

            // The user lifts the curve in the editor, then activates the project's view again.
            ElementTransformUtils.MoveElement(editor, curve.Id, new XYZ(0, 0, 5));
            // Showing the project again activates its view; by the test's name, that switch writes
            // the edited curve back.
            TestHost.show(doc);

            Assert.Same(doc, BrareRio.Application.Instance.RevitDocument);
            Assert.True(editor.IsValidObject);
            // The project is the add-in's document again while the editor stays valid, and the
            // axis end has risen by the 5 ft move, from z 2 to 7.
            near(100, 0, 7, InfraCurveFactory.computeCurve(AxisModeler.readAxisData(axis).geometry).getEndPoint(1));
        }

        [LoadsFact("BrareRio.Revit.Infra.EditAxis")]
        public void ADisconnectedAxisKeepsItsDependentAxisUnderItsNewUid()
        {
            var doc = new Document();
            var axis = axisElement(doc, lineAndArc());
            // Both elements are built from lineAndArc, so the dependent axis belongs to the axis
            // with uid A1.
            var dependent = dependentAxisElement(doc, lineAndArc());
            var ui = TestHost.show(doc).ActiveUIDocument;
            // The command receives the axis as a selected reference, not as an element id.
            ui.Selection.SetReferences(new[] { new Reference(axis) });
            string message = "";

            Assert.Equal(Result.Succeeded, GirderJobHelpers.runBehindLicence(new DisconnectAxis(), ui, ref message));

            var disconnected = AxisModeler.readAxisData(axis);
            // Disconnecting gives the axis a new uid. The dependent axis must be found under that
            // uid, keep its id D1, and be renamed to the new uid plus -D1.
            Assert.NotEqual("A1", disconnected.uid);
            var found = AxisComponentCreator.CollectDependentAxesElements(disconnected, doc).Single();
            Assert.Equal("D1", found.Item1.DependentAxis.Id);
            Assert.Equal(dependent.Id, found.Item2.Id);
            Assert.Equal(disconnected.uid + "-D1", dependent.Name);
        }
    }
}
