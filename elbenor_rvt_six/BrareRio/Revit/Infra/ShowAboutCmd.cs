/*
 * Shows the version information dialog with the calling assembly's product name and, if one is
 * found, a local six.about.html page.
 */
using System.Reflection;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio;

namespace BrareRio.Revit.Infra
{
    [Transaction(TransactionMode.ReadOnly)]
    [ExternalCommandBase.HelpResource(
        "https://docs.vendor.example/documentation/2020/en/bridge_modeler/index.html", "en", true)]
    [ExternalCommandBase.HelpResource(
        "https://docs.vendor.example/documentation/2020/de/bridge_modeler/index.html", "de")]
    public class ShowAboutCmd : NoLicCommand
    {
        protected override Result subExecute(
                ExternalCommandData cmdData,
                ref string message,
                ElementSet elements
                )
        {
            var assembly = Assembly.GetCallingAssembly();
            // The null-conditional gives a null product name when the attribute is missing.
            var consumer = assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product;
            var path = FEAEnvironment.GetLocalAnalysisDllPath();
            var vhelp_path = "";
            if (!string.IsNullOrEmpty(path))
            {
                vhelp_path = System.IO.Path.Combine(path, "six.about.html");
            }
            vhelp_path = System.IO.File.Exists(vhelp_path) ? "file://" + vhelp_path : null;
            var help = new Revit.Dialogs.VersionInfoDlg(vhelp_path, consumer);
            help.ShowDialog();
            return Result.Succeeded;
        }
    }
}
