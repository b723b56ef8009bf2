// Stand-in for the Revit API: how a text is aligned across.
namespace Autodesk.Revit.DB
{
    public enum HorizontalTextAlignment
    {
        Left,
        Center,
        Right
    }
}
