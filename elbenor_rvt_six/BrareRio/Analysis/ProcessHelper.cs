using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using Autodesk.Revit.DB;
using System.Reflection;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Finds executables in an ordered list of core folders and builds or starts processes for
    /// them.
    /// </summary>
    public class ProcessHelper
    {
        public ProcessHelper(string executablePath)
        {
            m_corePaths.Add(executablePath);
        }

        public ProcessHelper(IEnumerable<string> executablePath)
        {
            m_corePaths = new List<string>(executablePath);
        }


        /// <summary>
        /// Create a process instance from a given Brarerio executable
        /// </summary>
        /// <param name="exeName">Name of the executable to start</param>
        /// <param name="filePath">full file path to pass on command line if string is null or emty no file will be passed</param>
        /// <param name="arguments">string with additional arguments for calling startup process (starts with '-')</param>
        public Process createProcess(string exeName, string filePath, string arguments)
        {
            if (string.IsNullOrEmpty(exeName))
            {
                throw new ArgumentException();
            }

            // findCoreExe returns an empty string when no folder holds the file, so File.Exists
            // fails and null is returned instead of throwing.
            var path = findCoreExe(exeName);
            if (!File.Exists(path)) return null;

            var startInfo = new ProcessStartInfo();
            // The working directory is the folder of the assembly that called this method, not the
            // folder holding the executable.
            startInfo.WorkingDirectory = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
            // Paths are wrapped in double quotes so spaces in them stay one command-line argument.
            startInfo.FileName = maskText(path);
            // Arguments are only set when a file path is given; without one, the extra arguments
            // are dropped as well.
            if (!string.IsNullOrWhiteSpace(filePath))
                startInfo.Arguments = maskText(filePath) + arguments;

            var process = new Process();
            process.StartInfo = startInfo;

            return process;
        }

        /// <summary>
        /// Create a process instance from a given Brarerio executable
        /// </summary>
        /// <param name="exeName">Name of the executable to start</param>
        /// <param name="filePath">full file path to pass on command line if string is null or emty no file will be passed</param>
        public Process createProcess(string exeName, string filePath)
        {
            return createProcess(exeName, filePath, string.Empty);
        }

        public Process createProcess(string exeName)
        {
            return createProcess(exeName, null, string.Empty);
        }

        /// <summary>
        /// starts ssd.exe with a project
        /// </summary>
        /// <param name="projectPath">folder-path with extension of the project</param>
        /// <param name="otherArguments">other arguments</param>
        public Process startSSD(string projectPath, string otherArguments)
        {
            if (string.IsNullOrEmpty(projectPath))
            {
                throw new ArgumentException();
            }

            bool conversion = false;
            // A project file with the "brarerio" extension is preferred; if it is missing, the
            // older "cdb" file is passed with -convert so ssd.exe converts it.
            string projPath = Path.ChangeExtension(projectPath, "brarerio");
            if (!File.Exists(projPath))
            {
                projPath = Path.ChangeExtension(projectPath, "cdb");
                conversion = true;
            }
            string exeName = "ssd.exe";
            Process process = createProcess(exeName, null, string.Empty);

            if (process == null)
                return null;

            // Any other arguments are appended directly after the quoted path, so they need their
            // own leading space, for example " -x".
            if (!conversion)
                process.StartInfo.Arguments = maskText(projPath) + otherArguments;
            else
            {
                var tmp = " -convert:" + maskText(projPath);
                process.StartInfo.Arguments = tmp +
                    otherArguments;
            }

            // The process is started here, unlike createProcess, which only prepares it.
            process.Start();
            return process;
        }

        /// <summary>
        /// starts ssd.exe with a project
        /// </summary>
        /// <param name="projectPath">folder-path with extension of the project</param>
        public Process startSSD(string projectPath)
        {
            return startSSD(projectPath, string.Empty);
        }

        /// <summary>
        /// send a message to the process
        /// </summary>
        /// <param name="p">process of brarerio for example ssd.exe</param>
        /// <param name="msg">user message what kind of command should be executed -> access it in the BrareRio-Application OnMessage</param>
        /// <param name="wparam">userdefined parameter defines a specific situation of the command (only unsigned long)</param>
        /// <param name="lparam">userdefined parameter defines a specific situation of the command (only int)</param>
        public static unsafe bool postMessage(Process p, UInt32 msg, UInt64 wparam, int lparam)
        {
            if (p == null)
                throw new ArgumentNullException();

            bool result = false;
            var MainWindowHandle = p.MainWindowHandle;
            // MainWindowHandle is zero if the process has no main window yet, so posting can fail
            // right after start; true only when the native call returns 1.
            result = (Module1.PostMessageW((HWND__*)MainWindowHandle.ToPointer(), msg, wparam, lparam) == 1);

            return result;
        }

        /// <summary>
        /// Enumerates all known message ids
        /// </summary>
        public enum Messages : uint
        {
            kSOF_MESSAGE_REINIT_FOOTING = 11028
        }

        public enum MessgeParams : ulong
        {
            kSOF_MESSAGE_REINIT_FOOTING_GENERATE_REINFORCEMENT = 0x01
        }

        private string findCoreExe(string strExe)
        {
            // Folders are searched in the order given, and the first match wins.
            foreach (var path in m_corePaths)
            {
                var tmp = Path.Combine(path, strExe);
                if (File.Exists(tmp))
                {
                    return tmp;
                }
            }
            return "";
        }

        private static string maskText(string str)
        {
            string lhs = "\"";
            string rhs = lhs;
            return lhs + str + rhs;
        }

        private Document m_doc;
        private List<string> m_corePaths = new List<string>();

    }
}
