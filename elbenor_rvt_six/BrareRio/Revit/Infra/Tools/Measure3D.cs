using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BrareRio.Revit.Infra.Tools
{
    /// <summary>
    /// Shows the 3D lengths of a chain of points picked on elements, segment by segment, and their
    /// total in the document's length units; the document is not changed.
    /// </summary>
    [Transaction(TransactionMode.ReadOnly)]
    public class Measure3D : NoLicCommand
    {
        protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet elements)
        {
            UIDocument uiDoc = cmdData.Application.ActiveUIDocument;
            // Points are picked until the user ends the pick; with less than two there is nothing to show.
            var points = new List<XYZ>();
            XYZ point;
            while ((point = InfraExtension.SelectPoint(uiDoc, InfraResources.Instance.Provider.GetString("SIX_POINT_SELECT"))) != null)
                points.Add(point);
            if (points.Count < 2)
                return Result.Cancelled;

            Units units = uiDoc.Document.GetUnits();
            string abbreviation = " " + Common.GetUnitsAbbreviation(units.GetFormatOptions(UnitType.UT_Length).DisplayUnits);
            Func<double, string> length = d => UnitFormatHelper.Format(units, UnitType.UT_Length, d, false) + abbreviation;
            var segments = points.Skip(1).Select((p, i) => points[i].DistanceTo(p)).ToList();
            string text = InfraResources.Instance.Provider.GetString("SIX_TOOLS_MEASURE3D_CHAIN") + ":\n" +
                string.Join("\n", segments.Select((d, i) => $"{i + 1}: {length(d)}")) + "\n" +
                InfraResources.Instance.Provider.GetString("SIX_TOOLS_MEASURE3D_TOTAL_LENGTH") + ": " + length(segments.Sum());
            TaskDialog.Show(InfraResources.Instance.Provider.GetString("SIX_OTHER_TOOLS_MEASURE3D"), text);
            return Result.Succeeded;
        }
    }
}
