/*
 * Read-only Revit command that opens help for the active command through
 * ExternalCommandBase.showHelpForActiveCommand. Its two HelpResource attributes give an English
 * page, marked true, and a German one.
 */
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
    public class CmdHelp : NoLicCommand
    {
        protected override Result subExecute(
                ExternalCommandData cmdData,
                ref string message,
                ElementSet elements
                )
        {
            // get the pages online documentation
            ExternalCommandBase.showHelpForActiveCommand();
            // Returns Succeeded once the help call returns.
            return Result.Succeeded;
        }
    }
}
