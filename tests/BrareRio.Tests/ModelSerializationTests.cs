/*
 * Round-trips bridge model objects through Bond's simple JSON, with the same calls the axis
 * modeler uses. It checks that the output is stable, that unset nullable fields stay null, and
 * that fields missing from the JSON keep their constructor defaults.
 */
using System.IO;
using System.Linq;
using System.Text;
using Bond.Protocols;
using brarerio.model.bridge;
using Xunit;

namespace BrareRio.Tests
{
    public class ModelSerializationTests
    {
        // The same calls as AxisModeler.serializeToJson / deserializeFromJson.
        static string toJson<T>(T obj)
        {
            var stringBuilder = new StringBuilder();
            var writer = new SimpleJsonWriter(new StringWriter(stringBuilder));
            Bond.Serialize.To(writer, obj);
            // The writer is flushed first, so that all buffered output reaches the StringBuilder
            // before it is read.
            writer.Flush();
            return stringBuilder.ToString();
        }

        static T fromJson<T>(string json) => Bond.Deserialize<T>.From(new SimpleJsonReader(new StringReader(json)));

        [Fact]
        public void AxisRoundTripKeepsPlacementsVariablesAndUnsetNullables()
        {
            var axis = new Axis { id = 7, uid = "A1" };
            axis.geometry.plan_view.origin.point.x = 12.5;
            axis.placements.Add(new Placement { id = "P1", station = 10, type = Type.SupportAxis, layout_direction = 0.25 });
            axis.placements.Add(new Placement { id = "P2", station = 42.5, default_orientation = PlacementOrientation.Vertical });
            var variable = new Variable { name = "H", unit = 3, formula = "a+b" };
            variable.points.Add(new VariableProgression { station = 0, value = 1.5, inclination = 0.0 });
            variable.points.Add(new VariableProgression { station = 20, value = 2.5, progression = Progression.TransitionLeft });
            axis.variables.Add(variable);

            var json = toJson(axis);
            var back = fromJson<Axis>(json);

            // Serializing the object read back gives identical JSON, so nothing is lost or
            // reordered in the round trip.
            Assert.Equal(json, toJson(back));
            Assert.Equal(new[] { "P1", "P2" }, back.placements.Select(p => p.id));
            Assert.Equal(0.25, back.placements[0].layout_direction);
            // A nullable that was never set comes back null, not 0.
            Assert.Null(back.placements[1].layout_direction);
            Assert.Null(back.placements[0].default_orientation);
            Assert.Equal(PlacementOrientation.Vertical, back.placements[1].default_orientation);
            Assert.Equal(12.5, back.geometry.plan_view.origin.point.x);
            Assert.Equal(2, back.variables[0].points.Count);
            // An inclination set explicitly to 0.0 survives as 0.0, distinct from the unset null
            // in the next point.
            Assert.Equal(0.0, back.variables[0].points[0].inclination);
            Assert.Null(back.variables[0].points[1].inclination);
            Assert.Equal(Progression.TransitionLeft, back.variables[0].points[1].progression);
        }

        [Fact]
        public void MissingFieldsKeepConstructorDefaults()
        {
            // The JSON holds only uid and a single placement with a station.
            var back = fromJson<Axis>("{\"uid\":\"X\",\"placements\":[{\"station\":3.0}]}");

            Assert.Equal("X", back.uid);
            // The id falls back to the constructor default of -1.
            Assert.Equal(-1, back.id);
            Assert.Equal(GeometryType.Brarerio, back.geometry.geometry_type);
            Assert.Empty(back.variables);
            Assert.Equal(Type.SupportAxis, back.placements.Single().type);
            Assert.Equal("", back.placements.Single().id);
            Assert.NotNull(back.placements.Single().local_xform);
            // A curve with only a length keeps its default kind, Line.
            Assert.Equal(PlanViewCurveKind.Line, fromJson<PlanViewCurve>("{\"length\":2.0}").kind);
        }
    }
}
