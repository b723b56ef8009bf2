using System;
using System.IO;
using System.Linq;

namespace BrareRio.Revit.Infra
{
    public static class DllInitializer
    {
        /// <summary>
        /// Puts the analysis library folder on the process's search path, so that the native
        /// modules are found when they are first called.
        /// </summary>
        public static void InitSofDll()
        {
            var dllPath = FEAEnvironment.GetLocalAnalysisDllPath();
            var path = Environment.GetEnvironmentVariable("PATH") ?? "";
            if (!path.Split(Path.PathSeparator).Contains(dllPath))
                Environment.SetEnvironmentVariable("PATH", dllPath + Path.PathSeparator + path);
        }
    }
}
