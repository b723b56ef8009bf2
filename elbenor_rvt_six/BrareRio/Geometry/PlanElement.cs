using System;

namespace BrareRio.Geometry
{
    /// <summary>
    /// One element of the plan of an alignment: a line, an arc or a transition whose curvature
    /// runs from the start to the end curvature along its length in the shape of its kind.
    /// Curvatures count counterclockwise positive (a right turn is negative); heading is the
    /// angle of the direction from the X axis.
    /// </summary>
    internal class PlanElement
    {
        public enum Kind
        {
            Line,
            Arc,
            Clothoid,
            Bloss,
            Sinus,
            Cosinus
        }

        private readonly Kind m_kind;
        private readonly double m_length;
        private readonly double m_k0;
        private readonly double m_k1;

        public PlanElement(Kind kind, double length, double k0, double k1)
        {
            m_kind = kind;
            m_length = length;
            m_k0 = kind == Kind.Line ? 0 : k0;
            m_k1 = kind == Kind.Line ? 0 : kind == Kind.Arc ? k0 : k1;
        }

        public double Length => m_length;

        /// <summary>
        /// The heading turned from the start of the element to u.
        /// </summary>
        public double turning(double u)
        {
            var t = m_length > 0 ? u / m_length : 0;
            double F;
            switch (m_kind)
            {
                case Kind.Clothoid:
                    F = t * t / 2;
                    break;
                case Kind.Bloss:
                    F = t * t * t - t * t * t * t / 2;
                    break;
                case Kind.Sinus:
                    F = t * t / 2 + (Math.Cos(2 * Math.PI * t) - 1) / (4 * Math.PI * Math.PI);
                    break;
                case Kind.Cosinus:
                    F = t / 2 - Math.Sin(Math.PI * t) / (2 * Math.PI);
                    break;
                default:
                    F = 0;
                    break;
            }
            return m_k0 * u + (m_k1 - m_k0) * m_length * F;
        }

        /// <summary>
        /// The offset (dx, dy) from the start of the element to u, for a start heading theta0.
        /// </summary>
        public void offset(double theta0, double u, out double dx, out double dy)
        {
            if (m_k0 == m_k1)
            {
                if (Math.Abs(m_k0 * u) < 1e-12)
                {
                    dx = u * Math.Cos(theta0);
                    dy = u * Math.Sin(theta0);
                    return;
                }
                dx = (Math.Sin(theta0 + m_k0 * u) - Math.Sin(theta0)) / m_k0;
                dy = (Math.Cos(theta0) - Math.Cos(theta0 + m_k0 * u)) / m_k0;
                return;
            }
            // Transitions: the direction integrated piecewise, each piece turning little.
            int n = 1 + (int)Math.Ceiling(Math.Abs(turning(u)) * 8 + Math.Abs(u) / 50);
            double x = 0, y = 0;
            for (int i = 0; i < n; ++i)
            {
                double a = u * i / n, b = u * (i + 1) / n;
                x += GaussLegendre.integrate(s => Math.Cos(theta0 + turning(s)), a, b);
                y += GaussLegendre.integrate(s => Math.Sin(theta0 + turning(s)), a, b);
            }
            dx = x;
            dy = y;
        }
    }
}
