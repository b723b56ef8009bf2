/*
 * Runs the axis-creation command's preparation step: it reads creator data, copies its raw axis,
 * dependent-axis and main-category data into inherited fields, and succeeds only on a true result.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Revit.Infra.Dialogs;
using System.Windows;


namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Revit create Axis command
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CreateAxis : AxisModeler
    {
        protected override Result preprocess(ref string message)
        {
            var (axisCreatrorData, ok) = getAxisCreatrorData(ref message);
            // Fails before any field is touched when either result is missing.
            if (axisCreatrorData == null || ok is null)
            {
                return Result.Failed;
            }

            m_axisData = axisCreatrorData.RawData();
            m_dependentAxes = axisCreatrorData.RawDependentAxesData();
            m_supData = axisCreatrorData.RawAdditionalAxisData(Infra.AxisCategory.Main);

            // The fields are already assigned here, so they keep the returned data even when ok is
            // false and Failed is returned.
            if (!ok.HasValue || ok.Value == false)
            {
                return Result.Failed;
            }

            return Result.Succeeded;
        }
    }
}
