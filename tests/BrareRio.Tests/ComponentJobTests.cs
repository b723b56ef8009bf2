using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using brarerio.model.bridge;
using BrareRio.Revit.Infra;
using Xunit;
using Orientation = BrareRio.Revit.Infra.SubstructureElementOrientation;

namespace BrareRio.Tests
{
    /// <summary>
    /// The substructure jobs below their commands: under Mono the commands, the component, array
    /// and repeater jobs and their engines do not load (README, "Jobs: components").
    /// </summary>
    public class ComponentJobTests
    {
        /// <summary>A straight flat axis along X from (0, y), 100 long, with placements P1, P2, P3.</summary>
        static brarerio.model.bridge.Axis axis(string uid, double y, params double[] stations)
        {
            var axis = new brarerio.model.bridge.Axis { uid = uid, id = 1 };
            axis.geometry.geometry_type = GeometryType.ixbridge_plan_view;
            axis.geometry.plan_view.origin.point.y = y;
            axis.geometry.plan_view.origin.direction.x = 1;
            axis.geometry.plan_view.curves.Add(new PlanViewCurve { kind = PlanViewCurveKind.Line, length = 100 });
            axis.geometry.elevation_view.points.Add(new ElevationViewPoint { station = 0, height = 0 });
            axis.geometry.elevation_view.points.Add(new ElevationViewPoint { station = 100, height = 0 });
            for (int i = 0; i < stations.Length; ++i)
                axis.placements.Add(new brarerio.model.bridge.Placement { id = "P" + (i + 1), uid = "u" + (i + 1), station = stations[i] });
            return axis;
        }

        /// <summary>A pier family loaded in the project: adaptive with one placement point (as the
        /// substructure families are) or plain, with an instance length parameter Height of 4; its
        /// types "Type 1" (returned) and "Type 2" are named unlike the family.</summary>
        static FamilySymbol pier(Document project, bool adaptive = true)
        {
            var family = new Document { IsFamilyDocument = true, PathName = adaptive ? "/tmp/Pier.rfa" : "/tmp/Column.rfa" };
            if (adaptive)
            {
                var point = family.FamilyCreate.NewReferencePoint(XYZ.Zero);
                AdaptiveComponentFamilyUtils.MakeAdaptivePoint(family, point.Id, AdaptivePointType.PlacementPoint);
            }
            var height = family.FamilyManager.AddParameter("Height", BuiltInParameterGroup.PG_GEOMETRY, ParameterType.Length, true);
            family.FamilyManager.NewType("Type 1");
            family.FamilyManager.Set(height, 4.0);
            family.FamilyManager.NewType("Type 2");
            return type(family.LoadFamily(project), "Type 1");
        }

        static FamilySymbol type(Family family, string name) =>
            family.GetFamilySymbolIds().Select(family.Document.GetElement).Cast<FamilySymbol>().First(s => s.Name == name);

        static SubstructureDefinition definition(brarerio.model.bridge.Axis axis, Orientation orientation, double offsetZ, double rotation = 0) =>
            new SubstructureDefinition { Axis = axis, AxisId = axis.uid, Orientation = orientation, OffsetZ = offsetZ, Rotation = rotation };

        static Dictionary<string, Tuple<ElementId, PlacementId>> generate(Document doc, SubstructureDefinition def, FamilySymbol symbol, params string[] placements)
        {
            var generator = new SubstructureGenerator(doc, def, symbol, new HashSet<string>(placements), new Dictionary<string, double> { { "Height", 7.5 } });
            Assert.True(generator.processAxisData());
            return generator.createSubstructureItmes();
        }

        /// <summary>Where an adaptive instance stands: the frame of its placement point.</summary>
        static Transform frame(Document doc, ElementId id) =>
            ((ReferencePoint)doc.GetElement(AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds((FamilyInstance)doc.GetElement(id)).First())).GetCoordinateSystem();

        static void near(XYZ expected, XYZ actual) => Assert.True(expected.IsAlmostEqualTo(actual), $"({actual.X}, {actual.Y}, {actual.Z})");

