/*
 * WPF converter that turns an (int, Material) tuple into display text. Any other value gives an
 * empty string. A negative integer or a null material gives the none marker. Otherwise the result
 * is the material's name.
 */
using Autodesk.Revit.DB;

using System;
using System.Globalization;
using System.Windows.Data;

namespace BrareRio.Revit.Infra.Dialogs
{
    public class MaterialToStringConverter : IValueConverter
    {
        private const string c_none = "<None>";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || !(value is Tuple<int, Material>))
            {
                return string.Empty;
            }

            Tuple<int, Material> item = (Tuple<int, Material>)value;
            // For example, (-1, someMaterial) still shows the none marker, because the index check
            // comes first.
            if (item.Item1 < 0 || item.Item2 == null)
            {
                return c_none;
            }

            return MaterialToString(item.Item2);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        private string MaterialToString(Material item)
        {
            return item.Name;
        }
    }
}
