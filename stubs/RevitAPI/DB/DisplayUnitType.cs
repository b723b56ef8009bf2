// Stand-in for the Revit API: the display units values are converted from and to. The add-in also
// names units by raw numbers (28, 135, 160, 182, 189 and above) that none of these values takes.
namespace Autodesk.Revit.DB
{
    public enum DisplayUnitType
    {
        DUT_METERS,
        DUT_CENTIMETERS,
        DUT_MILLIMETERS,
        DUT_SQUARE_METERS,
        DUT_CUBIC_METERS,
        DUT_UNDEFINED,
        DUT_GENERAL,
        DUT_PERCENTAGE,
        DUT_DECIMAL_FEET,
        DUT_FEET_FRACTIONAL_INCHES,
        DUT_DECIMAL_INCHES,
        DUT_FRACTIONAL_INCHES,
        DUT_METERS_CENTIMETERS,
        DUT_SQUARE_CENTIMETERS,
        DUT_SQUARE_MILLIMETERS,
        DUT_SQUARE_FEET,
        DUT_SQUARE_INCHES,
        DUT_ACRES,
        DUT_HECTARES,
        DUT_CUBIC_CENTIMETERS,
        DUT_CUBIC_MILLIMETERS,
        DUT_CUBIC_FEET,
        DUT_CUBIC_INCHES,
        DUT_CUBIC_YARDS,
        DUT_LITERS,
        DUT_GALLONS_US,
        DUT_RADIANS,
        DUT_DECIMAL_DEGREES,
        DUT_DEGREES_AND_MINUTES = 30,
        DUT_GRADS,
        UNDEFINED = DUT_UNDEFINED
    }
}
