using Microsoft.Win32;

namespace BrareRio
{
    /// <summary>
    /// The add-in's settings in the user's registry, and the runtime check.
    /// </summary>
    public static class Registry
    {
        private const string c_brarerioKey = "Software\\BrareRio";

        /// <summary>
        /// True on .NET Framework 4.7 or later, which is the first to hold System.ValueTuple.
        /// </summary>
        public static bool Is47NetOrLater()
        {
            return typeof(object).Assembly.GetType("System.ValueTuple") != null;
        }

        /// <summary>
        /// True when the key holds a non-zero ExperimentalMode value.
        /// </summary>
        public static bool isExperimentalModeEnabled(string keyPath)
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyPath))
            {
                var value = key?.GetValue("ExperimentalMode");
                return value != null && value.ToString() != "0";
            }
        }

        /// <summary>
        /// The language code the user chose for the BrareRio programs; null when none was chosen.
        /// </summary>
        public static string readBrarerioLanguage()
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(c_brarerioKey))
            {
                return key?.GetValue("Language")?.ToString();
            }
        }

        /// <summary>
        /// The language the add-in reads: the one of all BrareRio programs.
        /// </summary>
        public static string readBrarerioLanguage(ResourceProvider.RevitAddin addin)
        {
            return readBrarerioLanguage();
        }

        /// <summary>
        /// The current-user key of the add-in's settings: the BrareRio programs share one key.
        /// </summary>
        public static string RegistryKeyPath(ResourceProvider.RevitAddin addin)
        {
            return c_brarerioKey;
        }
    }
}
