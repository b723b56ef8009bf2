/*
 * Exports the active view's schedule through Common.exportActiveViewSchedule and turns any
 * exception from that call into the command result.
 */
using System;

using BrareRio.Utils;
using static BrareRio.Application;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.Exceptions;

using BrareRio.Revit;


namespace BrareRio.Revit.Infra
{
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.ReadOnly)]
    public class ExportScheduleCmd : NoLicCommand
    {
        protected override Result subExecute( ExternalCommandData revit, ref string message, ElementSet elements )
        {
            try
            {
                Common.exportActiveViewSchedule( revit.Application.ActiveUIDocument.Document );
            }
            catch ( Exception e )
            {
                // A Revit OperationCanceledException counts as success, so a cancelled export is
                // not reported as an error. Any other exception returns Failed and leaves message
                // empty.
                if ( e is Autodesk.Revit.Exceptions.OperationCanceledException )
                    return Result.Succeeded;
                return Result.Failed;
            }

            return Result.Succeeded;
        }
    }
}
