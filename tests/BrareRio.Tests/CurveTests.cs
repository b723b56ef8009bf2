/*
 * Checks the curve and comparison helpers on small shapes in the XY plane. PolyCurve is tested for
 * chaining, orientation, arc-length evaluation, trimming, appending, reversing and collinear
 * merging. CurveByParts, ShapeByParts, plane projection, the tolerance comparers, sLine2d and the
 * polyline simplification in InfraMath are checked as well. Each test builds its own curves with p
 * and compares points with near, so no state passes between tests.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.Revit.Geometry;
using Xunit;

namespace BrareRio.Tests
{
    public class CurveTests
    {
        static XYZ p(double x, double y, double z = 0) => new XYZ(x, y, z);

        static void near(XYZ expected, XYZ actual) => Assert.True(expected.IsAlmostEqualTo(actual, 1e-6));

        [Fact]
        public void PolyCurveChainsAndOrientsLooseCurvesAndWorksByArcLength()
        {
            // Out of order and one reversed: (0,0)-(2,0)-(5,0)-(5,4), 9 long.
            var pc = PolyCurve.create(new List<Curve> { Line.CreateBound(p(2, 0), p(5, 0)), Line.CreateBound(p(5, 4), p(5, 0)), Line.CreateBound(p(0, 0), p(2, 0)) });

            Assert.Equal(3, pc.Count);
            Assert.Equal(9, pc.length(), 9);
            near(p(0, 0), pc.getEndPoint(0));
            near(p(5, 4), pc.getEndPoint(1));
            // Each point is reduced to X + 10·Y so that two sequences can be compared as plain
            // numbers, which is unambiguous for these small integer coordinates.
            Assert.Equal(new[] { p(0, 0), p(2, 0), p(5, 0), p(5, 4) }.Select(x => x.X + 10 * x.Y), pc.Points.Select(x => x.X + 10 * x.Y));
            // Parameters are fractions of the 9 long chain: 0.5 × 9 = 4.5, which falls on the
            // (2,0)–(5,0) piece at x = 4.5.
            near(p(4.5, 0), pc.evaluate(0.5));
            // A parameter past 1 lies beyond the chain and gives null.
            Assert.Null(pc.evaluate(1.1));
            // (5,2) lies 2 + 3 + 2 = 7 along the chain, so its parameter is 7/9.
            Assert.True(pc.project(p(5, 2), out var param));
            Assert.Equal(7.0 / 9, param, 6);
            Assert.False(pc.isClosed());

            // Trimming from 1/9 to 8/9 keeps arc lengths 1 to 8: it starts at (1,0), ends 3 up the
            // last piece at (5,3), is 7 long and still touches all three pieces.
            var part = (PolyCurve)pc.createBound(1.0 / 9, 8.0 / 9);
            Assert.Equal(3, part.Count);
            Assert.Equal(7, part.length(), 6);
            near(p(1, 0), part.Curves.First().GetEndPoint(0));
            near(p(5, 3), part.Curves.Last().GetEndPoint(1));

            // A curve that does not start at the chain's end (5,4) is refused and the chain is
            // left as it was.
            Assert.False(pc.append(Line.CreateBound(p(9, 9), p(9, 10))));
            Assert.True(pc.append(Line.CreateBound(p(5, 4), p(0, 4))));
            Assert.Equal(4, pc.Count);
            // Lines with a gap between (1,0) and (3,0) cannot be chained, so create returns null.
            Assert.Null(PolyCurve.create(new List<Curve> { Line.CreateBound(p(0, 0), p(1, 0)), Line.CreateBound(p(3, 0), p(4, 0)) }));
        }

        [Fact]
        public void AppendingACurveToAPolyCurveAddsTheJunctionPointOnce()
        {
            var pc = PolyCurve.create(new List<Curve> { Line.CreateBound(p(0, 0), p(2, 0)) });
            Assert.True(pc.append(Line.CreateBound(p(2, 0), p(2, 3))));

            // The junction (2,0) appears once, so 3 points bound 2 lines.
            Assert.Equal(3, pc.Points.Count());
            Assert.Equal(2, pc.approximateLines().Count);
        }

        [Fact]
        public void AReversedPolyCurveStartsWhereTheOldOneEnded()
        {
            var pc = PolyCurve.create(new List<Curve> { Line.CreateBound(p(0, 0), p(2, 0)), Line.CreateBound(p(2, 0), p(2, 3)) });
            var reversed = pc.createReversed();

            near(p(2, 3), reversed.getEndPoint(0));
            near(p(0, 0), reversed.getEndPoint(1));
        }

        [Fact]
        public void RemovingCollinearSegmentsAlsoTestsTheSeamOfAClosedChain()
        {
            // The seam (1,0) lies in the middle of the bottom edge of a 2x2 square.
            var pc = PolyCurve.create(new List<XYZ> { p(1, 0), p(2, 0), p(2, 2), p(0, 2), p(0, 0), p(1, 0) });
            // Six points give five segments, and the seam splits the bottom edge into two.
            Assert.Equal(5, pc.Count);

            pc.removeCollinerarSegments();

            // The two bottom pieces merge across the seam, leaving the 4 sides of the square with
            // a perimeter of 8.
            Assert.Equal(4, pc.Count);
            Assert.True(pc.isClosed());
            Assert.Equal(8, pc.length(), 9);
        }

        [Fact]
        public void CurveByPartsKeepsGapsAndShapeByPartsMergesClosePoints()
        {
            var parts = CurveByParts.create(new List<Curve> { Line.CreateBound(p(0, 0), p(1, 0)), Line.CreateBound(p(3, 0), p(4, 0)) });
            // Unlike PolyCurve, the gap is kept and each line stays a separate part.
            Assert.Equal(2, parts.Count);
            Assert.True(parts.append(Line.CreateBound(p(7, 0), p(8, 0))));
            Assert.Equal(3, parts.Count);

            var shape = ShapeByParts.create(new List<XYZ> { p(0, 0), p(1, 0), p(1.00005, 0) });
            // (1,0) and (1.00005,0) merge into one point, leaving a single segment; with only two
            // such close points nothing remains, and create returns null.
            Assert.Equal(1, shape.Count);
            Assert.Null(ShapeByParts.create(new List<XYZ> { p(0, 0), p(0.00005, 0) }));
            Assert.IsType<ShapeByParts>(shape.createTransformed(Transform.CreateTranslation(p(0, 0, 1))));
            Assert.IsType<ShapeByParts>(shape.clone());
        }

        [Fact]
        public void ProjectToPlaneFlattensCurvesAndDropsThoseThatCollapse()
        {
            var xy = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);
            var vertical = Line.CreateBound(p(1, 1, 0), p(1, 1, 5));

            // (0,0,0)–(3,0,4) flattens to (0,0)–(3,0), while the vertical line collapses to a
            // point and is dropped; when every curve collapses, the result is null.
            var res = GeomFunc.ProjectToPlane(new List<Curve> { Line.CreateBound(p(0, 0, 0), p(3, 0, 4)), vertical }, xy);

            Assert.Single(res);
            near(p(3, 0), res[0].GetEndPoint(1));
            Assert.Null(GeomFunc.ProjectToPlane(new List<Curve> { vertical }, xy));
        }

        [Fact]
        public void PointComparerMergesPointsWithinItsToleranceAndSurvivesHugeCoordinates()
        {
            var cmp = new PointXYZComparer(0.01);
            // (0.005, 0.001) lies within 0.01 of the origin and merges with it, leaving 2 points.
            var pts = new[] { p(0, 0), p(0.005, 0.001), p(1, 0) }.Distinct(cmp).ToList();

            Assert.Equal(2, pts.Count);
            // GetHashCode must return for coordinates around 1e30, and these two far points must
            // hash alike.
            Assert.Equal(cmp.GetHashCode(p(1e30, 0)), cmp.GetHashCode(p(2e30, 5)));
        }

        [Fact]
        public void ComparersUseTheirTolerances()
        {
            Assert.True(new DoubleEqualityComparer(0.01).Equals(1.0, 1.005));
            Assert.False(new DoubleEqualityComparer(0.01).Equals(1.0, 1.02));
            // A difference of 1e-12 counts as equal; a smaller first value gives -1.
            Assert.Equal(0, new DoubleComparer().Compare(1.0, 1.0 + 1e-12));
            Assert.Equal(-1, new DoubleComparer().Compare(1.0, 1.1));
            var line = Line.CreateBound(p(0, 0), p(2, 0));
            // Reversing a line keeps its midpoint, so the comparer treats both as equal.
            Assert.True(new CurveMidPointEqualityComparer().Equals(line, line.CreateReversed()));
        }

        [Fact]
        public void LineValueFollowsTheSlopeAndAVerticalLineGivesZero()
        {
            // The slope is (5 − 1) / 2 = 2, so at 1 the value is 1 + 2 = 3; the second line, from
            // (2,1) with slope 2, reaches 5 at 4.
            var line = new sLine2d(new UV(0, 1), new UV(2, 5));
            Assert.Equal(3, line.valueAt(1), 9);
            Assert.Equal(5, new sLine2d(new UV(2, 1), new UV(4, 5)).valueAt(4), 9);
            Assert.Equal(0, new sLine2d(new UV(1, 1), new UV(1, 5)).valueAt(1));
        }

        [Fact]
        public void SimplifyingAClosedPolylineKeepsTheCornerBeforeItsEnd()
        {
            var square = new List<XYZ> { p(0, 0), p(10, 0), p(10, 10), p(0, 10), p(0, 0) };

            // Every corner of the closed square, including (0,10) just before the closing point,
            // must survive simplification unchanged.
            var kept = BrareRio.Revit.Infra.InfraMath.SimplifyInterpolation(square, 0.01);

            Assert.Equal(square, kept);
        }
    }
}
