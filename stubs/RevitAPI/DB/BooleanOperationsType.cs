// Stand-in for the Revit API: how two solids are combined.
namespace Autodesk.Revit.DB
{
    public enum BooleanOperationsType
    {
        Union,
        Difference,
        Intersect
    }
}
