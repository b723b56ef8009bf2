using System;
using BrareRio.Geometry;
using Xunit;

namespace BrareRio.Tests
{
    public class GeometryKernelTests
    {
        // As InfraCurveFactory makes them: gravity down along Z.
        const int c_gravity = -3;

        static (Point3d pt, Vector3d tan) at(Curve3d cv, double s, Curve3d.EvaluationMode mode = Curve3d.EvaluationMode.Within)
        {
            var pt = new Point3d();
            var tan = new Vector3d();
            Assert.True(cv.eval(s, pt, tan, mode));
            return (pt, tan);
        }

        static void near(double x, double y, double z, Point3d pt, int digits = 6)
        {
            Assert.Equal(x, pt.x(), digits);
            Assert.Equal(y, pt.y(), digits);
            Assert.Equal(z, pt.z(), digits);
        }

        static void near(double x, double y, double z, Vector3d v)
        {
            near(x, y, z, new Point3d() + v);
        }

        /// <summary>
        /// From station 100 at the origin heading along X: a 100 m line, a 50 m clothoid from
        /// straight to R 200 and a 100 m arc of R 200, both turning right.
        /// </summary>
        static AlignmentCurve3d planAlignment()
        {
            using (var maker = new AlignmentCurve3dMaker())
            {
                maker.set_origin(new Point3d(0, 0, 0));
                maker.set_origin_direction(new Vector3d(1, 0));
                maker.set_station(100);
                maker.line(100);
                maker.clothoid(50, 0, 200);
                maker.arc(100, 200);
                return maker.create(c_gravity);
            }
        }

        static double circumradius(Point3d a, Point3d b, Point3d c)
        {
            double ab = a.distanceTo(b), bc = b.distanceTo(c), ca = c.distanceTo(a);
            return ab * bc * ca / (2 * (b - a).crossProduct(c - a).length());
        }

        [Fact]
        public void AlignmentOfLineClothoidAndArcIsContinuousAndKeepsTheRadius()
        {
            var cv = planAlignment();
            Assert.Equal(100, cv.domain().start(), 9);
            Assert.Equal(350, cv.domain().end(), 9);

            // Line: station 150 lies 50 m along X.
            var line = at(cv, 150);
            near(50, 0, 0, line.pt);
            near(1, 0, 0, line.tan);

            // Clothoid end, A² = R L = 10000: x = L - L⁵/40A⁴ + L⁹/3456A⁸ = 49.921931,
            // y = -(L³/6A² - L⁷/336A⁶) = -2.081008 (to the right), heading -L/2R = -0.125.
            var clEnd = at(cv, 250);
            near(149.921931, -2.081008, 0, clEnd.pt, 5);
            near(Math.Cos(0.125), -Math.Sin(0.125), 0, clEnd.tan);

            // Position and direction run on across both joins.
            foreach (var join in new[] { 200.0, 250.0 })
            {
                var before = at(cv, join - 1e-6);
                var after = at(cv, join + 1e-6);
                Assert.True(before.pt.distanceTo(after.pt) < 1e-5);
                Assert.True((before.tan - after.tan).length() < 1e-5);
            }

            // Arc: radius 200 between any three of its points; heading at the end
            // -0.125 - 100/200 = -0.625.
            Assert.Equal(200, circumradius(at(cv, 260).pt, at(cv, 300).pt, at(cv, 340).pt), 6);
            near(Math.Cos(0.625), -Math.Sin(0.625), 0, at(cv, 350).tan);
            Assert.Equal(250, cv.length(), 6);
        }

        [Fact]
        public void ProfileOfTwoGradesWithAParabolaRounding()
        {
            // +2 % to station 100 at height 12, then -2 %; R 1000 gives T = R |Δg| / 2 = 20,
            // so the parabola runs from 80 to 120 and lies e = T |Δg| / 4 = 0.2 below the PVI.
            AlignmentCurve3d cv;
            using (var maker = new AlignmentCurve3dMaker())
            {
                maker.set_origin(new Point3d(0, 0));
                maker.set_origin_direction(new Vector3d(1, 0));
                maker.line(200);
                maker.add_elevation_point(0, 10, 0);
                maker.add_elevation_point(100, 12, 1000);
                maker.add_elevation_point(200, 10, 0);
                cv = maker.create(c_gravity);
            }
            Assert.Equal(11.0, at(cv, 50).pt.z(), 9);
            Assert.Equal(11.75, at(cv, 90).pt.z(), 9);
            var top = at(cv, 100);
            Assert.Equal(11.8, top.pt.z(), 9);
            Assert.Equal(0, top.tan.z(), 9);
            Assert.Equal(11.0, at(cv, 150).pt.z(), 9);

            var segments = AlignmentCurve3d.calculateVtbSegments(cv.getVtbRecords());
            Assert.Equal(new[] { false, true, false }, segments.ConvertAll(sg => sg.isCurved()));
        }

        [Fact]
        public void PointProjectsToItsStationAndBack()
        {
            var cv = planAlignment();
            var onCurve = at(cv, 320);
            // 5 m to the left of the direction of travel.
            var left = new Vector3d(-onCurve.tan.y(), onCurve.tan.x(), 0);
            var pt = onCurve.pt + left * 5;

            double station = 0, dist = 0;
            Assert.True(cv.nearest(pt, ref station, ref dist));
            Assert.Equal(320, station, 5);
            Assert.Equal(5, dist, 6);
            Assert.True(at(cv, station).pt.distanceTo(onCurve.pt) < 1e-5);
        }

        [Fact]
        public void SegmentalBezierFunctionRunsLinearThenQuadratic()
        {
            var fn = SegmentalBezierFunction.create(new SupportingPoint_Vector(new[]
            {
                new SegmentalBezierFunction.SupportingPoint { type = SegmentalBezierFunction.SupportingPoint.Type.LINEAR, x_value = 0, y_value = 1 },
                new SegmentalBezierFunction.SupportingPoint { type = SegmentalBezierFunction.SupportingPoint.Type.QUADRATIC, x_value = 10, y_value = 3, dy_value = 0.5 },
                new SegmentalBezierFunction.SupportingPoint { type = SegmentalBezierFunction.SupportingPoint.Type.LINEAR, x_value = 20, y_value = 2 },
            }), "h");

            Assert.Equal(2.0, fn.eval(5), 12);
            // Leaves 10 with slope 0.5 and reaches 2 at 20: c = (-1 - 0.5 * 10) / 100 = -0.06,
            // so at 15: 3 + 0.5 * 5 - 0.06 * 25 = 4.
            Assert.Equal(4.0, fn.eval(15), 12);
            Assert.Equal(2.0, fn.eval(20), 12);
        }

        [Fact]
        public void StationOutsideTheCurveFailsWithinAndExtrapolatesOnRequest()
        {
            var cv = planAlignment();
            Assert.False(cv.eval(360, new Point3d(), new Vector3d(), Curve3d.EvaluationMode.Within));
            Assert.False(cv.eval(50, new Xform()));

            // Before the start the line goes on backwards along X.
            near(-50, 0, 0, at(cv, 50, Curve3d.EvaluationMode.Extrapolation).pt);
        }
    }
}
