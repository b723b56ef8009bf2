/*
 * Starts the external license update tool from a license_update folder next to the add-in
 * assembly. The logic is in the public static runLicenseUpdateTool, so other code can start the
 * tool without running the command.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using BrareRio;
using BrareRio.Revit;
using BrareRio.DBUtils;

namespace BrareRio.Revit.Infra
{
    [Transaction(TransactionMode.ReadOnly)]
    [ExternalCommandBase.HelpResource(
        "https://docs.vendor.example/documentation/2018/en/administration/licensing/wibu_default.html#ref-wibu-default-update", "en", true)]
    [ExternalCommandBase.HelpResource(
        "https://docs.vendor.example/documentation/2018/en/administration/licensing/wibu_default.html#ref-wibu-default-update", "de")]
    [Regeneration(RegenerationOption.Manual)]
    public class LicenseUpdateCmd : NoLicCommand
    {
        private const string licUpdate = @"license_update\license_update.exe";

        protected override Result subExecute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            return runLicenseUpdateTool(ref message);
        }

        public static Result runLicenseUpdateTool(ref string message)
        {
            // Example: an assembly in folder D gives D\license_update\license_update.exe.
            string licUpdateFile = Path.GetDirectoryName(typeof(LicenseUpdateCmd).Assembly.Location);
            licUpdateFile = Path.Combine(licUpdateFile, licUpdate);
            if(!File.Exists(licUpdateFile))
            {
                // If the tool is missing, the localized error and the full path that was checked
                // are appended to message, and the command fails.
                message += InfraResources.Instance.Provider.GetString("SIX_ERROR_NO_LICENSE_UPDATE") + " " + licUpdateFile;
                return Result.Failed;
            }

            Process newProc = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.UseShellExecute = false;
            startInfo.WindowStyle = ProcessWindowStyle.Normal;
            startInfo.FileName = licUpdateFile;
            // The tool runs in its own folder and is started directly, without the shell. The
            // command does not wait for it to exit, so Succeeded means only that it was started.
            startInfo.WorkingDirectory = Path.GetDirectoryName(licUpdateFile);
            newProc.StartInfo = startInfo;
            newProc.Start();

            return Result.Succeeded;
        }
    }
}
