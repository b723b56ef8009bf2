// Stand-in for the Revit API: a curve drawn in one view.
namespace Autodesk.Revit.DB
{
    public class DetailCurve : CurveElement
    {
        internal DetailCurve() { m_categoryId = new ElementId(BuiltInCategory.OST_Lines); }

        public override CurveElementType CurveElementType => CurveElementType.DetailCurve;
    }
}
