/*
 * Read-only command that opens the add-in's log file, found at Application.Instance.LogFilePath,
 * with the program associated with its file type.
 */
using System.Diagnostics;
using System.IO;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio;

namespace BrareRio.Revit.Infra
{
    [Transaction(TransactionMode.ReadOnly)]
    [ExternalCommandBase.HelpResource(
        "https://docs.vendor.example/documentation/2020/en/bridge_modeler/cmdref/other/other.html", "en", true)]
    [ExternalCommandBase.HelpResource(
        "https://docs.vendor.example/documentation/2020/de/bridge_modeler/cmdref/other/other.html", "de")]
    public class CmdLogFile : NoLicCommand
    {
        public CmdLogFile() : base() { }

        protected override Result subExecute(
            ExternalCommandData cmdData,
            ref string message,
            ElementSet elements
            )
        {
            string logfile = Application.Instance.LogFilePath;
            // If the file is missing, an error dialog naming the path is shown and the command
            // fails without starting a process.
            if (!System.IO.File.Exists(logfile))
            {
                Common.showErrorMsg("File not found", "Log file",
                    string.Format("The Log File \"{0}\" was not found.", logfile), "");
                return Result.Failed;
            }
            // Process.Start with a file path opens the file through the shell's file association.
            System.Diagnostics.Process.Start(logfile);
            return Result.Succeeded;
        }
    }
}
