// Stand-in for the Revit API: the options of a schedule's text export.
namespace Autodesk.Revit.DB
{
    public class ViewScheduleExportOptions
    {
    }
}
