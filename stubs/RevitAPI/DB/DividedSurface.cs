// Stand-in for the Revit API: a planar face divided by grid lines in its two directions, turned
// by the grid rotation; its geometry is the lines inside the face, of the directions whose rule
// has a layout.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class DividedSurface : Element
    {
        private PlanarFace m_face;

        private DividedSurface() { }

        public static DividedSurface Create(Document document, Reference faceReference)
        {
            var face = document.GetElement(faceReference)?.GetGeometryObjectFromReference(faceReference) as PlanarFace
                ?? throw new ArgumentException("The reference is not to a planar face of an element.");
            return document.add(new DividedSurface { m_face = face });
        }

        public SpacingRule USpacingRule { get; } = new SpacingRule();

        public SpacingRule VSpacingRule { get; } = new SpacingRule();

        /// <summary>The angle the grid is turned by in the face's plane, about its normal.</summary>
        public double AllGridRotation { get; set; }

        public new GeometryElement get_Geometry(Options options) => new GeometryElement(gridLines(USpacingRule, 0).Concat(gridLines(VSpacingRule, 1)));

        /// <summary>The parts inside the face of the lines across the given direction (0: U, 1: V)
        /// at the rule's places.</summary>
        private IEnumerable<GeometryObject> gridLines(SpacingRule rule, int direction)
        {
            var origin = m_face.Origin;
            var rotation = Transform.CreateRotation(m_face.FaceNormal, AllGridRotation);
            var u = rotation.OfVector(m_face.plane.XVec);
            var v = rotation.OfVector(m_face.plane.YVec);
            var across = direction == 0 ? u : v;
            var along = direction == 0 ? v : u;
            var boundary = m_face.EdgeLoops.Cast<EdgeArray>().SelectMany(loop => loop.Cast<Edge>()).Select(e => e.AsCurve()).ToList();
            var pts = boundary.SelectMany(cv => cv.Tessellate()).ToList();
            if (!pts.Any())
                yield break;
            double min = pts.Min(p => (p - origin).DotProduct(across)), max = pts.Max(p => (p - origin).DotProduct(across));
            double lo = pts.Min(p => (p - origin).DotProduct(along)), hi = pts.Max(p => (p - origin).DotProduct(along));
            foreach (var c in rule.positions(min, max))
            {
                var start = origin + across * c + along * (lo - 1);
                var line = Line.CreateBound(start, start + along * (hi - lo + 2));
                var cuts = new List<double>();
                foreach (var edge in boundary)
                {
                    if (line.Intersect(edge, out var hits) == SetComparisonResult.Overlap)
                        cuts.AddRange(hits.Cast<IntersectionResult>().Select(h => (h.XYZPoint - start).DotProduct(along)));
                }
                cuts = cuts.OrderBy(t => t).Aggregate(new List<double>(), (acc, t) => { if (!acc.Any() || t - acc.Last() > 1e-9) acc.Add(t); return acc; });
                for (var i = 0; i + 1 < cuts.Count; i += 2)
                {
                    if (cuts[i + 1] - cuts[i] > Line.c_shortCurveTolerance)
                        yield return Line.CreateBound(start + along * cuts[i], start + along * cuts[i + 1]);
                }
            }
        }
    }
}
