// Stand-in for the Revit API: the kind of a curve element.
namespace Autodesk.Revit.DB
{
    public enum CurveElementType
    {
        Invalid,
        ModelCurve,
        DetailCurve,
        CurveByPoints,
        ReferenceLine
    }
}
