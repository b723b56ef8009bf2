using Autodesk.Revit.DB;

namespace BrareRio.Revit
{
    /// <summary>
    /// Writes and reads values in internal units as text in the display units of a document.
    /// </summary>
    public static class UnitFormatHelper
    {
        public static string Format(Units units, UnitType unitType, double value, bool maxAccuracy, bool forEditing = false)
        {
            return UnitFormatUtils.Format(units, unitType, value, maxAccuracy, forEditing);
        }

        public static bool TryParse(Units units, UnitType unitType, string stringToParse, out double value)
        {
            return UnitFormatUtils.TryParse(units, unitType, stringToParse, out value);
        }
    }
}
