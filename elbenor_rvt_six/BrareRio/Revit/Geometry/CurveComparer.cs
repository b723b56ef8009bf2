using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.Geometry
{
    /// <summary>
    /// Curves are equal when their points at evenly spaced normalized parameters, the ends
    /// included, lie within the tolerance; with ignoreDirection a reversed curve is equal too.
    /// </summary>
    public class CurveComparer : IEqualityComparer<Curve>
    {
        private readonly double m_tol;
        private readonly bool m_ignoreDirection;
        private readonly int m_samples;

        public CurveComparer(double tol, bool ignoreDirection, int samples = 2)
        {
            m_tol = tol;
            m_ignoreDirection = ignoreDirection;
            m_samples = System.Math.Max(samples, 2);
        }

        public bool Equals(Curve a, Curve b)
        {
            if (a == null || b == null)
                return a == b;
            return sameSamples(a, b, false) || (m_ignoreDirection && sameSamples(a, b, true));
        }

        /// <summary>
        /// Equal curves may differ within the tolerance, so all share one hash.
        /// </summary>
        public int GetHashCode(Curve curve)
        {
            return 0;
        }

        private bool sameSamples(Curve a, Curve b, bool reversed)
        {
            for (int i = 0; i < m_samples; ++i)
            {
                double t = (double)i / (m_samples - 1);
                if (!a.Evaluate(t, true).IsAlmostEqualTo(b.Evaluate(reversed ? 1 - t : t, true), m_tol))
                    return false;
            }
            return true;
        }
    }
}
