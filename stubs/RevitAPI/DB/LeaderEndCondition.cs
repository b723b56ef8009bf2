// Stand-in for the Revit API: whether a tag's leader end is attached to its element.
namespace Autodesk.Revit.DB
{
    public enum LeaderEndCondition
    {
        Attached,
        Free
    }
}
