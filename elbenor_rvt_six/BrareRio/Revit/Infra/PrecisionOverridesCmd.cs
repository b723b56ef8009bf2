/*
 * Edits precision override data stored on one selected element. The element's
 * AxisApproximationData is read from its dictionary under Sof_Key and shown in
 * PrecisionOverridesWindow. If the dialog is confirmed, the data is written back inside a
 * transaction. When the confirmed data has PrecisionOverrides switched off, the stored entry is
 * removed instead, so the element keeps no override data.
 */
using System.Linq;
using System.Windows;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using BrareRio.DBUtils;
using BrareRio.Revit.Infra.Dialogs;
using static BrareRio.ExternalCommandBase;
namespace BrareRio.Revit.Infra
{
    [HelpResource("content/help/en/accuracy.html", "en", true, HelpResourceAttribute.HelpResourceType.remote)]
    [HelpResource("content/help/de/accuracy.html", "de", false, HelpResourceAttribute.HelpResourceType.remote)]
    [Transaction(TransactionMode.Manual)]
    public class PrecisionOverridesCmd : SixCommandBase
    {
        UIDocument m_UIDocument;
        Document m_revitDocument;
        AxisApproximationData m_data;

        protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet elements)
        {
            m_UIDocument = cmdData.Application.ActiveUIDocument;
            m_revitDocument = m_UIDocument.Document;

            var ids = m_UIDocument.Selection.GetElementIds();
            // Exactly one element must be selected; none or several fail with a message.
            if (ids == null || ids.Count != 1)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_ERROR_PRECISION_INVALID_SELECTION");
                return Result.Failed;
            }
            Element element = DocumentHelper.getElement(m_revitDocument, ids.First());
            if (element == null)
            {
                return Result.Failed;
            }

            // get current configuration
            var document = new InfraElementDictionaryAccess(element);
            document.deserializeFromDictionary(AxisApproximationData.Sof_Key, out m_data);

            // Closing the dialog without confirming returns Cancelled before any transaction
            // starts, so the element's dictionary is left unchanged.
            if (!getConfigutationData())
            {
                return Result.Cancelled;
            }

            using (InfraImportTransaction t = new InfraImportTransaction(m_revitDocument, "PrecisionSettings"))
            {
                t.Start();

                // At this point m_data holds the dialog's result, not the value read before the
                // dialog was shown.
                if (m_data.PrecisionOverrides)
                    document.serializeToDictionary(AxisApproximationData.Sof_Key, m_data);
                else document.removeFromDictionary(AxisApproximationData.Sof_Key);

                t.Commit();
            }
            return Result.Succeeded;
        }

        private bool getConfigutationData()
        {
            var window = new PrecisionOverridesWindow(m_data);

            // make window a child of Six Command
            WindowHandle.setRevitAsOwner(window);
            var res = window.ShowDialog();
            // ShowDialog returns a nullable bool; null and false both count as not confirmed, and
            // m_data is then not replaced.
            if (!res.HasValue || !(bool)res.Value) return false;

            m_data = window.getData();
            return true;
        }
    }
}
