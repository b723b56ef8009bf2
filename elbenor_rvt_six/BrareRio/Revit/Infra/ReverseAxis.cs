/*
 * Reverses the direction of a main model axis and keeps the data that depends on it consistent.
 * Target selection is limited to main axes. preprocess loads the stored definition and sets its
 * location, then collects dependent axes and supplementary data while the definition is still
 * unreversed. For an associated axis it swaps the start and end placements, then replaces the
 * definition with its reversed form before dependent components are processed. The change type
 * reported combines the axis and reverse flags.
 */
#region Namespaces
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using BrareRio.DBUtils;
using BrareRio.Geometry;
using BrareRio.Revit;
#endregion

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// This class defines the Reverse Axis command.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ReverseAxis : EditAxis
    {
        #region Overrides
        /// <summary>
        /// Change type
        /// </summary>
        protected override ChangeType getChangeType()
        {
            return ChangeType.Axis | ChangeType.Reverse;
        }

        protected override Element getTargetElement()
        {
            // Only axes in the main category are offered for selection.
            Element element = AxisModeler.selectModelAxis(m_UIDocument, Infra.AxisCategory.Main);

            if (element == null)
                return null;

            return element;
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

            // Location is set with AllAxes passed in, whereas RefreshAxis passes null here.
            AxisModeler.setLocation(m_axisData, m_element, AllAxes);

            // dependent axes
            m_dependentAxes = AxisModeler.CollectDependentAxes(m_axisData, m_revitDocument);

            // supplementary data
            m_supData = AxisModeler.readSupplementaryAxisData(m_element);

            if (m_supData.Category.HasFlag(Infra.AxisCategory.Associated))
            {
                m_AssociatedAxisDefinition = AxisModeler.readAssociatedAxisData(m_element);
                if (m_AssociatedAxisDefinition != null)
                {
                    // Once the direction flips, the placement that was at the start lies at the
                    // end, so the two ids are swapped to keep the association matching the
                    // reversed axis.
                    var tempPlacementId = m_AssociatedAxisDefinition.PlacementAtStart;
                    m_AssociatedAxisDefinition.PlacementAtStart = m_AssociatedAxisDefinition.PlacementAtEnd;
                    m_AssociatedAxisDefinition.PlacementAtEnd = tempPlacementId;
                }
            }

            // Reverse the axis
            m_axisData = InfraCurveFactory.CreateReversed(m_axisData);

            // Dependent axes were collected from the definition before reversal; a null result
            // means no reversed definition could be built, and the command fails with a message.
            if (m_axisData == null)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_CANNOT_CREATE_REVERSED");
                return Result.Failed;
            }

            // Preprocess all dependent components
            preprocessComponents();

            return Autodesk.Revit.UI.Result.Succeeded;
        }
        #endregion
    }
}
