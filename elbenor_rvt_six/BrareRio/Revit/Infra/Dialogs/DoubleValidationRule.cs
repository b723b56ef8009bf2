using System.Globalization;
using System.Windows.Controls ;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Overrides the ValidationRule class and WPF validation rules 
  /// for checking if the entered value is a valid string for 
  /// double uncorrelated to units
  /// </summary>
  public class DoubleValidationRule : ValidationRule
  {
    #region ctor

    /// <summary>
    /// The class constractor
    /// </summary>
    public DoubleValidationRule()
    {
    }
    #endregion

    /// <summary>
    /// Empty text fails. Parsing uses the current thread culture, not cultureInfo and not the model
    /// units.
    /// </summary>
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      bool valid = false;
      string stringValue = value as string;
      if (!string.IsNullOrEmpty(stringValue))
      {
        double parsedValue = 0.0;
        if (double.TryParse(stringValue, out parsedValue))
          valid = true;
      }

      return new ValidationResult(valid, InfraResources.Instance.Provider.GetString("SIX_ERROR_NO_VALID_INPUT"));
    }
  }


}
