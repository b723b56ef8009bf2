// Plain stand-in for the Qt application of the BrareRio programs: the Qt toolkit is not part of
// this build, so it only logs the application name it would start under.
namespace BrareRio.UI.Qt
{
    public static class QtInitializer
    {
        public static void initializeQtApp(string applicationName)
        {
            Application.Instance.logMessage($"Qt application: {applicationName}");
        }
    }
}
