// Stand-in for the Revit API: the surface a face lies on.
namespace Autodesk.Revit.DB
{
    public abstract class Surface
    {
    }
}
