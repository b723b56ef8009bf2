/*
 * Checks the Quadtree's placement and lookup of boxes, and the TriangleMesh's interpolation, point
 * location, adjacency and reorientation, on small hand-built shapes.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BrareRio.Revit.Geometry;
using Xunit;

namespace BrareRio.Tests
{
    public class MeshAndTreeTests
    {
        static BoundingBox2d box(double u0, double v0, double u1, double v1) => new BoundingBox2d(new UV(u0, v0), new UV(u1, v1));

        [Fact]
        public void QuadtreeStoresItemsInTheSmallestNodeAndFindsThemByRangeAndPoint()
        {
            // The root is 8 × 8 with a minimum node area of 1.
            var tree = new Quadtree<string>(box(0, 0, 8, 8), 1.0);
            Assert.True(tree.insert(box(1, 1, 2, 2), "a"));
            Assert.True(tree.insert(box(3, 3, 5, 5), "b"));
            Assert.True(tree.insert(box(6, 6, 7, 7), "c"));
            // This box reaches 9, outside the root, so it is refused and not counted.
            Assert.False(tree.insert(box(7, 7, 9, 9), "out"));

            Assert.Equal(3, tree.Count);
            Assert.Equal(new[] { "a" }, tree.findInRange(box(0, 0, 2.5, 2.5)));
            // The range 4.5–7.5 overlaps b (3–5) and c (6–7), but not a.
            Assert.Equal(new[] { "b", "c" }, tree.findInRange(box(4.5, 4.5, 7.5, 7.5)));
            Assert.Equal(new[] { "c" }, tree.findAdjacents(new UV(6.5, 6.5)));
            // b crosses the root's centre (4, 4), so it stays in the root. a fits inside one child
            // quadrant.
            Assert.Same(tree, tree.findParentNode(box(3, 3, 5, 5)));
            Assert.NotSame(tree, tree.findParentNode(box(1, 1, 2, 2)));

            // A tree no larger than its minimum node area never splits.
            var leaf = new Quadtree<string>(box(0, 0, 8, 8), 64);
            leaf.insert(box(1, 1, 2, 2), "a");
            Assert.False(leaf.HasNodes);
        }

        [Fact]
        public void TriangleInterpolatesItsValuesAndLocatesPoints()
        {
            // The vertices (0,0), (1,0) and (0,1) carry indices 10, 11 and 12 and values 1, 2 and
            // 3.
            var tr = new TriangleMesh(new UV(0, 0), new UV(1, 0), new UV(0, 1), 10, 11, 12, 1, 2, 3);

            Assert.Equal(0.5, tr.Area, 9);
            // The integral is area × mean value: 0.5 × 2 = 1.
            Assert.Equal(1.0, tr.surfaceIntegral(), 9);
            // At (0.25, 0.25) the weights are 0.5, 0.25 and 0.25, giving 0.5 + 0.5 + 0.75 = 1.75.
            Assert.Equal(1.75, tr.getValueAt(new UV(0.25, 0.25)), 9);
            Assert.Equal(1.75, tr.interpolateAt(new UV(0.25, 0.25)), 9);
            Assert.Equal(3, tr.getValueAt(new UV(0, 1)));
            Assert.True(tr.isInTriangle(new UV(0.25, 0.25)));
            Assert.False(tr.isInTriangle(new UV(1, 1)));

            // (0.5, 0.5) lies on the edge from index 11 to 12, and r is the opposite vertex, 10.
            Assert.True(tr.liesOnEdge(new UV(0.5, 0.5), out var a, out var b, out var r, out _));
            Assert.Equal(new[] { 11, 12, 10 }, new[] { a, b, r });
            Assert.False(tr.liesOnEdge(new UV(0.2, 0.2), out _, out _, out _, out _));

            tr.setAdjacent(5, -1, 7);
            // The edge 12–10 is the third edge, so its adjacent entry is 7.
            Assert.Equal(7, tr.getAdjacent(12, 10));
            Assert.Equal(12, tr.getFrontEdgeIdx(10, 11));
            Assert.True(tr.hasNode(new List<int> { 1, 12 }));
            Assert.False(tr.hasNode(new List<int> { 1, 2 }));
        }

        [Fact]
        public void ClockwiseTriangleIsTurnedCounterClockwise()
        {
            // The order (0,0), (0,1), (1,0) runs clockwise.
            var tr = new TriangleMesh(new UV(0, 0), new UV(0, 1), new UV(1, 0), 0, 1, 2);
            Assert.True(tr.IsClockwise);

            tr.checkOrientation();

            Assert.False(tr.IsClockwise);
            // Reorienting swaps the second and third vertices, and the area stays positive.
            Assert.Equal(new[] { 0, 2, 1 }, tr.getVertexIdx());
            Assert.Equal(0.5, tr.Area, 9);
        }
    }
}
