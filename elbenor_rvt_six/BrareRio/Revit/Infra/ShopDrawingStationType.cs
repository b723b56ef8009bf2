/*
 * Station kinds for shop drawings; PointStation is an alias of Grid, and both are zero.
 */
namespace BrareRio.Revit.Infra
{
    public enum ShopDrawingStationType
    {
        Grid,
        SectionView,
        Elevations,
        Station,
        PointStation = Grid
    }
}