        [Fact]
        public void SubstructureStandsAtEachListedPlacementWithItsOffsetRotationAndParameters()
        {
            var doc = new Document();
            var def = definition(axis("A1", 0, 20, 60, 90), Orientation.DZ | Orientation.RZ, -2, Math.PI / 2);

            var made = generate(doc, def, pier(doc), "u1", "u3");

            Assert.Equal(new[] { "u1", "u3" }, made.Keys.OrderBy(k => k));
            Assert.Equal("P3", made["u3"].Item2.Name);
            var at = frame(doc, made["u3"].Item1);
            near(new XYZ(90, 0, -2), at.Origin);
            near(XYZ.BasisY, at.BasisX);
            near(XYZ.BasisZ, at.BasisZ);
            Assert.Equal(7.5, doc.GetElement(made["u1"].Item1).LookupParameter("Height").AsDouble());
        }

        [Fact]
        public void PlainFamilyInstanceIsMovedAndTurnedOntoThePlacementFrame()
        {
            var doc = new Document();
            var def = definition(axis("A1", 0, 20, 60), Orientation.DX | Orientation.Z | Orientation.RX, 1, Math.PI / 2);
            def.OffsetX = 3;

            var made = generate(doc, def, pier(doc, false), "u2");

            var at = ((FamilyInstance)doc.GetElement(made["u2"].Item1)).GetTransform();
            near(new XYZ(63, 0, 1), at.Origin);
            near(XYZ.BasisX, at.BasisX);
            near(XYZ.BasisZ, at.BasisY);
            near(-XYZ.BasisY, at.BasisZ);
        }

        [Fact]
        public void EditingMovesTheKeptInstancesOntoTheChosenTypeDeletesTheDroppedAndAddsTheNew()
        {
            var doc = new Document();
            var main = axis("A1", 0, 20, 60, 90);
            var symbol = pier(doc);
            var chosen = type(symbol.Family, "Type 2");
            var made = generate(doc, definition(main, Orientation.DZ, -2), symbol, "u1", "u2");

            // As EditSubstructureCmd hands them on: each instance with its definition, now with the
            // dialog's values, and the placement of its id.
            var existing = made.ToDictionary(it => it.Value.Item1, it =>
            {
                var def = definition(main, Orientation.DZ, -5);
                def.Id = it.Value.Item2;
                return new RelatedSubstructureComponent { Definition = def, Instance = (FamilyInstance)doc.GetElement(it.Value.Item1), Placement = main.placements.First(pl => pl.uid == it.Key) };
            });
            var generator = new SubstructureGenerator(doc, definition(main, Orientation.DZ, -5), chosen, new HashSet<string> { "u1", "u3" }, new Dictionary<string, double>());
            Assert.True(generator.processAxisData());
            generator.setPreselectedInstances(existing);
            var edited = generator.createSubstructureItmes();

            Assert.Equal(made["u1"].Item1, edited["u1"].Item1);
            Assert.Equal(chosen.Id, ((FamilyInstance)doc.GetElement(edited["u1"].Item1)).Symbol.Id);
            near(new XYZ(20, 0, -5), frame(doc, edited["u1"].Item1).Origin);
            Assert.Null(doc.GetElement(made["u2"].Item1));
            near(new XYZ(90, 0, -5), frame(doc, edited["u3"].Item1).Origin);
        }

        [Fact]
        public void RehostedSubstructureStandsAtThePlacementOfItsIdOnTheOtherAxisAndStoresIt()
        {
            var doc = new Document();
            var made = generate(doc, definition(axis("A1", 0, 20, 60), Orientation.DZ, -2), pier(doc), "u2");
            var instance = (FamilyInstance)doc.GetElement(made["u2"].Item1);
            var other = axis("B1", 10, 30, 45);

            // As RehostSubstructure hands it on: the definition takes the other axis.
            var def = definition(other, Orientation.DZ, -2);
            def.Id = made["u2"].Item2;
            var item = new RelatedSubstructureComponent { Definition = def, Instance = instance, Placement = other.placements.First(pl => pl.uid == def.Id.Guid) };
            Assert.True(SubstructureGenerator.updateSubstructureLocation(new List<RelatedSubstructureComponent> { item }));

            near(new XYZ(45, 10, -2), frame(doc, instance.Id).Origin);
            new InfraElementDictionaryAccess(instance).deserializeFromDictionary(SubstructureManagerKey, out SubstructureSerializableDefinition stored);
            Assert.Equal("B1", stored.AxisId);
            Assert.Equal("u2", stored.Uid);
        }

