/*
 * Removes the entry stored under AxisApproximationData.Sof_Key from the active document's project
 * dictionary, inside a transaction that the command starts and commits itself.
 */
using Autodesk.Revit.Attributes;
using BrareRio.Revit.Infra.Dialogs;
using BrareRio.Utils;
using BrareRio.DBUtils;


namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// In Manual mode Revit opens no transaction for the command, so subExecute must start its own
    /// before it changes the document.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class ClearSettingsCmd : NoLicCommand
    {
        private Autodesk.Revit.DB.Document m_revitDocument;

        protected override Autodesk.Revit.UI.Result subExecute( global::Autodesk.Revit.UI.ExternalCommandData cmdData, ref string message, global::Autodesk.Revit.DB.ElementSet elements )
        {
            m_revitDocument = cmdData.Application.ActiveUIDocument.Document;
            // The dictionary removal changes the document, so it has to happen between Start and
            // Commit.
            using (InfraImportTransaction transact = new InfraImportTransaction(m_revitDocument, "ClearSettings"))
            {
                transact.Start();

                ProjectDictionaryAccess pda = new ProjectDictionaryAccess(m_revitDocument);
                pda.removeFromDictionary( AxisApproximationData.Sof_Key );

                transact.Commit();
            }

            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }
}
