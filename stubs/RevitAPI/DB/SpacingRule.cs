// Stand-in for the Revit API: the rule that places the grid lines of one direction of a divided
// surface: how many, or how far apart, and from where.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class SpacingRule
    {
        private SpacingRuleLayout m_layout = SpacingRuleLayout.None;
        private int m_number;
        private double m_distance;
        private SpacingRuleJustification m_justification = SpacingRuleJustification.Center;

        internal SpacingRule() { }

        public SpacingRuleLayout Layout => m_layout;

        public void SetLayoutNone() => m_layout = SpacingRuleLayout.None;

        public void SetLayoutFixedNumber(int number, SpacingRuleJustification justification, double gridlinesRotation, double beltMeasurement) =>
            set(SpacingRuleLayout.FixedNumber, number, 0, justification);

        public void SetLayoutFixedDistance(double distance, SpacingRuleJustification justification, double gridlinesRotation, double beltMeasurement) =>
            set(SpacingRuleLayout.FixedDistance, 0, distance, justification);

        public void SetLayoutMaximumSpacing(double distance, SpacingRuleJustification justification, double gridlinesRotation, double beltMeasurement) =>
            set(SpacingRuleLayout.MaximumSpacing, 0, distance, justification);

        public void SetLayoutMinimumSpacing(double distance, SpacingRuleJustification justification, double gridlinesRotation, double beltMeasurement) =>
            set(SpacingRuleLayout.MinimumSpacing, 0, distance, justification);

        private void set(SpacingRuleLayout layout, int number, double distance, SpacingRuleJustification justification)
        {
            if ((layout == SpacingRuleLayout.FixedNumber && number < 1) || (layout != SpacingRuleLayout.FixedNumber && distance <= 0))
                throw new ArgumentException("The layout needs a positive number or distance.");
            m_layout = layout;
            m_number = number;
            m_distance = distance;
            m_justification = justification;
        }

        /// <summary>
        /// The places of the grid lines inside the extent from min to max: FixedNumber divides it
        /// into that many equal parts, Maximum and MinimumSpacing into the fewest parts no longer,
        /// and the most parts no shorter, than the distance; FixedDistance puts a line every
        /// distance from the justification's point (the start, the middle or the end).
        /// </summary>
        internal IList<double> positions(double min, double max)
        {
            var width = max - min;
            var res = new List<double>();
            if (width <= 0)
                return res;
            int parts;
            switch (m_layout)
            {
                case SpacingRuleLayout.FixedNumber:
                    parts = m_number;
                    break;
                case SpacingRuleLayout.MaximumSpacing:
                    parts = (int)Math.Ceiling(width / m_distance - 1e-9);
                    break;
                case SpacingRuleLayout.MinimumSpacing:
                    parts = Math.Max(1, (int)Math.Floor(width / m_distance + 1e-9));
                    break;
                case SpacingRuleLayout.FixedDistance:
                    var origin = m_justification == SpacingRuleJustification.Beginning ? min
                        : m_justification == SpacingRuleJustification.End ? max : 0.5 * (min + max);
                    var first = origin - Math.Floor((origin - min) / m_distance + 1e-9) * m_distance;
                    for (var p = first; p < max - 1e-9; p += m_distance)
                        if (p > min + 1e-9)
                            res.Add(p);
                    return res;
                default:
                    return res;
            }
            for (var i = 1; i < parts; ++i)
                res.Add(min + width * i / parts);
            return res;
        }
    }
}
