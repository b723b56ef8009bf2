using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using BrareRio.Analysis.Import;
using BrareRio.Analysis.Import.Dialogs;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Imports the structural model of an analysis database: the import dialog gives the database,
    /// the category and material mappings and the placements, and the import manager builds the
    /// axes and structural elements, reporting its tasks in the task reporter window.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CadbImportCmd : InfraExtraCommand
    {
        private CabdModel.ImportOptions m_options;
        private CabdModel.MappingSet m_mapping;

        /// <summary>
        /// Whether the import shows its tasks in the task reporter window.
        /// </summary>
        protected virtual bool ShowTaskReport => true;

        /// <summary>
        /// The import has no element to pick.
        /// </summary>
        protected override Result select(ref string message)
        {
            return Result.Succeeded;
        }

        protected override Result preprocess(ref string message)
        {
            var window = new ImportModelWindow(m_UIDocument);
            WindowHandle.setRevitAsOwner(window);
            // The window stays open until its data passes its checks, or is cancelled.
            if (!(window.ShowDialog() ?? false) || !window.IsClosed)
                return Result.Cancelled;

            var data = window.getData();
            m_options = data.Options;
            m_mapping = data.MappingCollection;
            return Result.Succeeded;
        }

        protected override Result run(ref string message)
        {
            using (var manager = new CabdImportManager(m_app, m_revitDocument, m_options, m_mapping) { ShowTaskReport = ShowTaskReport })
            {
                if (!manager.initialize())
                {
                    message += InfraResources.Instance.Provider.GetString("SIX_ERROR_CDB_IMPORT_CREATE_MODEL");
                    return Result.Failed;
                }
                return manager.processModelGeneration(out message);
            }
        }
    }
}
