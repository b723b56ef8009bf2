// Stand-in for the Revit API: the bars a rebar update server places the handles on, and the
// positions it sets.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    public class RebarHandlePositionData
    {
        private readonly List<IList<Curve>> m_bars;
        internal readonly Dictionary<int, XYZ> m_positions = new Dictionary<int, XYZ>();

        internal RebarHandlePositionData(IEnumerable<IList<Curve>> bars) { m_bars = bars.ToList(); }

        public int GetNumberOfBars() => m_bars.Count;

        public IList<Curve> GetBarGeometry(int barIndex) => m_bars[barIndex].ToList();

        public void SetPosition(int handleTag, XYZ position) => m_positions[handleTag] = position;
    }
}
