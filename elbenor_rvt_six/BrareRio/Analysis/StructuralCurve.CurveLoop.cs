using Autodesk.Revit.DB;

namespace BrareRio.Analysis
{
    public partial class StructuralCurve
    {
        /// <summary>
        /// The loop of the wrapped curve, as the other curve queries forward to it.
        /// </summary>
        public CurveLoop toCurveLoop() => m_curve.toCurveLoop();
    }
}
