// Stand-in for the Revit API: how severe a failure is.
namespace Autodesk.Revit.DB
{
    public enum FailureSeverity
    {
        None,
        Warning,
        Error
    }
}
