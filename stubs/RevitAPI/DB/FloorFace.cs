// Stand-in for the Revit API: the top or bottom face of a floor.
namespace Autodesk.Revit.DB
{
    public enum FloorFace
    {
        Top,
        Bottom
    }
}
