using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.DB;

namespace BrareRio.Revit
{
    /// <summary>
    /// Helpers shared by the commands.
    /// </summary>
    public static class Common
    {
        public static void showErrorMsg(string mainInstruction, string title, string content = "", string expandedContent = "")
        {
            BrareRio.UI.Dialogs.showErrorMsg(title, mainInstruction, content, expandedContent);
        }

        public static void showWarningMsg(string mainInstruction, string title, string content, string expandedContent = "")
        {
            BrareRio.UI.Dialogs.showWarningMsg(title, mainInstruction, content, expandedContent);
        }

        /// <summary>
        /// What the error of a Cdb call means.
        /// </summary>
        public static string getCdbErrorMessage(CdbError error)
        {
            switch (error)
            {
                case CdbError.NONE: return "No error.";
                case CdbError.NOT_OPEN: return "The database is not open.";
                case CdbError.FILE_ERROR: return "The database file cannot be read or written.";
                case CdbError.NO_KEY: return "The database holds no such record.";
                case CdbError.LOCKED: return "The record is locked by another user of the database.";
                case CdbError.BUFFER_TOO_SMALL: return "The record is longer than the buffer.";
                default: return "Unknown database error.";
            }
        }

        /// <summary>
        /// The whole days from today to the licence's expiry date; 0 for no date or one that cannot
        /// be read, negative once it has passed.
        /// </summary>
        public static int getExpirationDays(string date)
        {
            DateTime expiry;
            if (!DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out expiry))
                return 0;
            return (int)(expiry.Date - DateTime.Today).TotalDays;
        }

        /// <summary>
        /// True when the licence expires within the days given, or its date cannot be read.
        /// </summary>
        public static bool hasExpired(string date, int days)
        {
            return getExpirationDays(date) <= days;
        }
        public static void showInfoMsg(string mainInstruction, string title, string content, string expandedContent = "")
        {
            new TaskDialog(title)
            {
                MainIcon = TaskDialogIcon.TaskDialogIconInformation,
                MainInstruction = mainInstruction,
                MainContent = content,
                ExpandedContent = expandedContent
            }.Show();
        }

        /// <summary>
        /// Asks with a warning and the buttons; the button the user chose.
        /// </summary>
        public static TaskDialogResult getWarningRespond(string mainInstruction, string title, TaskDialogCommonButtons buttons, string content, string expandedContent)
        {
            return new TaskDialog(title)
            {
                MainIcon = TaskDialogIcon.TaskDialogIconWarning,
                MainInstruction = mainInstruction,
                MainContent = content,
                ExpandedContent = expandedContent,
                CommonButtons = buttons
            }.Show();
        }

        /// <summary>
        /// The symbol of the unit, as a length or angle label shows it.
        /// </summary>
        public static string GetUnitsAbbreviation(DisplayUnitType unit)
        {
            switch (unit)
            {
                case DisplayUnitType.DUT_METERS:
                    return "m";
                case DisplayUnitType.DUT_CENTIMETERS:
                    return "cm";
                case DisplayUnitType.DUT_MILLIMETERS:
                    return "mm";
                case DisplayUnitType.DUT_SQUARE_METERS:
                    return "m²";
                case DisplayUnitType.DUT_CUBIC_METERS:
                    return "m³";
                default:
                    return unit.ToString();
            }
        }

        /// <summary>
        /// The document's elements of type T.
        /// </summary>
        public static List<T> collectElements<T>(this Document doc) where T : Element
        {
            return new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<Element>().OfType<T>().ToList();
        }
    }
}
