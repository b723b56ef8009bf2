/*
 * Exports the active document's active view to SAT through Common.exportActiveViewSAT and returns
 * Succeeded once that call returns. ReadOnly mode keeps the command from changing the model.
 */
using BrareRio.Utils;
using static BrareRio.Application;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;


using BrareRio.Revit;


namespace BrareRio.Revit.Infra
{
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.ReadOnly)]
    public class ExportActiveViewSATCmd : NoLicCommand
    {
        protected override Result subExecute( ExternalCommandData cmdData, ref string message, ElementSet elements )
        {
            Common.exportActiveViewSAT( cmdData.Application.ActiveUIDocument.Document );
            return Result.Succeeded;
        }
    }
}
