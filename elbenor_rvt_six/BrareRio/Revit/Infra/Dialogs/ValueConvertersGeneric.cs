/*
 * Defines a serializable name and double pair for a family parameter. It also defines a WPF
 * converter that shows a ReferencedAxisId by its DisplayName, returns an empty string for anything
 * else and passes edits back unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// A named double value of a family parameter.
  /// </summary>
  [Serializable()]
  public  class FamilyParameter
  {
    public string Name;
    public double Value;
  }

  public class ReferencedAxisIdToStringConverter : IValueConverter
  {
    public ReferencedAxisIdToStringConverter()
    {
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null || !(value is ReferencedAxisId))
        return string.Empty;

      var castedValue = (ReferencedAxisId)value;

      return castedValue.DisplayName;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
     return value;
    }
  }
}
