// Stand-in for the Revit API: a straight model curve.
namespace Autodesk.Revit.DB
{
    public class ModelLine : ModelCurve
    {
        internal ModelLine() { }
    }
}
