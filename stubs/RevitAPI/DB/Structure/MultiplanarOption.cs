// Stand-in for the Revit API: which curves of a multiplanar bar are returned.
namespace Autodesk.Revit.DB.Structure
{
    public enum MultiplanarOption
    {
        IncludeOnlyPlanarCurves = 0,
        IncludeAllMultiplanarCurves = 1
    }
}
