// Stand-in for the Revit API: an element drawn along a curve.
namespace Autodesk.Revit.DB
{
    public class CurveElement : Element
    {
        public Curve GeometryCurve { get; set; }
    }
}
