// Stand-in for the Revit API: where a schedule field takes its values from.
namespace Autodesk.Revit.DB
{
    public enum ScheduleFieldType
    {
        Instance,
        ElementType,
        Count,
        Formula
    }
}
