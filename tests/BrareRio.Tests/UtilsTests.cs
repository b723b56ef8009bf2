/*
 * Tests BrareRio utilities directly, without running a command. It covers conversions between feet
 * and metric units, the fixed-tolerance equality test, which DistributionRule settings count as
 * valid, and whether transforms and curve approximations survive serialization. roundTrip writes
 * an object with BinaryFormatter to a memory stream and reads it back. The serialized wrappers are
 * then turned back into Revit objects and compared by their effect on points or by curve type.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Autodesk.Revit.DB;
using BrareRio.Revit.Geometry;
using Xunit;
using Units = BrareRio.Utils.Units;

namespace BrareRio.Tests
{
    public class UtilsTests
    {
        static T roundTrip<T>(T obj)
        {
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, obj);
            // The stream is rewound after writing; otherwise Deserialize would start reading at
            // its end.
            stream.Position = 0;
            return (T)new BinaryFormatter().Deserialize(stream);
        }

        [Fact]
        public void UnitsConvertLengthsAreasVolumesAndAngles()
        {
            // One foot is 0.3048 m, so 10 ft is 3.048 m and 1 sq ft is 0.3048² = 0.09290304 sq m;
            // every check holds to 12 digits.
            Assert.Equal(1, Units.m2ft(0.3048), 12);
            Assert.Equal(3.048, Units.ft2m(10), 12);
            Assert.Equal(0.09290304, Units.sqft2sqm(1), 12);
            Assert.Equal(1, Units.cubm2cubft(Units.cubft2cubm(1)), 12);
            Assert.Equal(304.8, Units.ft2mm(1), 12);
            Assert.Equal(1, Units.cm2ft(30.48), 12);
            Assert.Equal(180, Units.rad2deg(System.Math.PI), 12);
            Assert.Equal(System.Math.PI / 2, Units.deg2rad(90), 12);
            // Every coordinate is converted, for example z = 3.048 m becomes 10 ft, and pt2m takes
            // it back.
            var pt = Units.toInternal(new XYZ(0.3048, 0, 3.048));
            Assert.Equal(10, pt.Z, 12);
            Assert.Equal(3.048, Units.pt2m(pt).Z, 12);
        }

        [Fact]
        public void TestEqualHoldsWithinItsFixedTolerance()
        {
            // 1.00009 counts as equal and 1.00011 does not, in either argument order, so the
            // tolerance lies between 0.00009 and 0.00011.
            Assert.True(BrareRio.Infrastructure.Utils.TestEqual(1.0, 1.00009));
            Assert.True(BrareRio.Infrastructure.Utils.TestEqual(1.00009, 1.0));
            Assert.False(BrareRio.Infrastructure.Utils.TestEqual(1.0, 1.00011));
        }

        [Fact]
        public void DistributionRuleNeedsTheParameterOfItsLayout()
        {
            // A default rule is valid. FixedNumber needs NumberOfItems, and each distance layout
            // needs Distance, which NumberOfItems alone does not provide; an undefined enum value
            // is invalid.
            Assert.True(new DistributionRule().isValid);
            Assert.False(new DistributionRule { LayoutRule = SpacingRuleLayout.FixedNumber }.isValid);
            Assert.True(new DistributionRule { LayoutRule = SpacingRuleLayout.FixedNumber, NumberOfItems = 3 }.isValid);
            foreach (var layout in new[] { SpacingRuleLayout.FixedDistance, SpacingRuleLayout.MaximumSpacing, SpacingRuleLayout.MinimumSpacing })
            {
                Assert.False(new DistributionRule { LayoutRule = layout, NumberOfItems = 3 }.isValid);
                Assert.True(new DistributionRule { LayoutRule = layout, Distance = 0.5 }.isValid);
            }
            Assert.False(new DistributionRule { LayoutRule = (SpacingRuleLayout)99 }.isValid);
        }

        [Fact]
        public void TransformAndCurveApproximationSurviveSerialization()
        {
            // A rotation of 0.3 rad about Z through (1,2,3); the rebuilt transform must map
            // (4,5,6) to the same point.
            var xf = Transform.CreateRotationAtPoint(XYZ.BasisZ, 0.3, new XYZ(1, 2, 3));
            var back = roundTrip(new SerializableTransform(xf)).asRevitTransform();
            Assert.True(xf.OfPoint(new XYZ(4, 5, 6)).IsAlmostEqualTo(back.OfPoint(new XYZ(4, 5, 6))));

            // Seven points on the unit circle, 0.5 rad apart, give an Arc; three collinear points
            // give a Line. Samples of a sine give a HermiteSpline passing within 1e-6 of each
            // sample, and a single point gives no curve.
            var arcPts = Enumerable.Range(0, 7).Select(i => new XYZ(System.Math.Cos(i * 0.5), System.Math.Sin(i * 0.5), 0)).ToList();
            Assert.IsType<Arc>(roundTrip(CurveApproximation.create(arcPts)).asRevitCurve());
            Assert.IsType<Line>(CurveApproximation.create(new List<XYZ> { new XYZ(0, 0, 0), new XYZ(1, 0, 0), new XYZ(3, 0, 0) }).asRevitCurve());
            var wave = Enumerable.Range(0, 7).Select(i => new XYZ(i, System.Math.Sin(i), 0)).ToList();
            var curve = CurveApproximation.create(wave).asRevitCurve();
            Assert.IsType<HermiteSpline>(curve);
            Assert.All(wave, pt => Assert.True(curve.Distance(pt) < 1e-6));
            Assert.Null(CurveApproximation.create(new List<XYZ> { new XYZ(0, 0, 0) }).asRevitCurve());
        }
    }
}
