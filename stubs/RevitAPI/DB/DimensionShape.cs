// Stand-in for the Revit API: the shape of a dimension.
namespace Autodesk.Revit.DB
{
    public enum DimensionShape
    {
        Linear,
        Angular,
        Radial,
        Diameter,
        ArcLength,
        SpotElevation,
        SpotCoordinate,
        SpotSlope
    }
}
