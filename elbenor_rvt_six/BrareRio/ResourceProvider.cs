using System.Globalization;
using System.Reflection;
using System.Resources;

namespace BrareRio
{
    /// <summary>
    /// Reads the localised strings of one resource set in the culture the add-in runs in.
    /// </summary>
    public class ResourceProvider
    {
        /// <summary>
        /// The add-ins that share these libraries.
        /// </summary>
        public enum RevitAddin
        {
            createTool,
            Structural,
            generic,
            Unknown,
            Other,
            IA,
            Infra,
            SIX,
            Revit,
            Rebar,
            Brarerio,
            OpenBrarerio,
            ZenvaNor,
            BrareRio_RebarInterpolation
        }

        private readonly ResourceManager m_resourceManager;
        private readonly CultureInfo m_culture;

        private ResourceProvider(ResourceManager resourceManager, CultureInfo culture)
        {
            m_resourceManager = resourceManager;
            m_culture = culture;
        }

        /// <summary>
        /// The strings in the language the user chose for the BrareRio programs, else in the UI
        /// culture.
        /// </summary>
        public static ResourceProvider create(string baseName, Assembly assembly, RevitAddin addin = RevitAddin.Unknown)
        {
            return new ResourceProvider(new ResourceManager(baseName, assembly), getOverrideCulture(addin) ?? ResourceHelper.getCurrentCulture());
        }

        public CultureInfo getCultureInfo()
        {
            return m_culture;
        }

        /// <summary>
        /// The culture of the language the user chose for the BrareRio programs; null when the
        /// programs follow Revit's language.
        /// </summary>
        public static CultureInfo getOverrideCulture(RevitAddin addin)
        {
            switch (Registry.readBrarerioLanguage())
            {
                case "0": return CultureInfo.GetCultureInfo("de");
                case "1": return CultureInfo.GetCultureInfo("en");
                case "2": return CultureInfo.GetCultureInfo("fr");
                default: return null;
            }
        }

        public string GetString(string key)
        {
            return m_resourceManager.GetString(key, m_culture);
        }

        /// <summary>
        /// The default is given for a key the resources do not hold.
        /// </summary>
        public string GetString(string key, string defaultValue)
        {
            return GetString(key) ?? defaultValue;
        }
    }
}
