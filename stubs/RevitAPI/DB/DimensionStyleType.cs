// Stand-in for the Revit API: the kind of dimensions a dimension type draws.
namespace Autodesk.Revit.DB
{
    public enum DimensionStyleType
    {
        Linear,
        Angular,
        Radial,
        ArcLength,
        Diameter,
        SpotElevation,
        SpotCoordinate,
        SpotSlope,
        Alignment
    }
}
