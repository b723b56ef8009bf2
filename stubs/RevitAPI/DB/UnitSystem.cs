// Stand-in for the Revit API: metric or imperial units.
namespace Autodesk.Revit.DB
{
    public enum UnitSystem
    {
        Metric,
        Imperial
    }
}
