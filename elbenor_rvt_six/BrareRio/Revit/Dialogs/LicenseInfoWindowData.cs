using System;
using Autodesk.Revit.UI;

namespace BrareRio.Revit.Dialogs
{
    /// <summary>
    /// What a command hands the licence window: the app, the licence's message, status and expiry
    /// date, and the calls behind its buttons.
    /// </summary>
    public class LicenseInfoWindowData
    {
        /// <summary>
        /// Starts the licence update; message tells why it failed.
        /// </summary>
        public delegate Result UpdateAction(ref string message);

        /// <summary>
        /// Checks the licence again, handing back its message and expiry date.
        /// </summary>
        public delegate LicenseManager.LicenseStatus LicenseAction(ref string message, ref string date, UIApplication revitApp);

        public string appName;
        public string text;
        public string date;
        public Action logOut;
        public UpdateAction callLicenseUpdate;
        public LicenseAction checkLicense;
        public LicenseManager.LicenseStatus licStatus;
    }
}
