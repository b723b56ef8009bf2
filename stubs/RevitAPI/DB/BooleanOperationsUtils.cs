// Stand-in for the Revit API: cuts a solid of planar faces with a plane, and combines two solids:
// a union holds the faces of both; an intersection or a difference cuts the first with the face
// planes of the second, which is exact when the second is convex.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public static class BooleanOperationsUtils
    {
        /// <summary>An empty solid when nothing is left.</summary>
        public static Solid ExecuteBooleanOperation(Solid solid0, Solid solid1, BooleanOperationsType booleanType)
        {
            if (booleanType == BooleanOperationsType.Union)
                return new Solid(solid0.faces.Concat(solid1.faces));
            var inner = solid1.ComputeCentroid();
            // The inward planes of the second solid's faces: the kept side is its centroid's.
            var planes = solid1.faces.OfType<PlanarFace>()
                .Select(f => Plane.CreateByNormalAndOrigin((inner - f.Origin).DotProduct(f.FaceNormal) > 0 ? f.FaceNormal : -f.FaceNormal, f.Origin)).ToList();
            if (booleanType == BooleanOperationsType.Intersect)
                return planes.Aggregate(solid0, (s, p) => s == null ? null : CutWithHalfSpace(s, p)) ?? new Solid(new Face[0]);
            // The difference is the part outside the first plane, then the part inside it and
            // outside the second, and so on.
            var pieces = new List<Face>();
            var rest = solid0;
            foreach (var plane in planes)
            {
                if (rest == null)
                    break;
                var outside = CutWithHalfSpace(rest, Plane.CreateByNormalAndOrigin(-plane.Normal, plane.Origin));
                if (outside != null)
                    pieces.AddRange(outside.faces);
                rest = CutWithHalfSpace(rest, plane);
            }
            return new Solid(pieces);
        }

        /// <summary>The part of the solid on the side the plane's normal points to, closed by cap
        /// faces in the plane whose normal is the plane's normal reversed. Null when nothing is left.</summary>
        public static Solid CutWithHalfSpace(Solid solid, Plane plane)
        {
            Func<XYZ, double> side = p => (p - plane.Origin).DotProduct(plane.Normal);
            var faces = new List<Face>();
            var cuts = new List<XYZ[]>();
            foreach (var face in solid.faces.OfType<PlanarFace>())
            {
                var loops = new List<IList<Curve>>();
                foreach (var pts in face.loopPoints)
                {
                    var kept = new List<XYZ>();
                    for (var i = 0; i < pts.Count; ++i)
                    {
                        XYZ a = pts[i], b = pts[(i + 1) % pts.Count];
                        double sa = side(a), sb = side(b);
                        if (sa >= -XYZ.c_tol)
                            kept.Add(a);
                        if ((sa > XYZ.c_tol && sb < -XYZ.c_tol) || (sa < -XYZ.c_tol && sb > XYZ.c_tol))
                            kept.Add(a + (b - a) * (sa / (sa - sb)));
                    }
                    var clipped = PlanarFace.create(kept);
                    if (clipped == null)
                        continue;
                    var curves = clipped.loops[0];
                    cuts.AddRange(curves.Where(cv => Math.Abs(side(cv.GetEndPoint(0))) <= XYZ.c_tol && Math.Abs(side(cv.GetEndPoint(1))) <= XYZ.c_tol)
                        .Select(cv => new[] { cv.GetEndPoint(0), cv.GetEndPoint(1) }));
                    loops.Add(curves);
                }
                if (loops.Any())
                    faces.Add(new PlanarFace(face.plane, loops) { MaterialElementId = face.MaterialElementId });
            }
            if (!faces.Any())
                return null;
            // Chains the cut segments into closed loops for the cap.
            var capLoops = new List<IList<Curve>>();
            while (cuts.Any())
            {
                var chain = new List<XYZ>(cuts[0]);
                cuts.RemoveAt(0);
                while (!chain.Last().IsAlmostEqualTo(chain.First(), 1e-6))
                {
                    var next = cuts.FindIndex(s => s.Any(p => p.IsAlmostEqualTo(chain.Last(), 1e-6)));
                    if (next < 0)
                        break;
                    chain.Add(cuts[next].First(p => !p.IsAlmostEqualTo(chain.Last(), 1e-6)));
                    cuts.RemoveAt(next);
                }
                var cap = PlanarFace.create(chain);
                if (cap != null)
                    capLoops.Add(cap.FaceNormal.DotProduct(plane.Normal) < 0 ? cap.loops[0] : cap.loops[0].Select(cv => cv.CreateReversed()).Reverse().ToList());
            }
            if (capLoops.Any())
                faces.Add(new PlanarFace(Plane.CreateByOriginAndBasis(plane.Origin, plane.YVec, plane.XVec), capLoops));
            return new Solid(faces);
        }
    }
}
