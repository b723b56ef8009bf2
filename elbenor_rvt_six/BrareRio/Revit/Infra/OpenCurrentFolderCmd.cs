/*
 * Opens, through the shell, the folder two levels above the path that
 * Application.Instance.MainSystemPathName returns for the active document.
 */
using System;
using System.Diagnostics;
using System.IO;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio;
using BrareRio.Revit;

namespace BrareRio.Revit.Infra
{
    [Transaction(TransactionMode.ReadOnly)]
    [ExternalCommandBase.HelpResource(
        "https://docs.vendor.example/documentation/2020/en/bridge_modeler/cmdref/other/folder.html", "en", true)]
    [ExternalCommandBase.HelpResource(
        "https://docs.vendor.example/documentation/2020/de/bridge_modeler/cmdref/other/folder.html", "de")]
    class OpenCurrentFolderCmd : NoLicCommand
    {
        protected override Result subExecute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            try
            {
                string path = Application.Instance.MainSystemPathName(revit.Application.ActiveUIDocument.Document);
                // A null or empty path shows a localized error dialog and fails the command.
                if (string.IsNullOrEmpty(path))
                {
                    Common.showErrorMsg(
                        InfraResources.Instance.Provider.GetString("SIX_ERROR_CANNOT_OPEN_FOLDER"), 
                        InfraResources.Instance.Provider.GetString("SIX_APP_NAME_SHORT"),
                        InfraResources.Instance.Provider.GetString("SIX_ERROR_CANNOT_OPEN_FOLDER_DESCRIPTION"),
                        "");
                    return Result.Failed;
                }
                // Example: for a path A\B\C\file, the directory is A\B\C and its parent A\B is
                // opened.
                string folder = System.IO.Directory.GetParent(Path.GetDirectoryName(path)).FullName;
                // Process.Start with a folder path opens that folder through the shell.
                Process.Start(folder);
                return Result.Succeeded;
            }
            catch (Exception exc)
            {
                // Any exception, such as no active document or a path with no parent directory,
                // becomes the failure message.
                message = exc.Message;
                return Result.Failed;
            }
        }
    }
}
