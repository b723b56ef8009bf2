// Stand-in for the Revit API: what a duplicate type names handler is told.
namespace Autodesk.Revit.DB
{
    public class DuplicateTypeNamesHandlerArgs
    {
    }
}
