// Stand-in for the Revit API: solids made by lofting and revolving loops, with planar facets.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public static class GeometryCreationUtilities
    {
        private static List<XYZ> corners(CurveLoop loop) => loop.SelectMany(cv =>
        {
            var pts = cv.Tessellate();
            return pts.Take(pts.Count - 1);
        }).ToList();

        /// <summary>A four-point facet, split in two triangles when it is not planar.</summary>
        private static IEnumerable<Face> facet(XYZ a, XYZ b, XYZ c, XYZ d)
        {
            var n = (b - a).CrossProduct(c - a);
            if (n.IsZeroLength() || Math.Abs((d - a).DotProduct(n.Normalize())) <= XYZ.c_tol)
                return new[] { PlanarFace.create(new[] { a, b, c, d }) }.Where(f => f != null);
            return new[] { PlanarFace.create(new[] { a, b, c }), PlanarFace.create(new[] { a, c, d }) }.Where(f => f != null);
        }

        /// <summary>Ruled facets between corresponding corners of successive loops, closed by the
        /// first and last loop, all facing outwards. The loops need the same number of corners.</summary>
        public static Solid CreateLoftGeometry(IList<CurveLoop> profileLoops, SolidOptions solidOptions)
        {
            // Open profiles give the ruled sheet between them, without end caps.
            var open = profileLoops.All(lp => !lp.First().GetEndPoint(0).IsAlmostEqualTo(lp.Last().GetEndPoint(1)));
            var rings = profileLoops.Select(lp => open ? corners(lp).Concat(new[] { lp.Last().GetEndPoint(1) }).ToList() : corners(lp)).ToList();
            if (rings.Count < 2 || rings.Any(r => r.Count != rings[0].Count))
                throw new ArgumentException("The profiles cannot be lofted.");
            var solid = loft(rings, open);
            if (!open && solid.Volume < 0)
                solid = loft(rings.Select(r => Enumerable.Reverse(r).ToList()).ToList(), open);
            foreach (var face in solid.faces)
                face.MaterialElementId = solidOptions.MaterialId ?? ElementId.InvalidElementId;
            return solid;
        }

        private static Solid loft(List<List<XYZ>> rings, bool open)
        {
            var faces = open ? new List<Face>() : new List<Face> { PlanarFace.create(Enumerable.Reverse(rings.First()).ToList()), PlanarFace.create(rings.Last()) };
            for (var k = 0; k + 1 < rings.Count; ++k)
            {
                var n = rings[k].Count;
                for (var i = 0; i < (open ? n - 1 : n); ++i)
                    faces.AddRange(facet(rings[k][i], rings[k][(i + 1) % n], rings[k + 1][(i + 1) % n], rings[k + 1][i]));
            }
            return new Solid(faces.Where(f => f != null));
        }

        /// <summary>The loops stand at the path parameters already, so the blend is their loft.</summary>
        public static Solid CreateSweptBlendGeometry(Curve pathCurve, IList<double> pathParameters, IList<CurveLoop> profileLoops,
            IList<ICollection<VertexPair>> vertexPairs) =>
            CreateLoftGeometry(profileLoops, new SolidOptions(ElementId.InvalidElementId, ElementId.InvalidElementId));

        public static Solid CreateSweptBlendGeometry(Curve pathCurve, IList<double> pathParameters, IList<CurveLoop> profileLoops,
            IList<ICollection<VertexPair>> vertexPairs, SolidOptions solidOptions) =>
            CreateLoftGeometry(profileLoops, solidOptions);

        /// <summary>Revolves the loops about the frame's Z axis in steps of at most 15 degrees.</summary>
        public static Solid CreateRevolvedGeometry(Frame coordinateFrame, IList<CurveLoop> profileLoops, double startAngle, double endAngle,
            SolidOptions solidOptions)
        {
            var steps = Math.Max(1, (int)Math.Ceiling((endAngle - startAngle) / (Math.PI / 12)));
            var rotations = Enumerable.Range(0, steps + 1)
                .Select(i => Transform.CreateRotationAtPoint(coordinateFrame.BasisZ, startAngle + (endAngle - startAngle) * i / steps, coordinateFrame.Origin))
                .ToList();
            var faces = new List<Face>();
            foreach (var ring in profileLoops.Select(corners))
            {
                for (var k = 0; k < steps; ++k)
                    for (var i = 0; i < ring.Count; ++i)
                    {
                        XYZ p = ring[i], q = ring[(i + 1) % ring.Count];
                        faces.AddRange(facet(rotations[k].OfPoint(p), rotations[k].OfPoint(q), rotations[k + 1].OfPoint(q), rotations[k + 1].OfPoint(p)));
                    }
            }
            return new Solid(faces);
        }
    }
}
