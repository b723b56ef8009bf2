// Stand-in for the Revit API: the analytical model of a wall or floor: a planar surface with loops.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    public class AnalyticalModelSurface : AnalyticalModel
    {
        internal List<CurveLoop> m_outerLoops = new List<CurveLoop>();
        internal List<CurveLoop> m_innerLoops = new List<CurveLoop>();
        public bool IsPlanar() => m_outerLoops.Any();

        public Plane GetPlane() => m_outerLoops.First().GetPlane();

        public IList<CurveLoop> GetLoops(AnalyticalLoopType loopType) =>
            (loopType == AnalyticalLoopType.External ? m_outerLoops : m_innerLoops).ToList();
    }
}
