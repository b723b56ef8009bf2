using System.Globalization;
using System.Windows.Controls;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Accepts a text that is a valid variable name as it stands.
  /// </summary>
  public class VariableNameValidationRule : ValidationRule
  {
    public VariableNameValidationRule()
    {
    }

    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      var name = value as string;
      // A valid name is one that MakeValidVariableName gives back unchanged.
      var isValid = !string.IsNullOrWhiteSpace(name) && InfraExtension.MakeValidVariableName(name) == name;
      return new ValidationResult(isValid, isValid ? null : InfraResources.Instance.Provider.GetString("SIX_ERROR_INVALID_VARIABLE_NAME", "The Variable name is not valid."));
    }
  }
}
