/*
 * Mutable holder pairing a Revit edge with a curve.
 */
using Autodesk.Revit.DB;

namespace BrareRio.Revit.Infra
{
    public class ExtendedEdge
    {
        public Edge ed;
        public Curve cv;
        /// <summary>
        /// Nullable, so it may be left unset.
        /// </summary>
        public int? Id;
    }
}
