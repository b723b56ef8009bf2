// Stand-in for the Revit API: how the action behind an event ended.
namespace Autodesk.Revit.DB.Events
{
    public enum RevitAPIEventStatus
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1
    }
}
