/*
 * WPF converter that inverts Visibility: Visible becomes Collapsed, and both Collapsed and Hidden
 * become Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BrareRio.Revit.Infra.Dialogs
{
    public class InverseVisibilityConverter : IValueConverter
    {
        private const string c_labelSource = "SIX_COMPONENT_PLACEMENT_START";

        /// <summary>
        /// Returns the constant resource key; derived classes can override it to supply a different
        /// key.
        /// </summary>
        protected virtual string getLabelKey()
        {
            return c_labelSource;
        }

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Any value that is not a Visibility, including null, yields Collapsed.
            if (!(value is Visibility v)) return System.Windows.Visibility.Collapsed;
            switch (v)
            {
                case System.Windows.Visibility.Collapsed:
                    return System.Windows.Visibility.Visible;
                // Hidden also maps to Visible, so converting twice turns Hidden into Collapsed
                // rather than restoring it.
                case System.Windows.Visibility.Hidden:
                    return System.Windows.Visibility.Visible;
                case System.Windows.Visibility.Visible:
                    return System.Windows.Visibility.Collapsed;

                default:
                    return System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Hands the target value back unchanged, without inverting it, for two-way bindings.
        /// </summary>
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
