/*
 * Checks the geometry helpers on simple solids: Sof_Face reading a face or a set of loops,
 * SolidAnalyser cutting, pruning and orienting profiles along a curve, and PickHelper taking edges
 * from the selection. Solids come from GirderJobHelpers.boxSolid, mostly a 10 by 2 by 1 box from
 * the origin, and positions are compared with near at a 1e-6 tolerance.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.DBUtils;
using BrareRio.Revit.Geometry;
using BrareRio.Utils;
using Xunit;

namespace BrareRio.Tests
{
    public class SolidTests
    {
        /// <summary>
        /// The default z of 0 lets plan points be written with two numbers.
        /// </summary>
        static XYZ p(double x, double y, double z = 0) => new XYZ(x, y, z);

        static void near(XYZ expected, XYZ actual) => Assert.True(expected.IsAlmostEqualTo(actual, 1e-6));

        static Face faceWithNormal(Solid s, XYZ n) => s.Faces.Cast<PlanarFace>().First(f => f.FaceNormal.IsAlmostEqualTo(n));

        [Fact]
        public void SofFaceReadsLoopsNormalAndCentreAndIntersectsEdges()
        {
            // The top face lies at z = 1 and measures 10 by 2, so its area is 20 and its centre
            // (5, 1, 1).
            var top = new Sof_Face<Face>(faceWithNormal(GirderJobHelpers.boxSolid(XYZ.Zero, p(10, 2, 1)), XYZ.BasisZ));

            Assert.Equal(Sof_Face<Face>.FaceType.PlanarFace, top.TypeOfFace);
            Assert.Equal(20, top.Area, 9);
            near(XYZ.BasisZ, top.Normal);
            Assert.Equal(4, top.OuterCurves.Count);
            Assert.Empty(top.InnerCurves);
            near(p(5, 1, 1), top.calculateFaceCoG());
            // IsOnFace for a point ignores height: (5, 1, 3) is 2 above the face yet counts, while
            // (20, 1, 1) is outside its outline.
            Assert.True(top.IsOnFace(p(5, 1, 3)));
            Assert.False(top.IsOnFace(p(20, 1, 1)));
            Assert.True(top.IsOnFace(Line.CreateBound(p(1, 1, 1), p(9, 1, 1))));
            Assert.True(top.IsOutOfFace(Line.CreateBound(p(11, 0, 1), p(12, 0, 1))));
            // Points at x = 1 and x = 6 project to face points 5 apart.
            Assert.Equal(5, top.DistanceInFace(top.project2Face(p(1, 1, 1)), top.project2Face(p(6, 1, 1))), 6);

            // A line across the face at x = 5 from y = -1 to 3 meets the two long edges, at y = 0
            // and y = 2.
            var edges = top.getIntersectEdges(Line.CreateBound(p(5, -1, 1), p(5, 3, 1)), false, out var pts, out _);
            Assert.Equal(2, edges.Count);
            Assert.Equal(new[] { 0.0, 2.0 }, pts.Select(q => q.Y).OrderBy(y => y).Select(y => System.Math.Round(y, 6)));
        }

        [Fact]
        public void SofFaceTakesTheLargestLoopAsOuterBoundary()
        {
            // square(a, b) is a closed loop from (a, a) to (b, b); square(1, 2) is 1 by 1 and
            // square(0, 4) is 4 by 4.
            IList<Curve> square(double a, double b) => GeomFunc.xyzSet2curveSet(new List<XYZ> { p(a, a), p(b, a), p(b, b), p(a, b) }, true);

            // The small loop is listed first, yet the largest becomes the outer boundary: area 16
            // - 1 = 15, and the outer loop reaches x = 4.
            var face = Sof_Face<Face>.newSofFace(new List<IList<Curve>> { square(1, 2), square(0, 4) });

            Assert.Equal(15, face.Area, 9);
            Assert.Single(face.InnerCurves);
            Assert.Equal(4, face.OuterCurves.Max(cv => cv.GetEndPoint(0).X), 9);
            Assert.True(face.isSingleOuterLoop());
        }

        [Fact]
        public void SolidAnalyserCutsProfilesAlongTheGuidingCurve()
        {
            var solid = GirderJobHelpers.boxSolid(XYZ.Zero, p(10, 2, 1));
            // The arc's tangent at its apex runs along X, so the middle cut is a plain section.
            var axis = RvtCurve.create(Arc.Create(p(0, 1, 0.5), p(10, 1, 0.5), p(5, 1.5, 0.5)));

            var profiles = SolidAnalyser.create(null, solid, axis, 6.0).getProfiles();

            // The cut yields three profiles, the middle one at the arc's apex (5, 1.5, 0.5).
            Assert.Equal(3, profiles.Count);
            near(p(5, 1.5, 0.5), profiles[1].XForm.Origin);
            foreach (var pr in profiles)
            {
                near(XYZ.BasisX, pr.XForm.BasisZ);
                Assert.True(pr.Boundary.isClosed());
                Assert.Equal(4, pr.Boundary.Count);
                // Each profile is a closed four-edge loop of area 2, the box's 2 by 1
                // cross-section, with its normal along X.
                Assert.Equal(2, System.Math.Abs(pr.Boundary.Points.ToList().calculateSignedAreaOf3DPlanarPolygon(XYZ.BasisX)), 6);
            }
            // Without a guiding curve create returns null.
            Assert.Null(SolidAnalyser.create(null, solid, null));

            // removeAdjacentProfiles drops one of the three, and reduceSolidProfiles gives two
            // entries that are both the last profile object.
            Assert.Equal(2, SolidAnalyser.removeAdjacentProfiles(profiles, 6).Count);
            var reduced = SolidAnalyser.reduceSolidProfiles(profiles);
            Assert.Equal(2, reduced.Count);
            Assert.All(reduced, pr => Assert.Same(profiles[2], pr));

            var lastCurve = profiles[1].Boundary.Curves.Last();
            // Flipping the middle profile's normal lets checkProfilesOrientation turn it back to
            // +X and reverse its boundary, so the new first curve starts where the old last one
            // ended.
            profiles[1].XForm.BasisZ = -profiles[1].XForm.BasisZ;
            SolidAnalyser.checkProfilesOrientation(profiles);
            near(XYZ.BasisX, profiles[1].XForm.BasisZ);
            near(lastCurve.GetEndPoint(1), profiles[1].Boundary.Curves.First().GetEndPoint(0));

            // For a straight curve along X through the box, the target edge found runs along X
            // too.
            var edge = (Line)((RvtCurve)SolidAnalyser.getTargetEdgeCurve(solid, RvtCurve.create(Line.CreateBound(p(0, 1, 0.5), p(10, 1, 0.5))))).BaseCurve;
            Assert.Equal(1, System.Math.Abs(edge.Direction.X), 9);
        }

        [Fact]
        public void PickHelperTakesTheDirectionOfAStraightEdgeAndAsksAgainForACurvedOne()
        {
            var doc = new Document();
            var solid = GirderJobHelpers.boxSolid(XYZ.Zero, p(10, 2, 1));
            // A half disc at z = 5 gives a curved edge beside the straight box edges in the same
            // direct shape.
            var halfDisc = GeomFunc.createFaceAsSolid(new List<Curve> { Arc.Create(p(0, 0, 5), p(2, 0, 5), p(1, 1, 5)), Line.CreateBound(p(2, 0, 5), p(0, 0, 5)) }, null, ElementId.InvalidElementId);
            DirectShape.CreateElement(doc, new ElementId(BuiltInCategory.OST_Lines)).SetShape(new List<GeometryObject> { solid, halfDisc });
            var uiDoc = new UIDocument(doc);
            // Every box edge is a line, so the cast holds; the first with a mainly Y direction is
            // taken.
            var yEdge = solid.Edges.Cast<Edge>().First(e => System.Math.Abs(((Line)e.AsCurve()).Direction.Y) > 0.5);
            var arcEdge = halfDisc.Edges.Cast<Edge>().First(e => e.AsCurve() is Arc);

            uiDoc.Selection.SetReferences(new[] { yEdge.Reference });
            // pickEdge hands back the very Edge object of the picked reference.
            Assert.Same(yEdge, PickHelper.pickEdge(uiDoc));

            // Each pick takes the next queued reference: the arc edge comes first and is passed
            // over, and the Y edge gives a unit direction along Y.
            uiDoc.Selection.SetReferences(new[] { arcEdge.Reference, yEdge.Reference });
            var dir = PickHelper.pickDirectionByEdge(uiDoc);
            Assert.Equal(1, System.Math.Abs(dir.Y), 9);

            // Nothing left to pick: the pick is cancelled.
            Assert.Null(PickHelper.pickDirectionByEdge(uiDoc));
            Assert.Null(PickHelper.pickEdge(uiDoc));
        }
    }
}
