// Stand-in for the Revit API: when a reference point shows its planes.
namespace Autodesk.Revit.DB
{
    public enum CoordinatePlaneVisibility
    {
        Never,
        WhenSelected,
        Always,
        XY,
        YZ,
        XZ,
        Start
    }
}
