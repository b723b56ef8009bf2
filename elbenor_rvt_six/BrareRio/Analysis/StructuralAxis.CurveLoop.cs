using Autodesk.Revit.DB;

namespace BrareRio.Analysis
{
    partial class StructuralAxis
    {
        /// <summary>
        /// The loop of the 3D axis curve, as the other curve queries forward to it.
        /// </summary>
        public CurveLoop toCurveLoop() => m_axis.toCurveLoop();
    }
}
