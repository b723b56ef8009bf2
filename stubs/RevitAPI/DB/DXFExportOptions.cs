// Stand-in for the Revit API: the options of a DXF export.
namespace Autodesk.Revit.DB
{
    public class DXFExportOptions
    {
    }
}
