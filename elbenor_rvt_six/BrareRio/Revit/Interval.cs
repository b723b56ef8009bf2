using System.Collections.Generic;
using System.Linq;
using BrareRio.Revit.Geometry;
using Autodesk.Revit.DB;

namespace BrareRio.Revit
{
    /// <summary>
    /// A closed range of doubles, I0 at most I1. It converts to and from the geometry kernel's
    /// Interval, so either can be handed where the other is asked for.
    /// </summary>
    public class Interval
    {
        private readonly double m_min;
        private readonly double m_max;
        private readonly bool m_empty;

        /// <summary>
        /// The bounds may come in either order.
        /// </summary>
        public Interval(double a, double b) : this(a, b, false) { }

        private Interval(double a, double b, bool empty)
        {
            m_min = System.Math.Min(a, b);
            m_max = System.Math.Max(a, b);
            m_empty = empty;
        }

        /// <summary>
        /// The bounds may come in either order.
        /// </summary>
        public static Interval create(double a, double b)
        {
            return new Interval(a, b);
        }

        public static Interval create(BrareRio.Geometry.Interval intrvl)
        {
            return new Interval(intrvl.I0, intrvl.I1);
        }

        /// <summary>
        /// The smallest interval holding all the non-empty ones; empty when there is none.
        /// </summary>
        public static Interval create(IEnumerable<Interval> intervals)
        {
            var set = intervals.Where(it => it != null && !it.m_empty).ToList();
            return set.Any() ? new Interval(set.Min(it => it.m_min), set.Max(it => it.m_max)) : empty();
        }

        /// <summary>
        /// The interval that holds no value; its bounds read 0.
        /// </summary>
        public static Interval empty()
        {
            return new Interval(0, 0, true);
        }

        public double I0 => m_min;
        public double I1 => m_max;

        public double start() { return m_min; }
        public double end() { return m_max; }
        public double minVal() { return m_min; }
        public double maxVal() { return m_max; }
        public double length() { return m_max - m_min; }

        /// <summary>
        /// The bounds belong to the interval, within the default tolerance of Utils.Math.
        /// </summary>
        public bool contains(double val)
        {
            return !m_empty && BrareRio.Utils.Math.isGreaterOrEqual(val, m_min) && BrareRio.Utils.Math.isLessOrEqual(val, m_max);
        }

        /// <summary>
        /// The interval widened by tol at both ends (narrowed for a negative tol) holds val.
        /// </summary>
        public bool contains(double val, double tol)
        {
            return !m_empty && val >= m_min - tol && val <= m_max + tol;
        }

        /// <summary>
        /// The division points of the interval by the rule, from I0 to I1, both ends included.
        /// Fixed keeps the two ends; FixedNumber makes NumberOfItems equal parts; FixedDistance
        /// steps by Distance from I0 and leaves the remainder at I1; MaximumSpacing and
        /// MinimumSpacing make equal parts no longer, or no shorter, than Distance. Null when the
        /// rule is not valid.
        /// </summary>
        public List<double> subdivide(DistributionRule rule)
        {
            if (rule == null || !rule.isValid || m_empty)
            {
                return null;
            }
            var len = length();
            var res = new List<double>() { m_min };
            if (rule.LayoutRule == SpacingRuleLayout.FixedDistance)
            {
                for (var s = m_min + rule.Distance; BrareRio.Utils.Math.isLess(s, m_max); s += rule.Distance)
                {
                    res.Add(s);
                }
            }
            else
            {
                int parts = 1;
                switch (rule.LayoutRule)
                {
                    case SpacingRuleLayout.FixedNumber:
                        parts = rule.NumberOfItems;
                        break;
                    case SpacingRuleLayout.MaximumSpacing:
                        parts = (int)System.Math.Ceiling(len / rule.Distance - 1e-9);
                        break;
                    case SpacingRuleLayout.MinimumSpacing:
                        parts = (int)System.Math.Floor(len / rule.Distance + 1e-9);
                        break;
                }
                parts = System.Math.Max(parts, 1);
                for (int i = 1; i < parts; ++i)
                {
                    res.Add(m_min + len * i / parts);
                }
            }
            if (len > 0)
            {
                res.Add(m_max);
            }
            return res;
        }

        public static implicit operator BrareRio.Geometry.Interval(Interval intrvl)
        {
            return intrvl == null ? null : new BrareRio.Geometry.Interval(intrvl.m_min, intrvl.m_max);
        }

        public static implicit operator Interval(BrareRio.Geometry.Interval intrvl)
        {
            return intrvl == null ? null : new Interval(intrvl.I0, intrvl.I1);
        }
    }
}
