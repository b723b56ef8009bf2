// Stand-in for the Revit API: a temporary mode of a view.
namespace Autodesk.Revit.DB
{
    public enum TemporaryViewMode
    {
        TemporaryHideIsolate
    }
}
