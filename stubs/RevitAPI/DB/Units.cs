// Stand-in for the Revit API: the units a document displays its values in: metres for lengths,
// millimetres for reinforcement, degrees for angles, percent for slopes.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class Units
    {
        private readonly Dictionary<UnitType, FormatOptions> m_options = new Dictionary<UnitType, FormatOptions>();

        public FormatOptions GetFormatOptions(UnitType unitType)
        {
            if (!m_options.TryGetValue(unitType, out var options))
                m_options[unitType] = options = new FormatOptions(defaultUnits(unitType));
            return options;
        }

        public DisplayUnitType GetDisplayUnits(UnitType unitType) => GetFormatOptions(unitType).DisplayUnits;

        private static DisplayUnitType defaultUnits(UnitType unitType)
        {
            switch (unitType)
            {
                case UnitType.UT_Length: return DisplayUnitType.DUT_METERS;
                case UnitType.UT_Reinforcement_Length: return DisplayUnitType.DUT_MILLIMETERS;
                case UnitType.UT_Angle: return DisplayUnitType.DUT_DECIMAL_DEGREES;
                case UnitType.UT_Slope: return DisplayUnitType.DUT_PERCENTAGE;
                default: return DisplayUnitType.DUT_GENERAL;
            }
        }
    }
}
