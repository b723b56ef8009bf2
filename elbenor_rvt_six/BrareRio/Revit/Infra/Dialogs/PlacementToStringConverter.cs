/*
 * WPF converter that shows a Placement as one line of text: "id : s= station | type name". The
 * station is formatted in the document's length units, and the type is given by its declared name.
 * The units are read from the Revit document on first use and cached.
 */
using Autodesk.Revit.DB;

using brarerio.model.bridge;

using System;
using Type = System.Type;
using System.Globalization;
using System.Windows.Data;

namespace BrareRio.Revit.Infra.Dialogs
{
    public class PlacementToStringConverter : IValueConverter
    {
        private Units m_units;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a Placement gives an empty string.
            if (value == null || !(value is Placement))
            {
                return string.Empty;
            }

            Placement item = (Placement)value;

            return PlacementToString(item);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        private string PlacementToString(Placement item)
        {
            string statiion = UnitFormatHelper.Format(getUnits(), UnitType.UT_Length, item.station, true, true);
            return $"{item.id} : s= {statiion} | {EnumNames.declaredName(item.type)}";
        }

        private Units getUnits()
        {
            // No Revit context check is made here, so the application's Revit document must be
            // available on first conversion.
            if (m_units == null)
            {
                m_units = Application.Instance.RevitDocument.GetUnits();
            }

            return m_units;
        }
    }
}
