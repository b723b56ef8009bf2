/*
 * Chains member curves end to end on one station axis that begins at the first member's start
 * station. Members are appended with push_back. domain and evaluate walk the members in order,
 * adding up their domain lengths to find where a station falls, then shift the station into that
 * member's own domain before evaluating it. setLocalZ passes the axis on to every member, and copy
 * duplicates each member.
 */
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Geometry
{
    /// <summary>
    /// Curves joined one after the other. The poly curve starts at the start station of its
    /// first member, and each member takes the part of the stations as long as its own domain.
    /// </summary>
    public class PolyCurve3d : IFCurve3d
    {
        /// <summary>
        /// The order of push_back calls fixes which stations each member covers.
        /// </summary>
        private readonly List<Curve3d> m_curves = new List<Curve3d>();

        private PolyCurve3d() { }

        public static PolyCurve3d create()
        {
            return new PolyCurve3d();
        }

        public void push_back(Curve3d curve)
        {
            // Null curves are dropped, so nCurves and size count only the curves actually added.
            if (curve != null)
            {
                m_curves.Add(curve);
            }
        }

        public int nCurves()
        {
            return m_curves.Count;
        }

        public int size()
        {
            return m_curves.Count;
        }

        public Curve3d curve(int i)
        {
            return m_curves[i];
        }

        public Curve3d at(int i)
        {
            return m_curves[i];
        }

        /// <summary>
        /// The stations the i-th member takes in the poly curve.
        /// </summary>
        public Interval domain(int i)
        {
            // Needs at least one member and i below nCurves. With member lengths 10 and 5 and a
            // first start of 100, domain(1) runs from 110 to 115.
            var s = m_curves[0].domain().start();
            for (int k = 0; k < i; ++k)
            {
                s += m_curves[k].domain().length();
            }
            return new Interval(s, s + m_curves[i].domain().length());
        }

        public override void setLocalZ(Vector3d z)
        {
            base.setLocalZ(z);
            // Members get the same local Z as the poly curve, so they agree with it when evaluated
            // on their own.
            m_curves.ForEach(cv => cv.setLocalZ(z));
        }

        protected override Interval naturalDomain()
        {
            if (!m_curves.Any())
            {
                // An empty poly curve has the zero-length domain at 0.
                return new Interval(0, 0);
            }
            var s = m_curves[0].domain().start();
            return new Interval(s, s + m_curves.Sum(cv => cv.domain().length()));
        }

        protected override void evaluate(double t, Point3d pt, Vector3d deriv)
        {
            if (!m_curves.Any())
            {
                // With no member, pt and deriv are left as they were passed.
                return;
            }
            var s = m_curves[0].domain().start();
            for (int i = 0; i < m_curves.Count; ++i)
            {
                var dom = m_curves[i].domain();
                // A station on a boundary belongs to the earlier member, and the last member takes
                // every station past the total length. With lengths 10 and 5 from 100, t = 112
                // passes the first member and evaluates the second at its start plus 2.
                if (t <= s + dom.length() || i == m_curves.Count - 1)
                {
                    m_curves[i].evalRaw(dom.start() + (t - s), pt, deriv);
                    return;
                }
                s += dom.length();
            }
        }

        protected override Curve3d copy()
        {
            var res = new PolyCurve3d();
            // Each member is duplicated, so the copy shares no curve with the original.
            m_curves.ForEach(cv => res.push_back(cv.duplicate()));
            return res;
        }

        public override Type objectType()
        {
            return Type.PolyCurve;
        }
    }
}
