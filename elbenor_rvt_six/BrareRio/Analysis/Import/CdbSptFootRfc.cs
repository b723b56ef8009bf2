using System.Collections.Generic;

namespace BrareRio.Analysis.Import
{
    /// <summary>
    /// The required reinforcement of one layer of a footing: Nas values across the footing, each
    /// the middle of an equal strip.
    /// </summary>
    public class CdbSptFootRfc
    {
        public enum FootingReinforcementType
        {
            LowerXdir = 0,
            LowerYdir = 1,
            UpperXdir = 2,
            UpperYdir = 3,
            SleeveHorizontalXdir = 4,
            SleeveHorizontalYdir = 5,
            SleeveVerticalXdir = 6,
            SleeveVerticalYdir = 7
        }

        private readonly List<double> m_as;

        public CdbSptFootRfc(FootingReinforcementType type, List<double> values)
        {
            Type = type;
            m_as = values;
        }

        public FootingReinforcementType Type { get; }

        public int Nas { get { return m_as.Count; } }

        /// <summary>
        /// A copy of the values, which the caller may change.
        /// </summary>
        public List<double> getAs()
        {
            return new List<double>(m_as);
        }
    }
}
