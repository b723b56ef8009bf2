/*
 * Edits the project-wide AxisApproximationData stored in the document's project dictionary under
 * Sof_Key. The current value is read, shown in PrecisionSettingsWindow, and written back in a
 * transaction only when the dialog is confirmed. Unlike the per-element override command, no
 * selection is needed, and a confirmed dialog always writes the data rather than removing the
 * entry.
 */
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
    public class PrecisionSettingsCmd : SixCommandBase
    {
        UIDocument m_UIDocument;
        Document m_revitDocument;
        AxisApproximationData m_data;



        protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet elements)
        {
            m_UIDocument = cmdData.Application.ActiveUIDocument;
            m_revitDocument = m_UIDocument.Document;

            // get current configuration
            var document = new ProjectDictionaryAccess(m_revitDocument);
            document.deserializeFromDictionary(AxisApproximationData.Sof_Key, out m_data);

            // A dialog closed without confirming returns Cancelled and opens no transaction.
            if (!getConfigutationData())
            {
                return Result.Cancelled;
            }

            using (InfraImportTransaction t = new InfraImportTransaction(m_revitDocument, "PrecisionSettings"))
            {
                t.Start();

                document.serializeToDictionary(AxisApproximationData.Sof_Key, m_data);


                t.Commit();
            }
            return Result.Succeeded;
        }

        private bool getConfigutationData()
        {
            var window = new PrecisionSettingsWindow(m_data);

            // make window a child of Six Command
            WindowHandle.setRevitAsOwner(window);
            var res = window.ShowDialog();
            // Null and false from ShowDialog both mean not confirmed; only a confirmed dialog
            // replaces m_data with the window's data.
            if (!res.HasValue || !(bool)res.Value) return false;

            m_data = window.getData();
            return true;
        }
    }
}
