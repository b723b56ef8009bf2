using System.Resources;

namespace BrareRio.Utils
{
    /// <summary>
    /// The strings of the utility library, read from its embedded resources.
    /// </summary>
    public class PureMgdUtilsResourceMgr
    {
        private static PureMgdUtilsResourceMgr s_instance;

        private readonly ResourceManager m_provider =
            new ResourceManager(typeof(PureMgdUtilsResourceMgr).FullName, typeof(PureMgdUtilsResourceMgr).Assembly);

        public static PureMgdUtilsResourceMgr instance()
        {
            return s_instance ?? (s_instance = new PureMgdUtilsResourceMgr());
        }

        public ResourceManager getProvider()
        {
            return m_provider;
        }
    }
}
