// Stand-in for the Revit API: an ordered chain of curves.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class CurveLoop : IEnumerable<Curve>
    {
        private readonly List<Curve> m_curves = new List<Curve>();

        public void Append(Curve curve) => m_curves.Add(curve);

        public static CurveLoop Create(IList<Curve> curves)
        {
            var loop = new CurveLoop();
            loop.m_curves.AddRange(curves);
            return loop;
        }

        public IEnumerator<Curve> GetEnumerator() => m_curves.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
