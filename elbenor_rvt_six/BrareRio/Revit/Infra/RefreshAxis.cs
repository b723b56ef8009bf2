#region Namespaces
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using BrareRio.DBUtils;
using BrareRio.Revit;
#endregion

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// This class defines the Refresh Axis command.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class RefreshAxis : EditAxis
    {
        #region Overrides
        /// <summary>
        /// Change type
        /// </summary>
        protected override ChangeType getChangeType()
        {
            // The Refresh flag rebuilds dependents from the stored data without changing the
            // geometry.
            return ChangeType.Axis | ChangeType.Refresh;
        }

        /// <summary>
        /// Preprocessing geometry, Creation of higher classified data elements
        /// </summary>
        protected override Result preprocess(ref string message)
        {
            if (m_element == null)
                return Result.Failed;

            // Get the geometry definition structure
            m_axisData = AxisModeler.readAxisData(m_element);

            if (m_axisData == null)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA");
                return Result.Failed;
            }

            // Unlike ReverseAxis, which passes AllAxes, this call passes null as the third
            // argument.
            AxisModeler.setLocation(m_axisData, m_element, null);

            // dependent axes
            m_dependentAxes = AxisModeler.CollectDependentAxes(m_axisData, m_revitDocument);

            // supplementary data
            m_supData = AxisModeler.readSupplementaryAxisData(m_element);
            // This is read regardless of the axis category. It may be null when no associated data
            // is stored.
            m_AssociatedAxisDefinition = AxisModeler.readAssociatedAxisData(m_element);

            // Preprocess all dependent components
            preprocessComponents();

            return Autodesk.Revit.UI.Result.Succeeded;
        }
        #endregion
    }
}
