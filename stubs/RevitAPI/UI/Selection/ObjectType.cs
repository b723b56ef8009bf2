// Stand-in for the Revit API: what kind of object a pick asks for.
namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType
    {
        Nothing,
        Element,
        PointOnElement,
        Edge,
        Face
    }
}
