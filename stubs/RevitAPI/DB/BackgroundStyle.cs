// Stand-in for the Revit API: how the background of a 3D view is drawn.
namespace Autodesk.Revit.DB
{
    public enum BackgroundStyle
    {
        None,
        Gradient,
        Image,
        Sky
    }
}
