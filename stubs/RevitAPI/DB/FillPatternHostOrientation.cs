// Stand-in for the Revit API: how a fill pattern is turned to its host.
namespace Autodesk.Revit.DB
{
    public enum FillPatternHostOrientation
    {
        ToView,
        AsInHost,
        ToHost
    }
}
