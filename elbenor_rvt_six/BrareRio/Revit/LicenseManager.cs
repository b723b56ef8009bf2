using AppStore;

namespace BrareRio.Revit
{
    /// <summary>
    /// The licence bought in the app store for one app id.
    /// </summary>
    public class LicenseManager
    {
        /// <summary>
        /// Success goes by three names, as the callers write it.
        /// </summary>
        public enum LicenseStatus
        {
            G_SUCCESS,
            Valid = G_SUCCESS,
            Ok = G_SUCCESS,
            G_TRIAL,
            G_OTHER_ERROR,
            // success once more, under the name SixCommandBase compares
            LICENSE_OK = G_SUCCESS
        }

        private readonly string m_id;
        private readonly string m_name;

        public LicenseManager(string id, string name, string subDir)
        {
            m_id = id;
            m_name = name;
        }

        /// <summary>
        /// Success when the app is paid for in the store; otherwise the message says why not.
        /// </summary>
        public LicenseStatus checkAppStore(ref string message)
        {
            if (EntitlementService.isEntitled(m_id))
                return LicenseStatus.G_SUCCESS;
            message = $"{m_name} is not purchased in the app store.";
            return LicenseStatus.G_OTHER_ERROR;
        }

        public string getCurrentLicenseInfo()
        {
            return EntitlementService.isEntitled(m_id)
                ? $"{m_name}: purchased in the app store."
                : $"{m_name}: not purchased in the app store.";
        }
    }
}
