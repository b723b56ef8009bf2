/*
 * Exercises the girder, beams-system, cross-beam, parapet, railing and tendon commands of the
 * add-in against documents that each test builds afresh with the GirderJobHelpers functions. The
 * girder tests share one path. girderReferenceFamily draws reference lines in a family, marks some
 * of them and loads the family. references reads the marked curves back through
 * GirderSystem.GetFamilyGeometryAtStation, and referencesAtPlacements keys them by placement.
 * CreateSpan, or CreateSpanGeometry reached by reflection, turns them into girder or beam curves.
 * Commands run through runBehindLicence, where the UIDocument's selection or picks decide what
 * they act on, and TaskDialog.SetAnswers presets the dialog choice a command will read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.Infra;
using BrareRio.Revit.Infra.Dialogs;
using Xunit;
using static BrareRio.Tests.GirderJobHelpers;

namespace BrareRio.Tests
{
    public class GirderJobTests
    {
        /// <summary>
        /// A girder reference family as its author makes it: one adaptive point and two lines across
        /// the section, y from -w to w at heights 0 and -1; the user marks the first with the
        /// marker command. Loaded into the project.
        /// </summary>
        static (FamilySymbol symbol, List<ModelCurve> lines) girderReferenceFamily(Document doc, double w, ExternalCommandBase marker)
        {
            // The family document is opened in the project's application before anything is drawn
            // in it. The later marker command and LoadFamily both work on this document.
            var fDoc = new Document { IsFamilyDocument = true };
            doc.Application.open(fDoc);
            var lines = inTransaction(fDoc, () =>
            {
                var pt = fDoc.FamilyCreate.NewReferencePoint(p(0, 0, 0));
                // The single reference point at the origin becomes a placement point, which makes
                // the family adaptive.
                AdaptiveComponentFamilyUtils.MakeAdaptivePoint(fDoc, pt.Id, AdaptivePointType.PlacementPoint);
                // The plane has normal X through the origin, so it is the YZ plane. Every line
                // built below, from (0, -w, z) to (0, w, z), lies in it.
                var plane = SketchPlane.Create(fDoc, Plane.CreateByNormalAndOrigin(XYZ.BasisX, XYZ.Zero));
                // This builds two lines, at heights 0 and -1. With w = 3, each runs from y = -3 to
                // y = 3, which gives a 6 ft reference line.
                return new[] { 0.0, -1.0 }.Select(z =>
                {
                    var line = fDoc.FamilyCreate.NewModelCurve(Line.CreateBound(p(0, -w, z), p(0, w, z)), plane);
                    line.get_Parameter(BuiltInParameter.FAMILY_VISIBILITY_PARAM).Set(1);
                    return line;
                }).ToList();
            });
            string message = "";
            // Only the first line, the one at height 0, is picked for the marker. The line at -1
            // stays unmarked, which is why the tests later find a single reference curve at Z 0.
            Assert.Equal(Result.Succeeded, runBehindLicence(marker, picking(fDoc, lines.Take(1)), ref message));
            // The family is loaded into the project in a project transaction. The lines are
            // returned with the symbol so that tests can run further commands on them.
            var family = inTransaction(doc, () => fDoc.LoadFamily(doc));
            return (doc.GetElement(family.GetFamilySymbolIds().First()) as FamilySymbol, lines);
        }

        /// <summary>The family's curves that the girder system takes as references, as it reads them.</summary>
        static List<Curve> references(FamilySymbol symbol, brarerio.model.bridge.Axis axis) =>
            GirderSystem.GetFamilyGeometryAtStation(symbol, 0, new List<brarerio.model.bridge.SectionParameter>(), new ParameterEvaluator(axis),
                curves => curves.Where(cv => cv.Element != null && cv.Element.LineStyle.Name == "BrareRio_Girder_Reference").Select(cv => cv.GeometryCurve.Clone()).ToList());

        /// <summary>
        /// Marking the top line makes it the only reference and leaves it visible. Unmarking every
        /// line leaves no references.
        /// </summary>
        [Fact]
        public void GirderReferenceMarkedInAFamilyIsFoundAgainAndUnmarked()
        {
            var doc = project();
            var axis = straightAxis(doc, 100, 0, 100);
            var (symbol, lines) = girderReferenceFamily(doc, 3, new GirderReferenceMarker());

            var found = references(symbol, axis.data);
            // The marked line is the one at height 0, so the single curve found starts at Z 0.
            Assert.Equal(0.0, found.Single().GetEndPoint(0).Z, 9);
            // The plain marker leaves the line visible (1). The invisible marker in the next test
            // sets 0.
            Assert.Equal(1, lines[0].get_Parameter(BuiltInParameter.IS_VISIBLE_PARAM).AsInteger());

            string message = "";
            // Both lines are picked, including the one that was never marked. After the command,
            // no curve in the family has the reference line style.
            Assert.Equal(Result.Succeeded, runBehindLicence(new GirderReferenceUnmarker(), picking(lines[0].Document, lines), ref message));
            Assert.Empty(references(symbol, axis.data));
        }

        [Fact]
        public void InvisibleMarkerHidesTheReferenceAndNothingPickedFails()
        {
            var doc = project();
            var (symbol, lines) = girderReferenceFamily(doc, 3, new GirderReferenceInvisibleMarker());
            // The invisible marker still gives the line the reference line style, as the plain
            // marker does.
            Assert.Equal("BrareRio_Girder_Reference", lines[0].LineStyle.Name);
            Assert.Equal(0, lines[0].get_Parameter(BuiltInParameter.IS_VISIBLE_PARAM).AsInteger());

            string message = "";
            // A fresh UIDocument has nothing selected or picked, so the marker has no line to act
            // on and fails.
            Assert.Equal(Result.Failed, runBehindLicence(new GirderReferenceMarker(), new UIDocument(lines[0].Document), ref message));
        }

        /// <summary>One girder span definition between two placements, its girders laid out by the rule.</summary>
        static SpanDefinition span(brarerio.model.bridge.Axis axis, int from, int to, DistributionRule layout, SpanType type = SpanType.Girder) => new SpanDefinition
        {
            AxisId = axis.uid,
            GirderSystemId = "G",
            PlacementIdAtStart = new PlacementId(axis.placements[from]),
            PlacementIdAtEnd = new PlacementId(axis.placements[to]),
            StationAtStart = axis.placements[from].station,
            StationAtEnd = axis.placements[to].station,
            Layout = layout,
            Type = type
        };

        /// <summary>The girder references at the placements, as GirderSystem.DefineGirderReferences makes them.</summary>
        static Dictionary<string, GirderReferenceDefinition> referencesAtPlacements(FamilySymbol symbol, brarerio.model.bridge.Axis axis) =>
            axis.placements.ToDictionary(pl => pl.uid, pl => new GirderReferenceDefinition
            {
                Placement = pl,
                Geometry = GirderSystem.DefineGirderReferenceGeometry(references(symbol, axis), ParametrizationMode.HorizontalProjection)
            });

        /// <summary>
        /// The tolerance is 1e-6 per point. The failure message prints the actual coordinates,
        /// because the expected ones are in the test.
        /// </summary>
        static void near(XYZ expected, XYZ actual) => Assert.True(expected.IsAlmostEqualTo(actual, 1e-6), $"({actual.X}, {actual.Y}, {actual.Z})");

        [Fact]
        public void GirderSpanRunsItsGirdersBetweenThePlacements()
        {
            var doc = project();
            // As the asserted end points show, placements 1 and 2 lie at stations 40 and 100 of
            // this axis.
            var axis = straightAxis(doc, 100, 0, 40, 100);
            var (symbol, _) = girderReferenceFamily(doc, 3, new GirderReferenceMarker());

            // Girders every 3 ft across the 6 ft reference line, from placement P1 to P2.
            var girders = GirderSystem.CreateSpan(span(axis.data, 1, 2, new DistributionRule { LayoutRule = SpacingRuleLayout.FixedDistance, Distance = 3 }),
                InfraCurveFactory.computeSofGeoCurve(axis.data.geometry), referencesAtPlacements(symbol, axis.data));

            // The reference line runs from y = -3 to 3. Placing girders at a fixed distance of 3
            // puts them at -3, 0 and 3, which makes three girders.
            Assert.Equal(3, girders.Count);
            foreach (var (girder, y) in girders.Zip(new[] { -3.0, 0.0, 3.0 }, (g, y) => (g, y)))
            {
                // Each girder starts at the station of P1 (x = 40) and ends at P2 (x = 100). Z is
                // 0 because only the line at height 0 is a reference.
                near(p(40, y, 0), girder.GetEndPoint(0));
                near(p(100, y, 0), girder.GetEndPoint(1));
            }
        }

        /// <summary>The beams the beams system lays in the span (GirderSystem.CreateSpanGeometry).</summary>
        static List<Curve> beamsOf(SpanDefinition span, brarerio.model.bridge.Axis axis, Dictionary<string, GirderReferenceDefinition> refs, List<BeamInSpanDefinition> beams, Dictionary<string, LinearOffsetsData> overrides)
        {
            // CreateSpanGeometry is a non-public static method, so it is reached by reflection.
            // The argument array must match its parameter order: span, axis curve, references,
            // mode, beams, overrides. A signature change breaks this only at run time.
            var geometry = typeof(GirderSystem).GetMethod("CreateSpanGeometry", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .Invoke(null, new object[] { span, InfraCurveFactory.computeSofGeoCurve(axis.geometry), refs, CrossSectionTransformationMode.Udeformed, beams, overrides });
            // The Beams field is read by name from whatever object CreateSpanGeometry returns.
            return (List<Curve>)geometry.GetType().GetField("Beams").GetValue(geometry);
        }

        /// <summary>
        /// Start and end get the same OffsetZ expression, so a beam with these offsets is raised
        /// uniformly along its length.
        /// </summary>
        static LinearOffsetsData raised(string z)
        {
            var offsets = new LinearOffsetsData();
            offsets.Start.OffsetZ = z;
            offsets.End.OffsetZ = z;
            return offsets;
        }

        [Fact]
        public void BeamsSystemPlacesItsBeamsWithTheirOffsetsAndAnOverrideChangesOne()
        {
            var doc = project();
            var axis = straightAxis(doc, 100, 0, 40, 100);
            var (symbol, _) = girderReferenceFamily(doc, 3, new GirderReferenceMarker());
            var refs = referencesAtPlacements(symbol, axis.data);
            // This beams-system span runs between placements 0 and 1, that is, stations 0 to 40.
            var beamsSpan = span(axis.data, 0, 1, new DistributionRule { LayoutRule = SpacingRuleLayout.FixedDistance, Distance = 3 }, SpanType.BeamsSystem);
            var offsets = raised("1");
            // All three beams share one offsets object. The third has Create false, so no beam is
            // laid for it.
            var beams = Enumerable.Range(0, 3).Select(i => new BeamInSpanDefinition { Index = i, SpanId = beamsSpan.Id, OffsetsData = offsets, Create = i != 2 }).ToList();
            // The override is keyed by the middle beam's Id and replaces its offsets with "2".
            var overrides = new Dictionary<string, LinearOffsetsData> { { beams[1].Id, raised("2") } };

            var laid = beamsOf(beamsSpan, axis.data, refs, beams, overrides);

            // The evaluated value of "1" is used rather than a literal, so the asserts follow how
            // the expression is evaluated.
            var z = offsets.Start.OffsetZValue;
            // Beam 0 lies on the reference at y = -3, from station 0 to 40, raised by z.
            near(p(0, -3, z), laid[0].GetEndPoint(0));
            near(p(40, -3, z), laid[0].GetEndPoint(1));
            // The override on beam 1, at y = 0, gives 2 * z instead of the shared z.
            near(p(40, 0, 2 * z), laid[1].GetEndPoint(1));
            // The beam with Create false leaves a null entry, so list positions still match beam
            // indices.
            Assert.Null(laid[2]);

            // A span the beams system holds no beams for gets none.
            Assert.Null(beamsOf(beamsSpan, axis.data, refs, null, null));
        }

        [Fact]
        public void DisconnectCrossBeamFreesTheBeamsAndTheRailAxis()
        {
            var doc = project();
            var rail = straightAxis(doc, AxisCategory.Rail, 100, 0, 100);
            var symbol = family(doc, BuiltInCategory.OST_StructuralFraming, "CrossBeam");
            // A cross-beam system as its engine leaves it: beams between the rails at their
            // stations, and the system on the rail axis.
            var beams = inTransaction(doc, () =>
            {
                var level = Level.Create(doc, 0);
                // This builds three beams, at x = 0, 50 and 100, each running across the rail from
                // y = -5 to 5.
                return new[] { 0.0, 50, 100 }.Select(x =>
                {
                    var beam = doc.Create.NewFamilyInstance(Line.CreateBound(p(x, -5, 0), p(x, 5, 0)), symbol, level, StructuralType.Beam);
                    // Each beam stores a CrossBeamStation under Sof_Key. Its station equals the
                    // beam's x, and it points at the rail axis.
                    new InfraElementDictionaryAccess(beam).serializeToDictionary(CrossBeamStation.Sof_Key, new CrossBeamStation { AxisId = rail.data.uid, Station = x, TypeOfStation = AssociatedItemType.CrossBeam });
                    return beam;
                }).ToList();
            });
            // The system definition is stored on the rail element and lists the beams by integer
            // id.
            CrossBeamSystemEngine.StoreData(rail.element, new CrossBeamSystemDefinition { AxisId = rail.data.uid, CrossBeamsIds = beams.Select(b => b.Id.IntegerValue).ToList() });
            string message = "";

            // Only the rail element is picked. The command then clears the system's data and the
            // station data of each beam it lists.
            Assert.Equal(Result.Succeeded, runBehindLicence(new DisconnectCrossBeam(), picking(doc, new[] { rail.element }), ref message));

            Assert.Null(CrossBeamSystemEngine.ReadCrossBeamData(rail.element));
            Assert.All(beams, beam => Assert.Null(CrossBeamStation.ReadCrossBeamStation(beam)));
        }

        /// <summary>What the parapet dialog's OK hands on, with the picked edge, goes to the command.</summary>
        class ParapetBehindDialog : PlaceParapets
        {
            /// <summary>
            /// This sets the fields the dialog's OK would set, runs preprocess, and then runs
            /// inside a transaction.
            /// </summary>
            public Result ok(Document doc, Element deck, Edge edge, FamilySymbol profile, double? offset, ref string message)
            {
                m_revitDocument = doc;
                m_app = doc.Application;
                m_UIDocument = new UIDocument(doc);
                m_element = deck;
                // A single placement edge is used, with an identity transform, so its curve stays
                // in model coordinates.
                m_edgs = new List<PlacementEdge> { new PlacementEdge { Element = deck, Edg = edge, Xform = Transform.Identity, Curve = edge.AsCurve() } };
                m_curve = BrareRio.Revit.Geometry.PolyCurve.create(new List<Curve> { edge.AsCurve() });
                m_componentFamilies = new List<AdaptiveFamily> { new AdaptiveFamily { Family = profile, Parameters = new Dictionary<string, double>() } };
                m_interpolationDistance = 25;
                m_offset = offset;
                // preprocess runs outside the transaction. A result other than Succeeded is
                // returned before any transaction opens.
                var result = preprocess(ref message);
                if (result != Result.Succeeded)
                    return result;
                // A ref parameter cannot be captured by a lambda, so message is copied to a local.
                // Any text run writes is not passed back to the caller.
                var m = message;
                return inTransaction(doc, () => run(ref m));
            }
        }

        [Fact]
        public void ParapetFollowsTheDeckEdgeItIsPlacedOn()
        {
            var doc = project();
            withTemplates(doc);
            // The deck spans (0, -5, -1) to (100, 5, 0). Its top edge at y = 5 runs along x from 0
            // to 100.
            var deck = inTransaction(doc, () => box(doc, p(0, -5, -1), p(100, 5, 0)));
            var profile = adaptiveFamily(doc, 3, "ParapetProfile");
            string message = "";

            // The profile is placed on that edge with an offset of 2.
            Assert.Equal(Result.Succeeded, new ParapetBehindDialog().ok(doc, deck, edge(deck, p(0, 5, 0), p(100, 5, 0)), profile, 2, ref message));

            // The generated family stands at the origin of the model; its three reference curves
            // join the profiles' points: on the edge, at the offset inwards on the top, and at the
            // far end of the side.
            var instance = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Single(fi => fi.Symbol.Family.Name.Contains("_Component_"));
            near(XYZ.Zero, ((LocationPoint)instance.Location).Point);
            var rows = new FilteredElementCollector(doc.EditFamily(instance.Symbol.Family)).OfClass(typeof(CurveByPoints)).Cast<CurveByPoints>()
                .Select(cv => cv.GetPoints().Cast<ReferencePoint>().Select(rp => rp.Position).ToList()).ToList();
            // The first reference curve runs the whole edge, from x = 0 to x = 100.
            Assert.Equal(new[] { 0.0, 100.0 }, rows[0].Select(q => q.X).OrderBy(x => x));
            Assert.All(rows[0], q => near(p(q.X, 5, 0), q));
            // The second curve lies at y = 3: the offset of 2 taken inwards from the edge at y =
            // 5, on the top face.
            Assert.All(rows[1], q => near(p(q.X, 3, 0), q));
            // The third curve lies at z = -1, the bottom of the deck's side.
            Assert.All(rows[2], q => near(p(q.X, 5, -1), q));
        }

        [Fact]
        public void RailingPanelsFollowTheEdgeItIsPlacedOn()
        {
            var doc = project();
            withTemplates(doc);
            var deck = inTransaction(doc, () => box(doc, p(0, -5, -1), p(100, 5, 0)));
            var panel = adaptiveFamily(doc, 2, "RailingPanel");
            var curve = edge(deck, p(0, 5, 0), p(100, 5, 0)).AsCurve();
            // Deck profiles are taken every 25 ft along the edge.
            var sections = GeometryAnalyser.create(deck, BrareRio.Revit.Geometry.RvtCurve.create(curve), 25).getProfiles();
            var railing = new Railing(BrareRio.Revit.Geometry.PolyCurve.create(new List<Curve> { curve }), null, Tuple.Create(doc.EditFamily(panel.Family).PathName, panel.Name), null, sections,
                new DistributionRule { LayoutRule = SpacingRuleLayout.FixedDistance, Distance = 25 }, 0, 0, false, false);

            // The calls must run in this order: adaptive geometry first, then the family, then the
            // model inside a transaction.
            Assert.True(railing.defineAdaptiveGeometry());
            Assert.True(railing.createFamily(doc.Application, doc, deck.Name));
            Assert.True(inTransaction(doc, () => railing.createModel()));

            // One panel every 25 ft along the edge, in the generated family placed in the model.
            var instance = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Single(fi => fi.Symbol.Family.Name.Contains("_Component_"));
            var fDoc = doc.EditFamily(instance.Symbol.Family);
            // For each panel instance in the generated family, this collects the positions of its
            // adaptive placement points.
            var panels = new FilteredElementCollector(fDoc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                .Select(pa => AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds(pa).Select(id => ((ReferencePoint)fDoc.GetElement(id)).Position).ToList()).ToList();
            // A 100 ft edge split every 25 ft gives panels starting at 0, 25, 50 and 75. Taking
            // the smaller x of each pair ignores which way a panel's points run.
            Assert.Equal(new[] { 0.0, 25, 50, 75 }, panels.Select(pts => Math.Round(Math.Min(pts[0].X, pts[1].X), 6)).OrderBy(x => x));
            Assert.All(panels, pts =>
            {
                // Every panel spans exactly one 25 ft step and lies on the edge, at y = 5 and z =
                // 0.
                Assert.Equal(25, Math.Abs(pts[0].X - pts[1].X), 6);
                Assert.All(pts, q => near(p(q.X, 5, 0), q));
            });
        }

        /// <summary>
        /// A row of the family parameter table in the parapet and railing dialogs, whose value
        /// ParapetWindow.getData hands on to the family: a mistyped value leaves it as it was.
        /// </summary>
        [Fact]
        public void AFamilyParameterTheUserMistypesKeepsItsValue()
        {
            project();
            // The row starts with a value of 4.0, and "four" cannot be read as a number.
            var row = new ParameterItem("Height", 4.0);
            row.ParamValueString = "four";
            Assert.Equal(4.0, row.ParamValue);
        }

        /// <summary>A bar type, as the project's template holds them.</summary>
        static RebarBarType barType(Document doc, string name)
        {
            var type = inTransaction(doc, () => RebarBarType.Create(doc));
            type.Name = name;
            // All bars made with this type have a diameter of 0.1.
            type.BarDiameter = 0.1;
            return type;
        }

        /// <summary>A free-form bar along the path in the host, as TendonGenerator.createTendon makes its tendons.</summary>
        static Rebar barAlong(Document doc, Element host, RebarBarType type, Curve path) =>
            inTransaction(doc, () => new BrareRio.Revit.Reinforcement.RevitFreeFormRebar(doc, host, type, new List<IList<Curve>> { new List<Curve> { path } }).createIRebarInHost().Rebar);

        [Fact]
        public void MarkAsTendonMarksTheBarTypeOrMovesTheBarToATendonType()
        {
            var doc = project();
            var host = inTransaction(doc, () => box(doc, p(0, 0, 0), p(10, 2, 1)));
            var type = barType(doc, "T12");
            // The arc runs from (0.5, 1, 0.8) to (9.5, 1, 0.8) through (5, 1, 0.2). It sags toward
            // the bottom but stays inside the 10 × 2 × 1 host.
            var path = Arc.Create(p(0.5, 1, 0.8), p(9.5, 1, 0.8), p(5, 1, 0.2));
            // Both bars share the type T12, so the two dialog answers below can be told apart.
            var first = barAlong(doc, host, type, path);
            var second = barAlong(doc, host, type, path);
            string message = "";
            var ui = new UIDocument(doc);

            // Nothing selected or picked: no bar to mark.
            Assert.Equal(Result.Failed, runBehindLicence(new MarkAsTendonCmd(), ui, ref message));

            // The user asks for a tendon type of its own for the first bar.
            ui.Selection.SetElementIds(new List<ElementId> { first.Id });
            // The second link gives the selected bar a new type named after its own, with
            // "__Tendon" appended. The other bar keeps T12 and is no tendon.
            TaskDialog.SetAnswers(TaskDialogResult.CommandLink2);
            Assert.Equal(Result.Succeeded, runBehindLicence(new MarkAsTendonCmd(), ui, ref message));
            Assert.Equal("T12__Tendon", doc.GetElement(first.GetTypeId()).Name);
            Assert.True(BrareRio.Revit.Reinforcement.PrestressHelper.isTendon(first));
            Assert.False(BrareRio.Revit.Reinforcement.PrestressHelper.isTendon(second));

            // Marking the second bar's type makes every bar of the type a tendon.
            ui.Selection.SetElementIds(new List<ElementId> { second.Id });
            // The first link marks the selected bar's type itself. T12 still holds the second bar,
            // so the type becomes a tendon type.
            TaskDialog.SetAnswers(TaskDialogResult.CommandLink1);
            Assert.Equal(Result.Succeeded, runBehindLicence(new MarkAsTendonCmd(), ui, ref message));
            Assert.True(BrareRio.Revit.Reinforcement.PrestressHelper.isTendon(type));
        }

        [Fact]
        public void EditTendonMapsTheTendonAlongItsPathIntoItsEditor()
        {
            var doc = project();
            withTemplates(doc);
            var host = inTransaction(doc, () => box(doc, p(0, 0, 0), p(10, 2, 1)));
            var type = barType(doc, "T12");
            // The type is marked before the bar is made, so the bar is a tendon from the start.
            inTransaction(doc, () => BrareRio.Revit.Reinforcement.PrestressHelper.markAsTendon(type));
            var path = Arc.Create(p(0.5, 1, 0.8), p(9.5, 1, 0.8), p(5, 1, 0.2));
            var tendon = barAlong(doc, host, type, path);
            var ui = new UIDocument(doc);
            ui.Selection.SetElementIds(new List<ElementId> { tendon.Id });
            string message = "";

            Assert.Equal(Result.Succeeded, runBehindLicence(new EditTendonCmd(), ui, ref message));

            // The editor opens with the host as free form and the tendon as a curve through its path.
            var editor = new UIApplication(doc.Application).ActiveUIDocument.Document;
            // The active document after the command is the tendon editor.
            Assert.True(TendonEditor.isTendonEditor(editor));
            Assert.NotEmpty(new FilteredElementCollector(editor).OfClass(typeof(FreeFormElement)));
            var points = new FilteredElementCollector(editor).OfClass(typeof(CurveByPoints)).Cast<CurveByPoints>().Single().GetPoints().Cast<ReferencePoint>().Select(rp => rp.Position).ToList();
            // More than two points means the arc is sampled along its length, not just joined at
            // its ends.
            Assert.True(points.Count > 2);
            near(path.GetEndPoint(0), points.First());
            near(path.GetEndPoint(1), points.Last());
            // Every sampled point lies on the original arc within 1e-6.
            Assert.All(points, q => Assert.True(path.Project(q).Distance < 1e-6));

            // Nothing selected or picked: no tendon to edit.
            Assert.Equal(Result.Failed, runBehindLicence(new EditTendonCmd(), new UIDocument(doc), ref message));
        }
    }
}
