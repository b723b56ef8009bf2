// Stand-in for the Revit API: one set of bars in a rebar container.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    public class RebarContainerItem
    {
        internal List<Curve> m_centerlineCurves = new List<Curve>();

        public XYZ Normal { get; internal set; }

        public double TotalLength => m_centerlineCurves.Sum(cv => cv.Length);

        public IList<Curve> GetCenterlineCurves(bool adjustForSelfIntersection, bool suppressHooks, bool suppressBendRadius) =>
            new List<Curve>(m_centerlineCurves);
    }
}
