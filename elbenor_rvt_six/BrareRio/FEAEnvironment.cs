using System.IO;

namespace BrareRio
{
    public static class FEAEnvironment
    {
        /// <summary>
        /// The folder of the analysis libraries (Bond, the model and its native modules) that the
        /// add-in uses; they are installed beside the add-in's own assemblies.
        /// </summary>
        public static string GetLocalAnalysisDllPath()
        {
            return Path.GetDirectoryName(typeof(FEAEnvironment).Assembly.Location);
        }
    }
}
