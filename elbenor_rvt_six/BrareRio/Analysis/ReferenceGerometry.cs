/*
 * Groups a point, two reference points and a model curve in one plain data holder.
 */
using Autodesk.Revit.DB;

namespace BrareRio.Analysis
{
    class ReferenceGerometry
    {
        public XYZ Pt { get; set; }
        public ReferencePoint RefPt { get; set; }
        public ReferencePoint RelPt { get; set; }
        public ModelCurve Curve { get; set; }
    }
}
