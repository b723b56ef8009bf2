/*
 * A WPF value converter that shows a ParametrizationMode as a localized label from InfraResources.
 * Other values give an empty string, and converting back returns the value as is.
 */
using System;
using System.Globalization;
using System.Windows.Data ;

namespace BrareRio.Revit.Infra.Dialogs
{

  /// <summary>
  /// Converts Item to String
  /// </summary>
  public class ParameterizationModeToStringConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null || !(value is ParametrizationMode))
        return string.Empty;

      ParametrizationMode casted = (ParametrizationMode)value;

      return ModeToString(casted);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return value;
    }

    public static string ModeToString(ParametrizationMode item)
    {
      // The resource key is the enum name appended to SIX_PARAMETRIZATION_MODE_, for example
      // SIX_PARAMETRIZATION_MODE_DistanceOnCurve, and that enum name is also passed as GetString's
      // second argument.
      return InfraResources.Instance.Provider.GetString(string.Format("SIX_PARAMETRIZATION_MODE_{0}",item),item.ToString());
    }
  }
}
