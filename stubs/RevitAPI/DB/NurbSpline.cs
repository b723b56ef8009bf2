// Stand-in for the Revit API: a NURBS curve, known here by its type only.
namespace Autodesk.Revit.DB
{
    public abstract class NurbSpline : Curve
    {
        private NurbSpline() : base(0, 1) { }
    }
}
