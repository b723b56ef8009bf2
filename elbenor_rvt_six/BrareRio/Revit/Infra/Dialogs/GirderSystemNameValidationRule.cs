/*
 * Validates a girder system name: it must not be blank, may hold only letters, digits and dots,
 * and must parse as a length in the active document's units.
 */
using System.Windows.Controls;

namespace BrareRio.Revit.Infra.Dialogs
{
  using System;
  using System.Linq;
  using System.Windows.Controls;

  public class GirderSystemNameValidationRule : ValidationRule
  {
    public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
    {
      var result = false;
      string val = (value as string);
      if (!string.IsNullOrEmpty(val?.Trim()))
      {
        result = val.All(c => char.IsLetterOrDigit(c) || c == '.');
      }
      if (result)
      {
        result = UnitFormatHelper.TryParse(BrareRio.Application.Instance.RevitDocument.GetUnits(), Autodesk.Revit.DB.UnitType.UT_Length, val, out double _);
      }
      return new ValidationResult(result, InfraResources.Instance.Provider.GetString("SIX_ERROR_INVALID_GIRDER_SYSTEM_ID"));
    }
  }
}
