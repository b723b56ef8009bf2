// Stand-in for the Revit API: how a text is aligned up and down.
namespace Autodesk.Revit.DB
{
    public enum VerticalTextAlignment
    {
        Top,
        Middle,
        Bottom
    }
}
