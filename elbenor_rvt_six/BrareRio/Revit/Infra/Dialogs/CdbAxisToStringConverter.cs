/*
 * A WPF value converter that displays a CdbAxisReader.AxisSourceData by its Id. Null or any other
 * type shows as an empty string, and converting back passes the value through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data ;

namespace BrareRio.Revit.Infra.Dialogs
{

  /// <summary>
  /// Converts Item to String
  /// </summary>
  public class CdbAxisToStringConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null || !(value is CdbAxisReader.AxisSourceData))
        return string.Empty;

      CdbAxisReader.AxisSourceData casted = (CdbAxisReader.AxisSourceData)value;

      return CdbAxisToString(casted);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return value;
    }

    private static string CdbAxisToString(CdbAxisReader.AxisSourceData item)
    {
      // A null Id yields a null display value, not an empty string.
      return item.Id;
    }
  }
}
