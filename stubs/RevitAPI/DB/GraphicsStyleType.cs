// Stand-in for the Revit API: whether a graphics style draws projected or cut geometry.
namespace Autodesk.Revit.DB
{
    public enum GraphicsStyleType
    {
        Projection,
        Cut
    }
}
