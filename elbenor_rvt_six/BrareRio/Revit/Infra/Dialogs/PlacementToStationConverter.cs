/*
 * WPF converter that turns a Placement into its station as a plain number in the document's
 * display length unit, converted from Revit internal units. The document units and the display
 * unit are each read once from the application's Revit document and cached on the converter
 * instance.
 */
using Autodesk.Revit.DB;

using brarerio.model.bridge;

using System;
using Type = System.Type;
using System.Globalization;
using System.Windows.Data;

namespace BrareRio.Revit.Infra.Dialogs
{
    public class PlacementToStationConverter : IValueConverter
    {
        private Units m_units;
        private DisplayUnitType? m_unitType;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a Placement yields an empty string, not a number.
            if (value == null || !(value is Placement))
            {
                return string.Empty;
            }

            Placement item = (Placement)value;

            return UnitUtils.ConvertFromInternalUnits(item.station, getUnitsType());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        private Units getUnits()
        {

            if (m_units == null)
            {
                // Without a Revit context, it logs and returns null and leaves m_units unset, so a
                // later call can try again.
                if (!Application.Instance.IsRevitContextSet)
                {
                    Application.Instance.logCritical("Revit Context is not set. Cannot get Units.");
                    return null;
                }

                m_units = Application.Instance.RevitDocument.GetUnits();
            }

            return m_units;
        }

        private DisplayUnitType getUnitsType()
        {
            // With no context, it returns the default unit without caching it, so a later call
            // made inside a context can still resolve the real unit.
            if (!Application.Instance.IsRevitContextSet)
            {
                Application.Instance.logCritical("Revit Context is not set. Cannot get Unit type.");
                return default(DisplayUnitType);
            }

            // Once cached, the unit is reused, so later changes to the document's length units are
            // not seen by this instance.
            if (m_unitType == null)
            {
                m_unitType = getUnits().GetFormatOptions(UnitType.UT_Length).DisplayUnits;
            }

            return m_unitType.Value;
        }
    }
}
