using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Shows a variable value in the unit type of the variable selected in the variables dialog
    /// (the data of the control handed as the converter parameter); length when there is none.
    /// </summary>
    public class VariableToUnitFormatConverter : IValueConverter
    {
        private readonly Units m_units;

        public VariableToUnitFormatConverter(Units units)
        {
            m_units = units;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is double))
                return string.Empty;
            return UnitFormatHelper.Format(m_units, getUnitType(parameter), (double)value, true, true);
        }

        /// <summary>
        /// Text that does not parse is returned unchanged for the validation rule.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string))
                return value;
            double res;
            return UnitFormatHelper.TryParse(m_units, getUnitType(parameter), (string)value, out res) ? (object)res : value;
        }

        private static UnitType getUnitType(object parameter)
        {
            var data = (parameter as FrameworkElement)?.DataContext as IxVariablesData;
            return data != null ? data.SelectedUnit : UnitType.UT_Length;
        }
    }
}
