/*
 * WPF value converters turn model values into display text and back: lengths through
 * UnitFormatHelper with given Revit Units, enums through InfraExtension labels, and plain numbers
 * with the active document's units. They differ on unparseable input going back: the length
 * converter returns the text, the enum converter the original string, and the number converter
 * 0.0.
 */
using System;
using System.Globalization;
using System.Windows.Data ;

namespace BrareRio.Revit.Infra.Dialogs
{

  public class ValuetoLengthConverter : IValueConverter
  {
    protected Autodesk.Revit.DB.Units m_units;

    public ValuetoLengthConverter(Autodesk.Revit.DB.Units units)
    {
      m_units = units;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null || !(value is double))
        return string.Empty;

      double rawValue = (double)value;

      return ValueToLengthFormat(rawValue, m_units);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null || !(value is string))
        return string.Empty;

      string stringValue = (string)value;
      var res = LengthFormatToValue(stringValue, m_units);
      if (!res.HasValue)
        return value; // we pass it on to the validation rule

      return res.Value;
    }

    #region Static members

    /// <summary>
    /// Formats the value as UT_Length with both trailing flags set true, and LengthFormatToValue is
    /// the matching parser.
    /// </summary>
    public static string ValueToLengthFormat(double value, Autodesk.Revit.DB.Units units)
    {
      return BrareRio.Revit.UnitFormatHelper.Format(units, Autodesk.Revit.DB.UnitType.UT_Length, value, true, true);
    }

    /// <summary>
    /// Returns null instead of a number when the text is not a valid length in these units, which
    /// lets ConvertBack tell a failure apart from a parsed zero.
    /// </summary>
    public static double? LengthFormatToValue(string value, Autodesk.Revit.DB.Units units)
    {
      double val;
      if (BrareRio.Revit.UnitFormatHelper.TryParse(units, Autodesk.Revit.DB.UnitType.UT_Length, value, out val))
        return val;
      return null;
    }
    #endregion
  }

  /// <summary>
  /// Converts the Enum Values to Strings from Label Store and back to Enum
  /// </summary>
  /// <typeparam name="T">The enum type</typeparam>
  public class EnumToStringConverter<T> : IValueConverter where T : struct
  {
    /// <summary>
    /// (Label) Value to String
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null || !(value is T))
        return string.Empty;

      string val = EnumNames.declaredName((Enum)value);

      // The label key is the enum type name plus the value's own (first declared) name, for
      // example "ParameterVariation_Constant". When no label exists, that name is shown.
      return InfraExtension.GetEnumLabel(typeof(T).Name + "_" + val) ?? val;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null || !(value is string))
        return value;

      string stringValue = (string)value;

      T res;
      // Enum names are tried first, and Enum.TryParse also accepts numeric strings, so text such
      // as 1 maps to the value 1.
      if (Enum.TryParse<T>(stringValue, out res))
        return res;

      // The text is looked up as a display label only when it is not a name, and if that also
      // fails the original string is returned.
      var val2 = InfraExtension.GetEnumFromLabel<T>(stringValue);
      
      return (val2) ?? value;
    }
  }

  public class DoubleToStringConverter : IValueConverter
  {
    private Autodesk.Revit.DB.Units m_units;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null || !(value is double))
        return string.Empty;

      double rawValue = (double)value;

      return UnitFormatHelper.Format(getUnits(), Autodesk.Revit.DB.UnitType.UT_Number, rawValue, true, true);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Null, non-string and unparseable input all become 0.0, so a bad entry is stored as zero
      // instead of reaching a validation rule.
      if (value == null || !(value is string))
        return 0.0;

      string stringValue = (string)value;

      double newValue;
      if (!UnitFormatHelper.TryParse(getUnits(), Autodesk.Revit.DB.UnitType.UT_Number, stringValue, out newValue))
        return 0.0;

      return newValue;
    }

    /// <summary>
    /// Fetches the Units from the current Revit document on first use and caches them, so later
    /// conversions with this instance keep those units.
    /// </summary>
    protected Autodesk.Revit.DB.Units getUnits()
    {
      if (m_units == null)
        m_units = BrareRio.Application.Instance.RevitDocument.GetUnits();
      return m_units;
    }
  }

}
