// Stand-in for the Revit API: a topography surface through points.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Architecture
{
    public class TopographySurface : Element
    {
        private readonly List<XYZ> m_points;

        private TopographySurface(IEnumerable<XYZ> points) { m_points = new List<XYZ>(points); }

        public IList<XYZ> GetPoints() => new List<XYZ>(m_points);
    }
}
