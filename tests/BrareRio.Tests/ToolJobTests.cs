/*
 * Tests the add-in's geometry, export, settings and utility commands against in-memory Revit
 * documents. Each test builds a document from the helpers below (model curves, square loops,
 * lofted boxes, DirectShapes) and makes it active through host. It then sets the selection the
 * command would otherwise ask the user to pick, runs the command, and checks the elements, files
 * or console text left behind. run calls the protected subExecute through reflection, while
 * execute goes through the public Execute. console captures what a command prints, and folder
 * gives each test its own temporary directory, so file checks do not see other tests' output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Revit.Infra;
using Xunit;

namespace BrareRio.Tests
{
    public class ToolJobTests
    {
        /// <summary>
        /// z defaults to 0, so most tests build their geometry in the XY plane.
        /// </summary>
        static XYZ p(double x, double y, double z = 0) => new XYZ(x, y, z);

        /// <summary>
        /// Collects every element of class T in the document; tests use it to find what a command
        /// created, often with Single to require exactly one.
        /// </summary>
        static List<T> all<T>(Document document) where T : Element =>
            new FilteredElementCollector(document).OfClass(typeof(T)).Cast<T>().ToList();

        /// <summary>The host's part: the document is the active one of a running Revit.</summary>
        static UIApplication host(Document document)
        {
            // The new UIApplication gets a fresh Application and the test document as its active
            // UI document, and Application.Instance is pointed at the same object. The singleton
            // and the ExternalCommandData built from the returned value therefore refer to one
            // host.
            var app = new UIApplication(new Autodesk.Revit.ApplicationServices.Application()) { ActiveUIDocument = new UIDocument(document) };
            app.Application.open(document);
            BrareRio.Application.Instance.RevitUIApplication = app;
            return app;
        }

        /// <summary>Runs the command behind its licence check, as Execute goes on once the check passed.</summary>
        static Result run(IExternalCommand command, UIApplication app, out string message)
        {
            // The array follows subExecute's parameter order: command data, message, elements.
            // Reflection writes a ref argument's new value back into the array, which is why the
            // message is read from args[1] after the call.
            var args = new object[] { new ExternalCommandData(app), "", new ElementSet() };
            // GetMethod on the base type finds the non-public subExecute, and Invoke dispatches to
            // the command's override. An exception the command throws arrives wrapped in a
            // TargetInvocationException.
            var result = (Result)typeof(BrareRio.ExternalCommandBase).GetMethod("subExecute", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(command, args);
            message = (string)args[1];
            return result;
        }

        /// <summary>What the action wrote to the console, where the stand-in's task dialogs go.</summary>
        static string console(Action action)
        {
            // The previous writer is kept so finally can restore it, even when the action throws
            // or an assertion inside it fails.
            var before = Console.Out;
            var text = new StringWriter();
            Console.SetOut(text);
            try { action(); }
            finally { Console.SetOut(before); }
            return text.ToString();
        }

        /// <summary>
        /// The sketch plane lies at z = 0 with a Z normal, so only curves in that plane fit it;
        /// every caller passes points without z.
        /// </summary>
        static ModelCurve modelCurve(Document document, Curve curve) =>
            document.FamilyCreate.NewModelCurve(curve, SketchPlane.Create(document, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero)));

        /// <summary>
        /// Four lines run counter-clockwise, each starting where the last ended, so
        /// CurveLoop.Create accepts them as a closed loop. For example, a = 4 gives corners (0,0),
        /// (4,0), (4,4), (0,4) at height z.
        /// </summary>
        static List<Curve> square(double a, double z) => new List<Curve> { Line.CreateBound(p(0, 0, z), p(a, 0, z)),
            Line.CreateBound(p(a, 0, z), p(a, a, z)), Line.CreateBound(p(a, a, z), p(0, a, z)), Line.CreateBound(p(0, a, z), p(0, 0, z)) };

        /// <summary>A box a by a by h on the origin.</summary>
        static Solid box(double a, double h) => GeometryCreationUtilities.CreateLoftGeometry(
            new[] { CurveLoop.Create(square(a, 0)), CurveLoop.Create(square(a, h)) }, new SolidOptions(ElementId.InvalidElementId, ElementId.InvalidElementId));

        /// <summary>
        /// The DirectShape takes the Generic Models category and the given geometry, which may be
        /// solids or loose curves.
        /// </summary>
        static DirectShape shape(Document document, IEnumerable<GeometryObject> geometry)
        {
            var ds = DirectShape.CreateElement(document, new ElementId(BuiltInCategory.OST_GenericModel));
            ds.SetShape(geometry.ToList());
            return ds;
        }

        /// <summary>
        /// Reads the element's geometry with default Options and keeps only objects of type T.
        /// </summary>
        static List<T> geometry<T>(Element element) => element.get_Geometry(new Options()).OfType<T>().ToList();

        /// <summary>
        /// Unlike run, this goes through the public Execute and everything it does before the
        /// command's own work; the returned message is discarded.
        /// </summary>
        static Result execute(IExternalCommand command, UIApplication app)
        {
            var message = "";
            return command.Execute(new ExternalCommandData(app), ref message, new ElementSet());
        }

        [Fact]
        public void CurveApproximationPutsReferencePointsOnThePickedCurve()
        {
            var document = new Document { IsFamilyDocument = true };
            // The arc has radius 10 about the origin and runs from angle 0 to π/2, so it starts at
            // (10,0) and ends at (0,10).
            var arc = modelCurve(document, Arc.Create(XYZ.Zero, 10, 0, Math.PI / 2, XYZ.BasisX, XYZ.BasisY));
            var app = host(document);
            app.ActiveUIDocument.Selection.SetReferences(new[] { new Reference(arc) });

            Assert.Equal(Result.Succeeded, run(new CurveApproximation(), app, out _));

            // Single requires that exactly one CurveByPoints was created; its reference points are
            // read back as positions.
            var points = all<CurveByPoints>(document).Single().GetPoints().Cast<ReferencePoint>().Select(rp => rp.Position).ToList();
            // More than two points proves that interior points were placed, not only the ends.
            // Each point at distance 10 from the origin, to 6 digits, proves it lies on the arc.
            Assert.True(points.Count > 2);
            Assert.All(points, pt => Assert.Equal(10, pt.GetLength(), 6));
            Assert.True(points.First().IsAlmostEqualTo(p(10, 0)) && points.Last().IsAlmostEqualTo(p(0, 10)));
        }

        [Fact]
        public void EdgeCurveMakesACurveAlongThePickedEdge()
        {
            var document = new Document();
            // The box is 4 by 4 by 2, and its first edge is the one picked.
            var edge = geometry<Solid>(shape(document, new[] { box(4, 2) })).Single().Edges.Cast<Edge>().First();
            var app = host(document);
            app.ActiveUIDocument.Selection.SetReferences(new[] { edge.Reference });

            Assert.Equal(Result.Succeeded, run(new EdgeCurve(), app, out _));

            // The DirectShape holding the box has no curve geometry, so Single(c => c.Any())
            // selects the one new shape with curves; the inner Single requires it to hold exactly
            // one curve.
            var curve = all<DirectShape>(document).Select(geometry<Curve>).Single(c => c.Any()).Single();
            Assert.True(curve.GetEndPoint(0).IsAlmostEqualTo(edge.AsCurve().GetEndPoint(0)));
            Assert.True(curve.GetEndPoint(1).IsAlmostEqualTo(edge.AsCurve().GetEndPoint(1)));
            Assert.Equal(edge.AsCurve().Length, curve.Length, 6);
        }

        [Fact]
        public void CreateLoftFromEdgesLoftsASolidBetweenTheLoopsOfThePickedEdges()
        {
            var document = new Document { IsFamilyDocument = true };
            // Two 4 by 4 squares, at z = 0 and z = 5, each in its own DirectShape. Edge 0 of the
            // lower square and edge 2 of the upper one are picked, so the picked edges need not
            // face each other.
            var lower = shape(document, square(4, 0));
            var upper = shape(document, square(4, 5));
            var app = host(document);
            app.ActiveUIDocument.Selection.SetReferences(new[] { geometry<Curve>(lower)[0].Reference, geometry<Curve>(upper)[2].Reference });

            Assert.Equal(Result.Succeeded, run(new CreateLoftFromEdges(), app, out _));

            var form = all<Form>(document).Single();
            Assert.True(form.IsSolid);
            // For each profile, the element of its first loop reference is read; the profiles must
            // come from the lower shape and then the upper one, in pick order.
            Assert.Equal(new[] { lower.Id, upper.Id }, Enumerable.Range(0, form.ProfileCount).Select(i => form.get_CurveLoopReferencesOnProfile(i, 0).get_Item(0).ElementId));
        }

        [Fact]
        public void EditDirectShapeCmdEditsTheShapeInAFamilyAndTakesTheEditBack()
        {
            // An empty file named as the generic model template in a fresh folder;
            // FamilyTemplatePath points there so the command can find the template.
            var templates = folder("templates");
            File.WriteAllText(Path.Combine(templates, "Metric Generic Model.rft"), "");
            var document = new Document();
            var ds = shape(document, new[] { box(4, 2) });
            var app = host(document);
            app.Application.FamilyTemplatePath = templates;
            app.ActiveUIDocument.Selection.SetElementIds(new[] { ds.Id });

            Assert.Equal(Result.Succeeded, run(new EditDirectShapeCmd(), app, out _));

            var editor = app.ActiveUIDocument.Document;
            // After the command, the active document is a family document saved to disk and
            // recognised by DirectShapeEditor.isDirectShapeEditor.
            Assert.True(editor.IsFamilyDocument && File.Exists(editor.PathName) && DirectShapeEditor.isDirectShapeEditor(editor));
            var form = all<FreeFormElement>(editor).Single();
            // The form holds the copied box: 4 × 4 × 2 = 32.
            Assert.Equal(32, geometry<Solid>(form).Single().Volume, 6);

            // The user makes the form higher; leaving the editor hands its forms to the shape.
            editor.Delete(form.Id);
            // The replacement box is 4 × 4 × 6 = 96, the volume asserted on the shape after
            // update.
            FreeFormElement.Create(editor, box(4, 6));
            // The editor data stored in the family's dictionary under Sof_Key is read back and
            // passed to update along with both documents.
            new BrareRio.DBUtils.ProjectDictionaryAccess(editor).deserializeFromDictionary(DirectShapeEditorData.Sof_Key, out DirectShapeEditorData data);
            new DirectShapeEditor(app.Application, ds).update(document, editor, data);
            Assert.Equal(96, geometry<Solid>(ds).Single().Volume, 6);
        }

        [Fact]
        public void MatchFloorShape2TopographyLaysTheShapePointsOnTheTerrain()
        {
            var document = new Document();
            // The terrain rises 1 in 10 along x, from 1 at x = 0.
            var terrain = Autodesk.Revit.DB.Architecture.TopographySurface.Create(document,
                new[] { p(-10, -10, 0), p(30, -10, 4), p(30, 30, 4), p(-10, 30, 0) }, new[] { new PolymeshFacet(0, 1, 2), new PolymeshFacet(0, 2, 3) });
            // The floor gets its shape from the points drawn below; shape editing has to be
            // enabled before DrawPoint.
            var floor = document.Create.NewFloor(new CurveArray(), false);
            floor.SlabShapeEditor.Enable();
            // Points at x = 0, 10 and 20, all at y = 5. The terrain corners give z = (x + 10) / 10
            // in both facets, so the expected heights are 1, 2 and 3.
            var vertices = new[] { 0, 10, 20 }.Select(x => floor.SlabShapeEditor.DrawPoint(p(x, 5))).ToList();
            var app = host(document);
            // The terrain is picked first and the floor second.
            app.ActiveUIDocument.Selection.SetReferences(new[] { new Reference(terrain), new Reference(floor) });

            Assert.Equal(Result.Succeeded, run(new MatchFloorShape2Topography(), app, out _));

            // Heights are rounded to 9 digits so that tiny numeric error does not break the exact
            // comparison.
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, vertices.Select(v => Math.Round(v.Position.Z, 9)));
        }

        [Fact]
        public void OrientReferencePointCmdTurnsThePointAlongThePickedCurve()
        {
            var document = new Document { IsFamilyDocument = true };
            // The point (5,5) lies on the picked line from (0,0) to (10,10). Turning it along the
            // line must give a basis X of (1,1,0) normalised and leave the origin at (5,5).
            var point = document.FamilyCreate.NewReferencePoint(p(5, 5));
            var line = modelCurve(document, Line.CreateBound(p(0, 0), p(10, 10)));
            var app = host(document);
            app.ActiveUIDocument.Selection.SetReferences(new[] { new Reference(point), line.GeometryCurve.Reference });

            Assert.Equal(Result.Succeeded, execute(new OrientReferencePointCmd(), app));

            var frame = point.GetCoordinateSystem();
            Assert.True(frame.BasisX.IsAlmostEqualTo(new XYZ(1, 1, 0).Normalize()));
            Assert.True(frame.Origin.IsAlmostEqualTo(p(5, 5)));
        }

        [Fact]
        public void CreateGeometryReportCmdWritesTheSelectedElementsBesideTheDocument()
        {
            var dir = folder("report");
            // The document path sets the report's folder and the first part of its file name.
            var document = new Document { PathName = Path.Combine(dir, "Bridge.rvt") };
            document.ActiveView = View3D.CreateIsometric(document, all<ViewFamilyType>(document).First(t => t.ViewFamily == ViewFamily.ThreeDimensional).Id);
            document.ActiveView.Name = "3D View";
            var line = modelCurve(document, Line.CreateBound(p(0, 0), p(10, 0)));
            var ds = shape(document, new[] { box(2, 1) });
            var app = host(document);
            app.ActiveUIDocument.Selection.SetElementIds(new[] { line.Id, ds.Id });

            Assert.Equal(Result.Succeeded, execute(new CreateGeometryReportCmd(), app));

            // The file name is the document name Bridge and the view name 3D View, joined by an
            // underscore, with the space turned into a hyphen.
            var report = File.ReadAllText(Path.Combine(dir, "Bridge_3D-View.dat"));
            Assert.Contains("Category: Lines", report);
            Assert.Contains("Curve Geometry: EndPoint(0) -> X=0.0000,Y=0.0000,Z=0.0000, EndPoint(1) -> X=10.0000,Y=0.0000,Z=0.0000", report);
            // The 2 by 2 by 1 box has volume 4, surface area 2·4 + 4·2 = 16 and centroid (1, 1,
            // 0.5). Removing carriage returns lets the check hold for either line ending.
            Assert.Contains("Solid[0]:\nVolume=4, SurfaceArea=16, Centroid=(1.000000000, 1.000000000, 0.500000000)", report.Replace("\r", ""));
            // The box's 12 edges, each once.
            Assert.Equal(12, System.Text.RegularExpressions.Regex.Matches(report, @"\n Edge\[").Count);
            // Both selected elements, the line and the shape, are counted.
            Assert.Contains("Report created for 2 elements", report);
        }

        [Fact]
        public void Measure3DShowsTheSegmentsOfAChainOfPointsPickedOnElementsAndTheirTotal()
        {
            var app = host(new Document());
            // The first segment runs (0,0,0) to (3,4,12): √(9 + 16 + 144) = 13. The second runs
            // (3,4,12) to (5,7,18), a step of (2,3,6): length 7.
            var lines = geometry<Line>(shape(app.ActiveUIDocument.Document, new[] { Line.CreateBound(p(0, 0, 0), p(3, 4, 12)), Line.CreateBound(p(3, 4, 12), p(5, 7, 18)) }));
            // Three endpoint picks form a chain of two segments, whose total is 20.
            app.ActiveUIDocument.Selection.SetReferences(new[] { lines[0].GetEndPointReference(0), lines[0].GetEndPointReference(1), lines[1].GetEndPointReference(1) });

            var shown = console(() => Assert.Equal(Result.Succeeded, execute(new BrareRio.Revit.Infra.Tools.Measure3D(), app)));

            // Converts feet to metres with three decimals; for example, 13 ft gives 3.9624, shown
            // as "3.962 m".
            string m(double feet) => (feet * 0.3048).ToString("0.000") + " m";
            Assert.Contains("Measure 3D: Chain:\n1: " + m(13) + "\n2: " + m(7) + "\nTotal length: " + m(20), shown.Replace("\r", ""));
        }

        [Fact]
        public void GeometryToolsStopOnAMissingPickOrTheWrongDocument()
        {
            var app = host(new Document());
            // With nothing picked, Measure3D returns Cancelled and prints nothing.
            Assert.Equal(string.Empty, console(() => Assert.Equal(Result.Cancelled, execute(new BrareRio.Revit.Infra.Tools.Measure3D(), app))));

            // An empty selection makes the command fail with the localised resource text as its
            // message.
            Assert.Equal(Result.Failed, run(new EditDirectShapeCmd(), app, out var message));
            Assert.Equal(InfraResources.Instance.Provider.GetString("SIX_ERROR_NO_DIRECTSHAPE_SELECTED"), message);

            // Run in a project document rather than a family document, this command fails with the
            // fixed English message.
            Assert.Equal(Result.Failed, run(new CreateLoftFromEdges(), app, out message));
            Assert.Equal("Command only valid in Family Document", message);
        }

        /// <summary>
        /// A GUID in the name keeps each call's directory apart from those of other tests and runs;
        /// the full path is returned, and the directory is not removed afterwards.
        /// </summary>
        static string folder(string name) => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "six_" + name + "_" + Guid.NewGuid())).FullName;

        [Fact]
        public void PrecisionSettingsAreKeptInTheProjectDictionaryUntilCleared()
        {
            // The key of AxisApproximationData, whose class does not load here (it has a WPF field).
            const string key = "BRARERIO_AXIS_APPROXIMATION_DATA";
            var document = new Document();
            // Each dictionary change runs inside a started and committed InfraImportTransaction.
            void change(Action action)
            {
                using (var t = new InfraImportTransaction(document, "PrecisionSettings"))
                {
                    t.Start();
                    action();
                    t.Commit();
                }
            }

            // A PrecisionSettingsData is stored under the axis approximation key and must read
            // back with the same values.
            change(() => new BrareRio.DBUtils.ProjectDictionaryAccess(document).serializeToDictionary(key,
                new BrareRio.Revit.Infra.Dialogs.PrecisionSettingsData { UseRelative = true, RelativeTol = 0.25 }));
            Assert.True(new BrareRio.DBUtils.ProjectDictionaryAccess(document).deserializeFromDictionary(key, out BrareRio.Revit.Infra.Dialogs.PrecisionSettingsData read));
            Assert.True(read.UseRelative);
            Assert.Equal(0.25, read.RelativeTol);

            change(() => new BrareRio.DBUtils.ProjectDictionaryAccess(document).removeFromDictionary(key));
            // Once the entry is removed, deserializeFromDictionary returns false.
            Assert.False(new BrareRio.DBUtils.ProjectDictionaryAccess(document).deserializeFromDictionary(key, out read));
        }

        [Fact]
        public void TheLanguageChosenIsTheOneTheResourcesUse()
        {
            // Both private static methods are reached through reflection.
            var choose = typeof(LanguageSelectionCmd).GetMethod("setBrarerioLanguage", BindingFlags.NonPublic | BindingFlags.Static);
            var followRevit = typeof(LanguageSelectionCmd).GetMethod("removeBrarerioLanguage", BindingFlags.NonPublic | BindingFlags.Static);
            // A new provider is built for each check, after each change of the language setting.
            BrareRio.ResourceProvider resources() => BrareRio.ResourceProvider.create("BrareRio.Revit.Infra.Properties.Resources", typeof(InfraResources).Assembly);
            // The registry setting in force before the test is kept so finally can restore it;
            // when there was none, nothing is restored.
            var before = BrareRio.Registry.readBrarerioLanguage();
            try
            {
                // "0" is the dialog's code of Deutsch.
                choose.Invoke(null, new object[] { "0" });
                Assert.Equal("de", resources().getCultureInfo().Name);
                Assert.Equal("Bridge Modeler", resources().GetString("SIX_APP_NAME_SHORT"));

                // With the add-in's choice removed, the resources fall back to the current UI
                // culture.
                followRevit.Invoke(null, null);
                Assert.Equal(System.Globalization.CultureInfo.CurrentUICulture, resources().getCultureInfo());
            }
            finally
            {
                if (before != null)
                    choose.Invoke(null, new object[] { before });
            }
        }

        [Fact]
        public void ExportScheduleCmdWritesTheRowsOfTheActiveScheduleBesideTheDocument()
        {
            var dir = folder("schedule");
            var document = new Document { PathName = Path.Combine(dir, "Bridge.rvt") };
            // A key schedule whose first field is headed Key Name, with two body rows inserted;
            // the export is expected to give the heading and then the rows 1 and 2.
            var schedule = ViewSchedule.CreateKeySchedule(document, new ElementId(BuiltInCategory.OST_GenericModel));
            schedule.Name = "Bearings";
            schedule.Definition.GetField(0).ColumnHeading = "Key Name";
            schedule.GetTableData().GetSectionData(SectionType.Body).InsertRow(0);
            schedule.GetTableData().GetSectionData(SectionType.Body).InsertRow(1);
            document.ActiveView = schedule;

            Assert.Equal(Result.Succeeded, execute(new ExportScheduleCmd(), host(document)));

            // The file takes the schedule's name and lands in the document's folder.
            Assert.Equal(new[] { "Key Name", "1", "2" }, File.ReadAllLines(Path.Combine(dir, "Bearings.txt")));
        }

        [Fact]
        public void ExportActiveViewAsksTheHostForTheActiveViewInTheDocumentFolder()
        {
            var dir = folder("export");
            var document = new Document { PathName = Path.Combine(dir, "Bridge.rvt") };
            document.ActiveView = View3D.CreateIsometric(document, all<ViewFamilyType>(document).First(t => t.ViewFamily == ViewFamily.ThreeDimensional).Id);
            document.ActiveView.Name = "Deck 3D";
            var app = host(document);

            Assert.Equal(Result.Succeeded, execute(new ExportActiveViewDXFCmd(), app));
            Assert.Equal(Result.Succeeded, execute(new ExportActiveViewSATCmd(), app));

            // The view is identified by its name and its integer element id.
            var view = $"view: Deck 3D ({document.ActiveView.Id.IntegerValue})";
            // Each export writes a file named after the active view, with the format's extension,
            // in the document folder; its lines give the options type and the view.
            Assert.Equal(new[] { "options: DXFExportOptions", view }, File.ReadAllLines(Path.Combine(dir, "Deck 3D.dxf")));
            Assert.Equal(new[] { "options: SATExportOptions", view }, File.ReadAllLines(Path.Combine(dir, "Deck 3D.sat")));
        }

        [Fact]
        public void LoadAllFamiliesLoadsTheFamilyFilesOfTheDataFolderAndSkipsOneItCannot()
        {
            // The data folder sits next to the add-in's assembly.
            var data = Path.Combine(Path.GetDirectoryName(typeof(LoadAllFamilies).Assembly.Location), "data");
            try
            {
                Directory.CreateDirectory(Path.Combine(data, "piers"));
                // One family is saved in a subfolder, so passing means subfolders are searched.
                // Broken.rfa holds plain text and must be skipped without failing the command.
                new Document { IsFamilyDocument = true }.SaveAs(Path.Combine(data, "Abutment.rfa"), new SaveAsOptions());
                new Document { IsFamilyDocument = true }.SaveAs(Path.Combine(data, "piers", "Pier.rfa"), new SaveAsOptions());
                File.WriteAllText(Path.Combine(data, "Broken.rfa"), "no family");
                var document = new Document();

                Assert.Equal(Result.Succeeded, execute(new LoadAllFamilies(), host(document)));

                // Other tests keep their families in the same folder: only these three are asserted on.
                var loaded = all<Family>(document).Select(f => f.Name).ToList();
                Assert.Contains("Abutment", loaded);
                Assert.Contains("Pier", loaded);
                Assert.DoesNotContain("Broken", loaded);
            }
            finally
            {
                // Only the files and folder this test created are deleted.
                File.Delete(Path.Combine(data, "Abutment.rfa"));
                File.Delete(Path.Combine(data, "Broken.rfa"));
                Directory.Delete(Path.Combine(data, "piers"), true);
            }
        }

        [Fact]
        public void CmdDoTaskEvaluatesItsScriptAndAScriptThatDoesNotCompileGivesNoValue()
        {
            // CmdDoTask's subExecute opens its preview window only (WPF); its scripted task is evaluateVariable.
            var shown = console(() => typeof(CmdDoTask).GetMethod("evaluateVariable", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new CmdDoTask(), null));
            // The script prints the squares of 1 to 10, one per line; the text after "t = " is not
            // checked.
            Assert.Contains("Evaluator: x = 1\n4\n9\n16\n25\n36\n49\n64\n81\n100 - t = ", shown);

            var evaluator = new ScriptEvaluator<double, double>();
            // A script with an unclosed parenthesis is rejected by SetScript itself.
            Assert.False(evaluator.SetScript("Pow(1 + #A, 2"));
            // A script with an unknown name is accepted by SetScript; the error only shows on
            // Evaluate, as a CompileError in Item1. The value for #A comes from the dictionary key
            // A.
            Assert.True(evaluator.SetScript("Pow(1 + #A, 2) + Unknown"));
            Assert.Equal(CSharpEvaluator.EvaluatorError.CompileError, evaluator.Evaluate(new Dictionary<string, double> { ["A"] = 1 }).Item1);
        }

        [Fact]
        public void CmdLogFileLooksForTheLogTheAddInWrites()
        {
            var log = BrareRio.Application.Instance.LogFilePath;
            // Writing a message first makes sure the log file exists.
            BrareRio.Application.Instance.logMessage("The log is there.");
            var app = host(new Document());
            // Opening the log is the shell's work: where no program opens a file, starting it fails.
            var opened = console(() => Assert.True(Record.Exception(() => execute(new CmdLogFile(), app)) is var error
                && (error == null || error is System.ComponentModel.Win32Exception)));
            Assert.DoesNotContain("not found", opened);

            // The log is moved aside so the command fails and names the path it looked for;
            // finally moves the file back.
            File.Move(log, log + ".kept");
            try
            {
                var shown = console(() => Assert.Equal(Result.Failed, execute(new CmdLogFile(), app)));
                Assert.Contains($"The Log File \"{log}\" was not found.", shown);
            }
            finally
            {
                File.Move(log + ".kept", log);
            }
        }

        [Fact]
        public void LicenseUpdateCmdNamesTheUpdateToolItDoesNotFind()
        {
            var message = "";
            Assert.Equal(Result.Failed, new LicenseUpdateCmd().Execute(new ExternalCommandData(host(new Document())), ref message, new ElementSet()));
            // The failure message ends with the path of license_update.exe under the add-in's
            // assembly folder.
            Assert.EndsWith(Path.Combine(Path.GetDirectoryName(typeof(LicenseUpdateCmd).Assembly.Location), @"license_update\license_update.exe"), message);
        }
    }
}
