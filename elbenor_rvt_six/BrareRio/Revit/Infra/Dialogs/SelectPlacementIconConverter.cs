/*
 * WPF converter that ignores its input and returns the same embedded 16x16 placement-selection
 * PNG, so every bound value shows that icon.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace BrareRio.Revit.Infra.Dialogs
{
    public class SelectPlacementIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ImageSource img = InfraResources.Instance.getEmbeddedPng("six_placement_selection_16x16.png");
            return img;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
