/*
 * Exports an axis element's data to a CDB file that the user picks. preprocess reads the axis data
 * and supplementary data from m_element, then asks for a target path in a save dialog. It
 * continues only when that path is writable and defineSource classifies it as CDB. runExportEngine
 * collects dependent axes and components, packs them into a CabdExportData and hands that to a
 * CabdExportManager, which must be initialized before processModelGeneration is called. run posts
 * the collected failure messages to the document only when the base run succeeds, and discards
 * them otherwise.
 */
using System.IO;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using BrareRio.Analysis.Import.Dialogs;
using BrareRio.FileSystem;

namespace BrareRio.Revit.Infra
{
    [Transaction(TransactionMode.Manual)]
    public class CabdExportCmd : ExportAxis
    {
        /// <summary>
        /// Overrides base class method. 
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        protected override Result preprocess(ref string message)
        {
            // Clears messages left over from an earlier run, so that run posts only this export's
            // failures.
            InfraFailureHandler.Instance.ClearMessages();

            if (m_element == null)
                return Result.Failed;

            m_axisData = AxisModeler.readAxisData(m_element);
            if (m_axisData == null)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA");
                return Result.Failed;
            }
            AxisModeler.setLocation(m_axisData, m_element, AllAxes);
            m_supData = AxisModeler.readSupplementaryAxisData(m_element);

            // The dialog starts in the document's own folder, or in the process working directory
            // when PathName is empty because the document was never saved.
            var defPath = string.IsNullOrEmpty(m_revitDocument.PathName) ?
                           Directory.GetCurrentDirectory() : Path.GetDirectoryName(m_revitDocument.PathName);

            string filePath;
            if (!SelectCdbWindow.saveFileDialogCDB(string.Empty, defPath, out filePath))
                return Result.Cancelled; // user closed the dialog. Not an error. 
            if (string.IsNullOrEmpty(filePath))
                return Result.Cancelled; // do not proceed with the export

            // An unwritable target ends the command as Failed, while the two dialog exits above
            // end it as Cancelled.
            if (!filePath.hasWriteAccess())
                return Result.Failed;

            var sourceType = defineSource(filePath);

            // Any source type other than CDB ends the command as Failed without exporting
            // anything.
            return sourceType == ImportAxis.SourceType.CDB ? runExportEngine(filePath, ref message) : Result.Failed;
        }

        private Result runExportEngine(string filePath, ref string message)
        {
            var result = preprocessCDB(filePath, ref message);
            if (result != Result.Succeeded)
                return result;

            m_dependentAxes = AxisModeler.CollectDependentAxes(m_axisData, m_revitDocument);
            preprocessComponents();

            var exportData = new CabdExportEngine.CabdExportData()
            {
                Document = m_revitDocument,
                Axis = m_axisData,
                CdbPath = filePath,
                Components = m_relatedComponents,
                RelatedAxes = m_referencedAxes
            };

            using (var manager = new CabdExportManager(m_app, exportData))
            {
                if (!manager.initialize())
                {
                    message += InfraResources.Instance.Provider.GetString("SIX_ERROR_CDB_EXPORT_CREATE_MODEL");
                    return Result.Failed;
                }
                // processModelGeneration assigns message through out, so any text appended
                // earlier, such as from preprocessCDB, is replaced by its output.
                return manager.processModelGeneration(out message);
            }
        }

        protected override Result run(ref string msg)
        {
            var res = base.run(ref msg);
            if (res == Result.Succeeded) InfraFailureHandler.Instance.PostMessages(m_revitDocument);
            else InfraFailureHandler.Instance.ClearMessages();
            return res;
        }

        protected override void postprocess()
        {
        }
    }
}
