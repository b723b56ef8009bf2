// Stand-in for the Revit API: values in internal units (feet) written and read in the display
// units of a document.
using System.Globalization;

namespace Autodesk.Revit.DB
{
    public static class UnitFormatUtils
    {
        public static string Format(Units units, UnitType unitType, double value, bool maxAccuracy, bool forEditing)
        {
            var display = UnitUtils.ConvertFromInternalUnits(value, units.GetDisplayUnits(unitType));
            return display.ToString(maxAccuracy ? "0.#########" : "0.000", CultureInfo.CurrentCulture);
        }

        public static bool TryParse(Units units, UnitType unitType, string stringToParse, out double value)
        {
            if (!double.TryParse(stringToParse, NumberStyles.Float, CultureInfo.CurrentCulture, out var display))
            {
                value = 0;
                return false;
            }
            value = UnitUtils.ConvertToInternalUnits(display, units.GetDisplayUnits(unitType));
            return true;
        }
    }
}
