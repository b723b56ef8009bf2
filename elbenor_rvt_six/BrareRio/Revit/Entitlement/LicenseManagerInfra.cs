using System.IO;
using System.Reflection;
using Autodesk.Revit.UI;
using BrareRio.Revit.Infra;

using Application = BrareRio.Application;
using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace BrareRio.Revit.Entitlement
{
    /// <summary>
    /// Created only through Create. Checks the BrareRio licence first, then falls back to the app
    /// store.
    /// </summary>
    internal class LicenseManagerInfra
    {
        [System.Security.SecurityCritical]
        private const string c_SIX = "SIX";
        [System.Security.SecurityCritical]
        private const string c_brarerio_trial = "trial_six_2019.WibuCmRaU";
        /// <summary>
        /// Full path of trial file
        /// </summary>
        private string m_trialPath; 

        /// <summary>
        /// SofLanguage to manage licenses 0: English, 1: German
        /// </summary>
        private int m_sofLanguage = 1;
        private const string m_id = "<APP_STORE_APP_ID>"; 
        private const string m_id_other = "<APP_STORE_OTHER_APP_ID>";
        private const string m_name = "brarerio-bridge-modeler64-bit_windows64";
        private const string m_subDir = @"\BrareRio Bridge Modeler 2020";

        /// <summary>
        /// Optional UiApplication data
        /// </summary>
        private UIApplication m_revitApp;
        private UIApplication RevitApp
        {
            get
            {
                // Without an application passed to Create, the shared instance's UI application is
                // used each time this is read.
                return m_revitApp ?? Application.Instance.RevitUIApplication;
            }
        }
        /// <summary>
        /// constructor at current cs assembly to get trial file path
        /// </summary>
        private LicenseManagerInfra()
        {
            var assembly = this.GetType().Assembly;
            var m_path = Path.GetDirectoryName(assembly.Location);
            m_trialPath = Path.Combine(m_path, c_brarerio_trial);
            // If parsing fails, TryParse writes 0 to the language, and the next line then checks
            // the result.
            int.TryParse(Registry.readBrarerioLanguage(), out m_sofLanguage);
            // Any language that is neither DE nor EN falls back to DE.
            if(m_sofLanguage != (int)BrareRio.Authentification.LicenseMode.BrareRioDE && m_sofLanguage != (int)BrareRio.Authentification.LicenseMode.BrareRioEN ){ m_sofLanguage = (int)BrareRio.Authentification.LicenseMode.BrareRioDE; }

        }
        public static LicenseManagerInfra Create(UIApplication revitApp = null)
        {
            var result = new LicenseManagerInfra();
            result.m_revitApp = revitApp;
            return result;
        }
        /// <summary>
        /// Check license via BrareRio and AppStore(deprecated)
        /// </summary>
        /// <param name="message">message if error happens</param>
        /// <returns>return success if any validator success at first time</returns>
        [System.Security.SecurityCritical]
        public LicenseManager.LicenseStatus checkLicense(ref string message, ref string date, bool retry = false)
        {
            LicenseManager.LicenseStatus result = LicenseManager.LicenseStatus.G_OTHER_ERROR;
            var sofLic = LicenseManagerBrareRio.Instance;
            // retry asks for a full login; otherwise tryLogin is used.
            var sofStatus = retry? sofLic.login(c_SIX, ref message, m_sofLanguage) : sofLic.tryLogin(c_SIX, ref message, m_sofLanguage);
            // The expiration date is read even when the login fails.
            date = sofLic.tryGetExpirationDate();
            if (sofStatus == LicenseManagerBrareRio.LicenseStatus.G_SUCCESS)
            {
                return LicenseManager.LicenseStatus.G_SUCCESS;
            }
            // Only the debug text is logged here; the user message is returned through message.
            if (!string.IsNullOrEmpty(sofLic.DebugMessage))
            {
                Application.Instance.logMessage(sofLic.DebugMessage);
            }
            string trialMessage = string.Empty;
            var revitlic = new LicenseManager(m_id, m_name, m_subDir);
            result = revitlic.checkAppStore(ref trialMessage);
            // Trial counts as a result, so the second app id is tried only when the first gives
            // neither success nor trial.
            if (result != LicenseManager.LicenseStatus.G_SUCCESS && result != LicenseManager.LicenseStatus.G_TRIAL)
            {// try the others appid
                revitlic = new LicenseManager(m_id_other, m_name, m_subDir);
                result = revitlic.checkAppStore(ref trialMessage);
            }
            // On a full app-store licence the BrareRio access taken by the login is released. A
            // trial keeps it.
            if (result == LicenseManager.LicenseStatus.G_SUCCESS)
            {// on valid license, release brarerio trial request
                sofLic.freeAccess();
            }
            if (result != LicenseManager.LicenseStatus.G_SUCCESS)
            {
                trialMessage = InfraResources.Instance.Provider.GetString("SIX_APP_NAME_LONG") + ":\n" + trialMessage;
                // On any result but success, the app-store text is added to the BrareRio message.
                message = message + "\n" + trialMessage;
            }
            return result;
        }

        public string getCurrentLicenseInfo()
        {
            var revitlic = new LicenseManager(m_id, m_name, m_subDir);
            return revitlic.getCurrentLicenseInfo();
        }
        public void logOut()
        {
            LicenseManagerBrareRio.logout();
        }
    }
}
