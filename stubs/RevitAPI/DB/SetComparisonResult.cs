// Stand-in for the Revit API: how two curves meet.
namespace Autodesk.Revit.DB
{
    public enum SetComparisonResult
    {
        Disjoint,
        Overlap,
        Subset,
        Superset,
        Equal
    }
}
