// Stand-in for the Revit API: how a length is rounded.
namespace Autodesk.Revit.DB
{
    public enum RoundingMethod
    {
        Nearest,
        Up,
        Down
    }
}
