/*
 * Round-trips a bridge model through the analysis database. Each test exports an axis and
 * rectangular beams into Model.cdb inside a temporary folder owned by the test instance, then
 * imports that file into a new document with CabdImportManager and checks the elements, geometry,
 * grids, families or report lines that come out. exportModel has to run before any import, because
 * every import reads the file it leaves at CdbPath. A MappingSet decides which exported element
 * types and material numbers reach the document, and unmapped materials are skipped and reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Analysis.Import;
using BrareRio.DB;
using BrareRio.DBUtils;
using BrareRio.Revit.Infra;
using Xunit;
using ElementType = BrareRio.Analysis.Export.ElementType;
using RevitApplication = Autodesk.Revit.ApplicationServices.Application;

namespace BrareRio.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own folder and application
    /// object, and Dispose deletes the folder with everything written into it.
    /// </summary>
    public class CabdJobTests : IDisposable
    {
        /// <summary>
        /// Lengths are in feet. The beam is 60 long and its section is 2 wide and 1 high, so the
        /// imported solid must hold 60 × 2 × 1 = 120 cubic feet.
        /// </summary>
        const double c_length = 60.0, c_width = 2.0, c_height = 1.0;

        /// <summary>
        /// This only names the folder; newDocument creates it, which is why Dispose checks that it
        /// exists.
        /// </summary>
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "cabd_" + Guid.NewGuid());
        readonly RevitApplication m_app = new RevitApplication();

        /// <summary>
        /// The single database file for this instance: exportModel writes it and every import reads
        /// it.
        /// </summary>
        string CdbPath => Path.Combine(m_dir, "Model.cdb");

        public void Dispose()
        {
            if (Directory.Exists(m_dir))
                Directory.Delete(m_dir, true);
        }

        Document newDocument(string name)
        {
            // exportModel calls this before it opens CdbPath, so the folder already exists when
            // the database file is created inside it.
            Directory.CreateDirectory(m_dir);
            var document = m_app.open(new Document { PathName = Path.Combine(m_dir, name + ".rvt") });
            TestHost.show(document);
            return document;
        }

        /// <summary>
        /// Material.Create returns an id, and getElement turns that id into the Material. The
        /// export tests and the mappings both rely on this.
        /// </summary>
        static Material material(Document document, string name) => document.getElement<Material>(Material.Create(document, name));

        static List<int> keys(ICdb cdb, int kwh)
        {
            var kwls = new HashSet<int>();
            cdb.getKeysForKwh(kwh, kwls);
            // The keys come back as a set, so they are sorted before being compared with ordered
            // arrays.
            return kwls.OrderBy(k => k).ToList();
        }

        /// <summary>A straight axis of c_length feet along X, and its rectangular section at a station,
        /// as the component's profile gives it (local Y and Z, the profile's width and height).</summary>
        static ElevationSection section(brarerio.model.bridge.Axis axis, double station)
        {
            // Gives the frame of the alignment curve at the station, and the profile below is
            // placed in that frame.
            var frame = InfraCurveFactory.getDerivativesAtStation(InfraCurveFactory.computeSofGeoCurve(axis.geometry), station);
            // The corners lie in the local plane X = 0. Y runs from -1 to 1 across the axis and Z
            // runs from 0 down to -1, so the top edge sits on the axis and the section hangs below
            // it.
            var corners = new[] { new XYZ(0, -c_width / 2, 0), new XYZ(0, c_width / 2, 0), new XYZ(0, c_width / 2, -c_height), new XYZ(0, -c_width / 2, -c_height) };
            // Using (i + 1) % 4 joins corner 3 back to corner 0, which closes the rectangle with
            // four lines.
            var curves = Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(corners[i], corners[(i + 1) % 4])).ToList();
            return curves.defineSectionFromProfile(frame, station, "");
        }

        /// <summary>The export of a model with an axis and beams of rectangular section on it, one of
        /// each material named: the axis record as the export command writes it before it starts
        /// its engine, then the beams by the engine. The engine's own step from a component's
        /// profile family to its sections (StructuralComponent.processData) reads a dialog data
        /// class with a WPF field, so each beam is handed to the engine with the sections that step
        /// gives.</summary>
        brarerio.model.bridge.Axis exportModel(params string[] materials)
        {
            var document = newDocument("Source");
            // Two points c_length apart become an axis measured by distance along the curve. The
            // sections below are cut at stations 0 and c_length of this axis.
            var axis = new List<XYZ> { XYZ.Zero, new XYZ(c_length, 0, 0) }.ToAxisDefinition(ParametrizationMode.DistanceOnCurve, document);

            using (var cdb = new FileCdb())
            {
                // open creates the file if it is missing. The using block closes it again before
                // the engine is built on the same path.
                Assert.Equal(CdbError.NONE, cdb.open(CdbPath));
                // 0 means writeCdb wrote the axis record.
                Assert.Equal(0, AxisTestData.writeAxisRecord(axis, cdb));
            }

            var engine = new CabdExportEngine(new CabdExportEngine.CabdExportData { Document = document, Axis = axis, CdbPath = CdbPath });
            foreach (string name in materials)
            {
                // Each material name gives one component whose Id is that name and whose segment
                // runs from the axis's first placement to its last.
                var definition = new ComponentDefinition
                {
                    Id = name,
                    Segment = new brarerio.model.bridge.BridgeSegment { Axis = axis, start_placement = axis.placements.First(), end_placement = axis.placements.Last() }
                };
                var options = new ParametricModelGenerationOptions { Name = name, Material = material(document, name), ProfileTypeName = "Rectangle" };
                var beam = new ExportableComponent(document, StructuralComponent.CreateComponent(definition, options));
                // One section at each end of the beam. The wireframe test finds these again as
                // outlines of four lines each.
                var sections = ExportableParametricSection.CreateSection(new List<ElevationSection> { section(axis, 0), section(axis, c_length) });
                // The other tests read the materials as numbered in the order they are named: the
                // first, Concrete, is material 1 and a second, Steel, is material 2.
                Assert.True(engine.addComponent(beam, sections, new RelatedComponent { Definition = definition }));
            }
            Assert.True(engine.ExportModel());
            return axis;
        }

        /// <summary>
        /// Direct shapes are the default mode. The task report is not shown, and the report test
        /// reads the log lines instead.
        /// </summary>
        CabdImportManager importer(Document document, CabdModel.MappingSet mapping, CabdModel.ModelImportMode mode = CabdModel.ModelImportMode.DirectShapes) =>
            new CabdImportManager(m_app, document, new CabdModel.ImportOptions { SourceFile = CdbPath, Mode = mode }, mapping) { ShowTaskReport = false };

        /// <summary>The exported beam (material 1) mapped to a structural framing of the document's
        /// Concrete, the axis's start placement chosen.</summary>
        static CabdModel.MappingSet beamMapping(Material concrete)
        {
            var mapping = new CabdModel.MappingSet();
            // Beams without eccentricity become structural framing, and any other element type
            // gets no category here.
            mapping.ElementCategories[(int)ElementType.Beam_NoEcc] = (int)BuiltInCategory.OST_StructuralFraming;
            mapping.Materials[1] = concrete.Id.IntegerValue;
            // Placement "0" is the axis's start. Only the placements listed here are imported, and
            // each one becomes a grid whose name ends in "-0".
            mapping.ImportPlacements.Add("0");
            return mapping;
        }

        void import(Document document, CabdModel.MappingSet mapping, CabdModel.ModelImportMode mode = CabdModel.ModelImportMode.DirectShapes)
        {
            using (var manager = importer(document, mapping, mode))
            {
                // initialize has to succeed before processModelGeneration runs.
                Assert.True(manager.initialize());
                Assert.Equal(Autodesk.Revit.UI.Result.Succeeded, manager.processModelGeneration(out string message));
            }
        }

        [Fact]
        public void AnExportedAxisAndBeamAreImportedAgainWithTheMappingGiven()
        {
            var source = exportModel("Concrete");
            using (var cdb = new FileCdb())
            {
                Assert.Equal(CdbError.NONE, cdb.open(CdbPath));
                Assert.True(cdb.hasSystemInfoData());
                // One material, one section and one structural line, with nodes 1 and 2 for that
                // single line.
                Assert.Equal(new[] { 1 }, keys(cdb, MaterialSystem.c_materialKwh));
                Assert.Equal(new[] { 1 }, keys(cdb, CabdExportEngine.c_sectionKwh));
                Assert.Equal(new[] { 1 }, keys(cdb, CabdExportEngine.c_structuralLineKwh));
                Assert.Equal(new[] { 1, 2 }, keys(cdb, CabdExportEngine.c_nodeKwh));
                // The axis and one shape curve for each corner of the section.
                Assert.Equal(5, keys(cdb, CadbExtractor.c_axisKwh).Count);
            }

            var document = newDocument("Target");
            var concrete = material(document, "Concrete");
            import(document, beamMapping(concrete));

            // Exactly one axis is found, and it keeps the exported axis's id.
            var axis = AxisFactory.CollectAxes(document).Single().Item1;
            Assert.Equal(source.id, axis.id);
            var beam = new FilteredElementCollector(document).OfClass(typeof(DirectShape)).Cast<DirectShape>()
                .Single(ds => ds.Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralFraming);
            var solid = beam.get_Geometry(new Options()).OfType<Solid>().Single();
            // Compared to 3 decimal places against 60 × 2 × 1 = 120.
            Assert.Equal(c_length * c_width * c_height, solid.Volume, 3);
            // Every face of the solid carries the mapped concrete, not merely one of them.
            Assert.All(solid.Faces.Cast<Face>(), face => Assert.Equal(concrete.Id, face.MaterialElementId));
            // The placement chosen (the axis's start) is imported as a grid, the other one is not.
            var grids = new FilteredElementCollector(document).OfClass(typeof(Grid)).Cast<Grid>().Select(g => g.Name).ToList();
            Assert.Single(grids, name => name.EndsWith("-0"));
            Assert.DoesNotContain(grids, name => name.EndsWith("-1"));
        }

        /// <summary>The host's part: the add-in's family templates beside it (data\model), the adaptive
        /// generic model and the adaptive profile with its reference planes and its section view along
        /// X. Returns their folder.</summary>
        static string installModelTemplates()
        {
            // The templates go in data\model beside the add-in's assembly. The Windows separator
            // is written out explicitly.
            var folder = Path.Combine(Path.GetDirectoryName(typeof(InfraExtension).Assembly.Location), "data" + "\\" + "model");
            Directory.CreateDirectory(folder);
            // Overwriting lets a later run save over templates that an earlier run left behind.
            var options = new SaveAsOptions { OverwriteExistingFile = true };
            new Document { IsFamilyDocument = true }.SaveAs(Path.Combine(folder, "Metric_Generic_Model_Adaptive.rft"), options);
            var profile = new Document { IsFamilyDocument = true };
            // Each reference plane passes through the origin and is spanned by a and b. The
            // profile template names its three planes after the pairs of axes.
            void plane(string name, XYZ a, XYZ b) => profile.FamilyCreate.NewReferencePlane(XYZ.Zero, a, b, null).Name = name;
            plane("BrareRio_XZ", XYZ.BasisX, XYZ.BasisZ);
            plane("BrareRio_YZ", XYZ.BasisY, XYZ.BasisZ);
            plane("BrareRio_XY", XYZ.BasisX, XYZ.BasisY);
            // Setting the box's view direction (BasisZ) to X, with Y to the right and Z up, makes
            // the section view look along the beam at the Y–Z plane.
            var across = new BoundingBoxXYZ { Transform = new Transform(Transform.Identity) { BasisX = XYZ.BasisY, BasisY = XYZ.BasisZ, BasisZ = XYZ.BasisX } };
            var sectionType = new FilteredElementCollector(profile).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>().First(t => t.ViewFamily == ViewFamily.Section);
            ViewSection.CreateSection(profile, sectionType.Id, across).Name = "BrareRio_YZ";
            profile.SaveAs(Path.Combine(folder, "Metric_Generic_Model_Adaptive_Profile.rft"), options);
            return folder;
        }

        [Fact]
        public void TheOtherModesImportTheBeamAsItsWireFrameOrAsAnAdaptiveFamilyPlaced()
        {
            exportModel("Concrete");

            var wire = newDocument("WireFrame");
            import(wire, beamMapping(material(wire, "Concrete")), CabdModel.ModelImportMode.WireFrame);
            var beam = new FilteredElementCollector(wire).OfClass(typeof(DirectShape)).Cast<DirectShape>()
                .Single(ds => ds.Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralFraming);
            // Cast<Curve> throws if the wire frame holds anything other than curves.
            var curves = beam.get_Geometry(new Options()).Cast<Curve>().ToList();
            // The beam's axis, then the outline of each section, four lines across the axis.
            Assert.True(curves[0].GetEndPoint(0).IsAlmostEqualTo(XYZ.Zero) && curves[0].GetEndPoint(1).IsAlmostEqualTo(new XYZ(c_length, 0, 0)));
            var outlines = curves.Skip(1).ToList();
            // Each outline line has the same X at both ends, so it lies in a plane across the
            // axis, which is the plane of a section.
            Assert.All(outlines, c => Assert.Equal(c.GetEndPoint(0).X, c.GetEndPoint(1).X, 9));
            // The first four lines make one section outline, with perimeter 2 × (2 + 1) = 6.
            Assert.Equal(2 * (c_width + c_height), outlines.Take(4).Sum(c => c.Length), 9);

            // The templates are only needed for the parametric import. The finally block removes
            // them so they do not stay beside the assembly for other tests.
            var models = installModelTemplates();
            try
            {
                var parametric = newDocument("Parametric");
                import(parametric, beamMapping(material(parametric, "Concrete")), CabdModel.ModelImportMode.ParametricModel);

                // The family of the beam (structural line 1), its solid form through the beam's sections.
                var family = new FilteredElementCollector(parametric).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Single().Symbol.Family;
                Assert.EndsWith("-1", family.Name);
                var form = new FilteredElementCollector(parametric.EditFamily(family)).OfClass(typeof(Form)).Cast<Form>().Single();
                Assert.True(form.IsSolid);
                // Each section gives one profile of the form and four outline lines, so the
                // profile count is the line count divided by 4.
                Assert.Equal(outlines.Count / 4, form.ProfileCount);
            }
            finally
            {
                Directory.Delete(models, true);
            }
        }

        [Fact]
        public void TheTaskReportListsEachElementDoneAndEachOneSkipped()
        {
            // Concrete becomes material 1 and Steel becomes material 2.
            exportModel("Concrete", "Steel");
            var document = newDocument("Target");
            var mapping = new CabdModel.MappingSet();
            mapping.ElementCategories[(int)ElementType.Beam_NoEcc] = (int)BuiltInCategory.OST_StructuralFraming;
            // Only material 1 is mapped, so the Steel beam has no material mapping and must be
            // skipped.
            mapping.Materials[1] = material(document, "Concrete").Id.IntegerValue;

            // The report is the text of the log lines written while the action runs.
            string report = TestHost.newLogLines(() =>
            {
                using (var manager = importer(document, mapping))
                {
                    // initialize's result is not checked here; only the generation result is.
                    manager.initialize();
                    Assert.Equal(Autodesk.Revit.UI.Result.Succeeded, manager.processModelGeneration(out string message));
                }
            });

            Assert.Contains("CreateElements > Element 1 created", report);
            Assert.Contains("ProcessData > Warning: Element 2 skipped: no material mapping for material 2", report);
            // The skipped beam leaves exactly one framing shape.
            Assert.Single(new FilteredElementCollector(document).OfClass(typeof(DirectShape)).Cast<DirectShape>(),
                ds => ds.Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralFraming);
        }

        [Fact]
        public void ADatabaseWithoutSystemOrAMissingFileIsNotImported()
        {
            // With no materials named, the file holds the axis record and whatever the engine
            // writes without components.
            exportModel();
            using (var cdb = new FileCdb())
            {
                Assert.Equal(CdbError.NONE, cdb.open(CdbPath));
                // Removes the record at (10, 0). The import then reports missing system data, so
                // this is the record it looks for.
                Assert.Equal(CdbError.NONE, cdb.del(10, 0));
            }
            var document = newDocument("Target");
            string report = TestHost.newLogLines(() =>
            {
                using (var manager = importer(document, new CabdModel.MappingSet()))
                {
                    manager.initialize();
                    Assert.Equal(Autodesk.Revit.UI.Result.Failed, manager.processModelGeneration(out string message));
                }
                // The file is deleted between the two imports, so the second import cannot open
                // any database.
                File.Delete(CdbPath);
                using (var manager = importer(document, new CabdModel.MappingSet()))
                {
                    manager.initialize();
                    Assert.Equal(Autodesk.Revit.UI.Result.Failed, manager.processModelGeneration(out string message));
                }
            });

            Assert.Contains("ProcessData > Error: " + InfraResources.Instance.Provider.GetString("SIX_ERROR_CDB_IMPORT_NO_SYSTEM_DATA_CDB"), report);
            Assert.Contains("ProcessData > Error: " + InfraResources.Instance.Provider.GetString("SIX_ERROR_CDB_IMPORT_CANNOT_OPEN_CDB"), report);
            // Neither failed import creates a direct shape, and that includes the axis.
            Assert.Empty(new FilteredElementCollector(document).OfClass(typeof(DirectShape)));
        }
    }
}
