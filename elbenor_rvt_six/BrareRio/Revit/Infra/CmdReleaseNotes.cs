/*
 * Read-only command whose body matches CmdHelp: it calls showHelpForActiveCommand and returns
 * Succeeded. It differs only in its HelpResource attributes, which point to release notes pages in
 * English (marked true) and German.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio;

namespace BrareRio.Revit.Infra
{
    [Transaction(TransactionMode.ReadOnly)]
    [ExternalCommandBase.HelpResource(
        "https://docs.vendor.example/documentation/2020/en/bridge_modeler/release_notes.html", "en", true)]
    [ExternalCommandBase.HelpResource(
        "https://docs.vendor.example/documentation/2020/de/bridge_modeler/release_notes.html", "de")]
    public class CmdReleaseNotes : NoLicCommand
    {
        protected override Result subExecute(
            ExternalCommandData cmdData,
            ref string message,
            ElementSet elements
            )
        {
            // get the pages online documentation
            ExternalCommandBase.showHelpForActiveCommand();
            return Result.Succeeded;
        }
    }
}
