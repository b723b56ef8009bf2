// Stand-in for the Revit API: a 3D view, known here by its type only.
namespace Autodesk.Revit.DB
{
    public class View3D : View
    {
    }
}
