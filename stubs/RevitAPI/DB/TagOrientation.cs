// Stand-in for the Revit API: how a tag is turned.
namespace Autodesk.Revit.DB
{
    public enum TagOrientation
    {
        Horizontal,
        Vertical
    }
}
