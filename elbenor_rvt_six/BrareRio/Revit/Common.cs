using System;
using System.Globalization;
using BrareRio.DB;

namespace BrareRio.Revit
{
    /// <summary>
    /// Helpers shared by the commands.
    /// </summary>
    public static class Common
    {
        public static void showErrorMsg(string mainInstruction, string title, string content, string expandedContent = "")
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
    }
}
