using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace BrareRio.Revit.Infra.Tools
{
    /// <summary>
    /// Shows the 3D distance between two picked points in the document's length units; the
    /// document is not changed.
    /// </summary>
    [Transaction(TransactionMode.ReadOnly)]
    public class Measure3D : NoLicCommand
    {
        protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet elements)
        {
            UIDocument uiDoc = cmdData.Application.ActiveUIDocument;
            // A cancelled pick ends the command without a message.
            XYZ start = pickPoint(uiDoc);
            if (start == null)
                return Result.Cancelled;
            XYZ end = pickPoint(uiDoc);
            if (end == null)
                return Result.Cancelled;

            Units units = uiDoc.Document.GetUnits();
            string distance = UnitFormatHelper.Format(units, UnitType.UT_Length, start.DistanceTo(end), false) + " " +
                Common.GetUnitsAbbreviation(units.GetFormatOptions(UnitType.UT_Length).DisplayUnits);
            TaskDialog.Show(InfraResources.Instance.Provider.GetString("SIX_OTHER_TOOLS_MEASURE3D"),
                InfraResources.Instance.Provider.GetString("SIX_TOOLS_MEASURE3D_TOTAL_LENGTH") + ": " + distance);
            return Result.Succeeded;
        }

        /// <summary>
        /// A point picked with the snaps of a 3D point pick; null when the pick is cancelled.
        /// </summary>
        private static XYZ pickPoint(UIDocument uiDoc)
        {
            try
            {
                return uiDoc.Selection.PickPoint(ObjectSnapTypes.Endpoints | ObjectSnapTypes.Midpoints | ObjectSnapTypes.Nearest |
                    ObjectSnapTypes.Intersections | ObjectSnapTypes.Centers | ObjectSnapTypes.Points,
                    InfraResources.Instance.Provider.GetString("SIX_POINT_SELECT"));
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return null;
            }
        }
    }
}
