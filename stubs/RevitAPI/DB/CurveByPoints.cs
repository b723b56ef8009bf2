// Stand-in for the Revit API: a curve through reference points of a family.
namespace Autodesk.Revit.DB
{
    public class CurveByPoints : CurveElement
    {
        private ReferencePointArray m_points;

        internal CurveByPoints(ReferencePointArray points) { m_points = points; }

        public override CurveElementType CurveElementType => CurveElementType.CurveByPoints;

        public bool IsReferenceLine { get; set; }

        public ReferencePointArray GetPoints() => m_points;

        public void SetPoints(ReferencePointArray points) => m_points = points;
    }
}
