// Stand-in for the Revit API: an ordered chain of curves, with the plane it lies in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class CurveLoop : IEnumerable<Curve>
    {
        private readonly List<Curve> m_curves = new List<Curve>();

        /// <summary>
        /// The curve is added as is; Revit's Append throws when the curve does not continue from
        /// the end of the last curve.
        /// </summary>
        public void Append(Curve curve) => m_curves.Add(curve);

        /// <summary>
        /// The curves are not checked; Revit's Create throws for curves that do not join end to
        /// end.
        /// </summary>
        public static CurveLoop Create(IList<Curve> curves)
        {
            var loop = new CurveLoop();
            loop.m_curves.AddRange(curves);
            return loop;
        }

        /// <summary>True when the curves lie in one plane that they span.</summary>
        public bool HasPlane() => plane() != null;

        public Plane GetPlane() => plane() ?? throw new Exceptions.InvalidOperationException("The curve loop is not planar.");

        private Plane plane()
        {
            var pts = m_curves.SelectMany(cv => cv.Tessellate()).ToList();
            if (pts.Count < 3)
                return null;
            var normal = PlanarFace.polygonNormal(pts);
            if (normal.IsZeroLength())
            {
                // An open chain: any two directions that span a plane.
                var d = pts.Select(p => p - pts[0]).FirstOrDefault(v => !v.IsZeroLength());
                normal = d == null ? XYZ.Zero : pts.Select(p => d.CrossProduct(p - pts[0])).FirstOrDefault(v => v.GetLength() > 1e-9 * d.GetLength()) ?? XYZ.Zero;
                if (normal.IsZeroLength())
                    return null;
            }
            normal = normal.Normalize();
            if (pts.Any(p => Math.Abs((p - pts[0]).DotProduct(normal)) > 1e-9 * Math.Max(1, (p - pts[0]).GetLength())))
                return null;
            var x = pts.Select(p => p - pts[0]).First(v => !v.IsZeroLength()).Normalize();
            return Plane.CreateByOriginAndBasis(pts[0], x, normal.CrossProduct(x));
        }

        public IEnumerator<Curve> GetEnumerator() => m_curves.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
