// Stand-in for the Revit API: the display units values are converted from and to.
namespace Autodesk.Revit.DB
{
    public enum DisplayUnitType
    {
        DUT_METERS,
        DUT_CENTIMETERS,
        DUT_MILLIMETERS,
        DUT_SQUARE_METERS,
        DUT_CUBIC_METERS
    }
}
