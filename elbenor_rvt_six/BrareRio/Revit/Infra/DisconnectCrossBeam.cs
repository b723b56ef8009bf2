/*
 * Detaches cross beams from their axis. Preprocessing sets each item's AxisId to InvalidId. Run
 * then removes the station data from each item's element and the system definition from the edited
 * element.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using BrareRio.DBUtils;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Disconnects elements from their corresponding connected axis
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class DisconnectCrossBeam : CrossBeamEditor
    {
        protected override Result run(ref string message)
        {
            // Fails before any dictionary is changed when there is no edited element.
            if (m_element == null)
                return Result.Failed;

            // Remove station data from all selected elements
            foreach (var item in m_items)
            {
                // Each item key is resolved to its element in the current document, and that
                // element's station entry is removed.
                var toRemove = new InfraElementDictionaryAccess(DocumentHelper.getElement(m_revitDocument, item.Key));
                toRemove.removeFromDictionary(CrossBeamStation.Sof_Key);
            }

            var dictKey = new InfraElementDictionaryAccess(m_element);
            dictKey.removeFromDictionary(CrossBeamSystemDefinition.Sof_Key);

            return Result.Succeeded;
        }

        protected override Result preprocess(ref string message)
        {
            // Only the in-memory item values are changed here; stored data is removed in run.
            m_items.ForEach(it => it.Value.AxisId = AxisModeler.InvalidId);

            return Result.Succeeded;
        }

        /// <summary>
        /// Disconnecting needs no extra step after preprocessing.
        /// </summary>
        protected override Result finalizePreprocess(ref string message)
        {
            return Result.Succeeded;
        }
    }
}
