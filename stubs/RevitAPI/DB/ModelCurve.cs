// Stand-in for the Revit API: a model curve, a reference line when so marked.
namespace Autodesk.Revit.DB
{
    public class ModelCurve : CurveElement
    {
        internal ModelCurve() { m_categoryId = new ElementId(BuiltInCategory.OST_Lines); }

        public bool IsReferenceLine { get; set; }

        public override CurveElementType CurveElementType => IsReferenceLine ? CurveElementType.ReferenceLine : CurveElementType.ModelCurve;
    }
}
