// Stand-in for the Revit API: which end of a curve a point's place is measured from.
namespace Autodesk.Revit.DB
{
    public enum PointOnCurveMeasureFrom
    {
        Beginning,
        End
    }
}
