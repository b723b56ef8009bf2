// Stand-in for the Revit API: the role of an adaptive point of a family.
namespace Autodesk.Revit.DB
{
    public enum AdaptivePointType
    {
        PlacementPoint,
        ShapeHandlePoint,
        ReferencePoint
    }
}