        // SubstructureManager.s_SubstructureData: the class itself does not load under Mono.
        const string SubstructureManagerKey = "BRARERIO_SIX_SUBSTRUCTURE_COMPONENT_DATA";

        [Fact]
        public void PlacementOutsideTheAxisStopsTheSubstructureBeforeAnythingIsPlaced()
        {
            var doc = new Document();
            var generator = new SubstructureGenerator(doc, definition(axis("A1", 0, 20, 150), Orientation.DZ, 0), pier(doc), new HashSet<string> { "u1", "u2" }, new Dictionary<string, double>());

            Assert.ThrowsAny<Exception>(() => generator.processAxisData());
            Assert.Null(generator.createSubstructureItmes());
            Assert.Empty(new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)));
        }

        /// <summary>
        /// A component's loft is made of runs of sections split at its parameters' kinks
        /// (StructuralComponent.createPseudoSections, private, which processData calls after reading
        /// its accuracy settings from a dialog data class with a WPF field, so it is called here by
        /// reflection with the component as CreateComponent makes it).
        /// </summary>
        [Fact]
        public void ComponentSectionsWithSectionsOnDiscontinuitiesSplitAtTheKinkOfAParameter()
        {
            var runs = sectionRuns(axis("A1", 0, 0, 100), new SectionParameter { name = "Depth", type = ParameterVariation.Profiled, variable = depthKinkedAt40() });

            Assert.Equal(2, runs.Count);
            Assert.Equal(40, runs[0].Last().Station, 3);
            Assert.Equal(40, runs[1].First().Station, 3);
        }

        /// <summary>
        /// A parameter composed of axis variables, one of them still without points, splits at the
        /// kink of the other (StructuralComponent.addContinuityPoints took the range of each named
        /// variable's points, and the empty one had none).
        /// </summary>
        [Fact]
        public void ComposedParameterSplitsAtTheKinkOfItsVariableWhenAnotherOfItsVariablesHasNoPoints()
        {
            var main = axis("A1", 0, 0, 100);
            main.variables.Add(depthKinkedAt40());
            main.variables.Add(new brarerio.model.bridge.Variable { name = "Haunch" });

            var runs = sectionRuns(main, new SectionParameter { name = "Height", type = ParameterVariation.Profiled, variable = new brarerio.model.bridge.Variable { name = "Height", formula = "#Depth + #Haunch" } });

            Assert.Equal(2, runs.Count);
            Assert.Equal(40, runs[0].Last().Station, 3);
        }

        /// <summary>A depth of 2 over stations 0 to 100 with a kink up to 3 at station 40.</summary>
        static brarerio.model.bridge.Variable depthKinkedAt40()
        {
            var depth = new brarerio.model.bridge.Variable { name = "Depth" };
            foreach (var point in new[] { 0.0, 40.0, 100.0 })
                depth.points.Add(new brarerio.model.bridge.VariableProgression { station = point, value = point == 40 ? 3 : 2 });
            return depth;
        }

        /// <summary>
        /// The runs of sections of a component over the whole axis with the one parameter, with
        /// sections on discontinuities, from createPseudoSections (see above).
        /// </summary>
        static List<List<BrareRio.Analysis.SectionLocation>> sectionRuns(brarerio.model.bridge.Axis main, SectionParameter parameter)
        {
            var segment = new BridgeSegment { Axis = main, start_placement = main.placements[0], end_placement = main.placements[1] };
            segment.Parameters.Add(parameter);
            var component = StructuralComponent.CreateComponent(new ComponentDefinition { Segment = segment, SectionOnDiscontinuities = true }, new ParametricModelGenerationOptions { Name = "Deck" });
            return (List<List<BrareRio.Analysis.SectionLocation>>)typeof(StructuralComponent).GetMethod("createPseudoSections", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(component, new object[] { InfraCurveFactory.computeSofGeoCurve(main.geometry), segment.Parameters, new BrareRio.Geometry.Interval(0, 100), false, main.placements });
        }
    }
}
