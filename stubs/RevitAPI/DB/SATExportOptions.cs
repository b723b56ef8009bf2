// Stand-in for the Revit API: the options of a SAT export.
namespace Autodesk.Revit.DB
{
    public class SATExportOptions
    {
    }
}
