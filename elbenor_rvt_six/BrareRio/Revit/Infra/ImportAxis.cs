/*
 * Imports an axis from a file the user picks and hands it to the inherited edit flow. select is
 * bypassed, so no element needs to be selected. preprocess shows the file dialog and dispatches on
 * the extension to a JSON loader or to a reader for LandXML, CDB or CSV. JSON data is converted
 * from meters and gets a bare supplementary record. External readers parse the file, let the user
 * set up the alignment and build the axis data, optionally targeting an existing element whose
 * dependents are then gathered. run delegates to the base run and then posts or clears the failure
 * messages gathered since preprocess.
 */
using System.IO;
using BrareRio.Revit.Infra.Dialogs;
using BrareRio.Analysis.Import.Dialogs;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System;

namespace BrareRio.Revit.Infra
{
    [Transaction(TransactionMode.Manual)]
    public class ImportAxis : EditAxis
    {
        /// <summary>
        /// Settings returned by an external reader's setup step; for JSON imports it stays the
        /// blank instance created in preprocess.
        /// </summary>
        private ExternalAxisImportData m_importData;
        /// <summary>
        /// Source formats recognised by extension; ExportAxis reuses this enum for its two formats.
        /// </summary>
        public enum SourceType
        {
            BrareRio    = 0,
            CDB         = 1,
            LandXML     = 2,
            CSV         = 3,
            XLSX        = 4,
            Invalid     = -1,
        }
        /// <summary>
        /// Importing needs no selection, so this step always succeeds.
        /// </summary>
        protected override Result select(ref string message)
        {
            return Result.Succeeded;
        }
        protected override Result preprocess(ref string message)
        {
            // Messages left over from earlier commands are cleared, so run reports only those
            // raised by this import.
            InfraFailureHandler.Instance.ClearMessages();
            string projectFolder = string.IsNullOrEmpty(m_revitDocument.PathName) ?
                Directory.GetCurrentDirectory() : Path.GetDirectoryName(m_revitDocument.PathName);
            SelectCdbWindow cdbDialog = new SelectCdbWindow(projectFolder, string.Empty);
            // The Revit window is set as owner before the modal ShowDialog call.
            WindowHandle.setRevitAsOwner(cdbDialog);

            bool? result = cdbDialog.ShowDialog();
            // A closed or cancelled dialog (null or false) cancels the command.
            if (!(result ?? false))
            {
                return Result.Cancelled;
            }

            m_importData = new ExternalAxisImportData();
            string SourceFile = cdbDialog.getData().SourceFile;
            // A missing file fails with a message that replaces, rather than appends to, any
            // earlier text.
            if (!File.Exists(SourceFile))
            {
                message = InfraResources.Instance.Provider.GetString("SIX_AXIS_IMPORT_CANNOT_OPEN_FILE");
                return Result.Failed;
            }

            // Only JSON, LandXML, CDB and CSV have a loader here; XLSX and unknown extensions
            // return Failed.
            switch (defineSource(SourceFile))
            {
                case SourceType.BrareRio: return preprocessJson(SourceFile, ref message);
                case SourceType.LandXML: return preprocessLandXML(SourceFile, ref message);
                case SourceType.CDB: return preprocessCDB(SourceFile, ref message);
                case SourceType.CSV: return preprocessCSV(SourceFile, ref message);
                default: return Result.Failed;
            }
        }
        protected Result preprocessJson(string jsonLocation, ref string message)
        {
            var axis_data = AxisModeler.readAxisDataFromFile(jsonLocation);
            if (axis_data == null)
            {
                message = message + InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA");
                return Result.Failed;
            }

            // File values are in meters and are converted back on load; the supplementary data
            // starts with only the axis uid set.
            m_axisData = InfraCurveFactory.FromMeters(axis_data);
            m_supData  = new SupplementaryAxisDefinition()
            {
                AxisUid = m_axisData.uid
            };
            return Result.Succeeded;
        }
        /// <summary>
        /// The extension is lower-cased; .txt, .csv and .xyz all map to CSV, and .xls, .xlsm and
        /// .xlsx map to XLSX.
        /// </summary>
        private SourceType defineSource(string filename)
        {
            switch (Path.GetExtension(filename).ToLower())
            {
                case ".json" : return SourceType.BrareRio;
                case ".cdb"  : return SourceType.CDB;
                case ".xml"  : return SourceType.LandXML;
                case ".txt" :
                case ".csv" :
                case ".xyz"  : return SourceType.CSV;
                case ".xls" :
                case ".xlsm" :
                case ".xlsx" : return SourceType.XLSX;
                default      : return SourceType.Invalid;
            }
        }
        private Result preprocessLandXML(string jsonLocation, ref string message)
        {
            var reader = new LandXMLReader(jsonLocation, m_revitDocument);
            return preprocessExternalSource(reader, ref message);
        }
        private Result preprocessCDB(string jsonLocation, ref string message)
        {
            var reader = new CdbAxisReader(jsonLocation, m_revitDocument);
            return preprocessExternalSource(reader, ref message);
        }
        private Result preprocessCSV(string jsonLocation, ref string message)
        {
            var reader = new CsvReader(jsonLocation, m_revitDocument);
            return preprocessExternalSource(reader, ref message);
        }
        /// <summary>
        /// Shared path for all external readers: parse the file, let the user set up the alignment,
        /// then build the axis data from those settings.
        /// </summary>
        private Result preprocessExternalSource(ExternalAxisReader reader, ref string message)
        {
            if (!reader.ParseSource(ref message))
            {
                return Result.Failed;
            }

            (ExternalAxisImportData dialog_result, Element element) = reader.SetupAlignment(m_UIDocument, ref message);
            // A null setup result is treated as a cancel, not a failure.
            if (dialog_result == null)
            {
                return Result.Cancelled;
            }

            (brarerio.model.bridge.Axis axisData, SupplementaryAxisDefinition definedAxis) axis = reader.CreateAxis(dialog_result);
            var axis_data = axis.axisData;
            var definedAxis = axis.definedAxis;
            if (axis_data == null)
            {
                message = message + InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA");
                return Result.Failed;
            }

            m_axisData  = axis_data;
            m_importData = dialog_result;
            // The element returned by setup replaces any target element that the inherited run
            // works on.
            m_element = element;
            m_supData = definedAxis;

            // Dependents are collected and preprocessComponents is called only when updating an
            // existing axis; a new axis skips both.
            if (dialog_result.UpdateExisting)
            {
                m_dependentAxes = AxisModeler.CollectDependentAxes(m_axisData, m_revitDocument);
                preprocessComponents();
            }
            return Result.Succeeded;
        }

        protected override Result run(ref string msg)
        {
            // The base run result is returned unchanged; only the message handling depends on it.
            Result runResult = base.run(ref msg);
            if (runResult == Result.Succeeded)
            {
                // Analyze generated components, if any failure posted by them, push the message, otherwise - clear local messages
                InfraFailureHandler.Instance.PostMessages(m_revitDocument);
            }
            else
            {
                // Clear the message registered in this command to release pending document modification
                InfraFailureHandler.Instance.ClearMessages();
            }
            return runResult;
        }

    }
}
