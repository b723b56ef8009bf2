// Stand-in for the Revit API: whether a BRep builder made its geometry.
namespace Autodesk.Revit.DB
{
    public enum BRepBuilderOutcome
    {
        Failure,
        Success
    }
}
