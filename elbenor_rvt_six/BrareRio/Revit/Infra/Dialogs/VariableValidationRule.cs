using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Accepts a text that is a value in one of the unit types a variable can have (length, angle,
    /// slope or plain number), in the model's units; null or non-string input is rejected.
    /// </summary>
    public class VariableValidationRule : UnitFormatValidationRule
    {
        private static readonly UnitType[] s_variableUnitTypes = { UnitType.UT_Length, UnitType.UT_Angle, UnitType.UT_Slope, UnitType.UT_Number };

        public VariableValidationRule(Units units)
            : base(units)
        {
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string text = value as string;
            double parsed;
            bool valid = text != null && s_variableUnitTypes.Any(type => UnitFormatHelper.TryParse(m_units, type, text, out parsed));
            return new ValidationResult(valid, InfraResources.Instance.Provider.GetString("SIX_ERROR_NO_VALID_INPUT"));
        }
    }
}
