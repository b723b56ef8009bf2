// Stand-in for the Revit API: a model line.
namespace Autodesk.Revit.DB
{
    public class ModelCurve : CurveElement
    {
        internal ModelCurve() { }
    }
}
