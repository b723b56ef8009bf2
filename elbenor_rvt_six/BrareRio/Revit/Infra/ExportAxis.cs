/*
 * Writes the selected axis to a file the user picks, as JSON or as a CDB table, chosen by the file
 * extension. preprocess does all of the work: it reads the axis data stored on the element, asks
 * for a target path and checks write access. It then dispatches to preprocessJson or
 * preprocessCDB; run only returns success. Both writers convert the axis to meters first. The CDB
 * path builds a curve, attaches placements and variable progressions sorted by station, and hands
 * the result to write2Cdb, which opens the file and writes the curve into one table.
 */
using System.Linq;
using System.IO;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using BrareRio.Geometry;
using BrareRio.Analysis.Import.Dialogs;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.Infra
{
    [Transaction(TransactionMode.Manual)]
    public class ExportAxis : EditAxis
    {
        /// <summary>
        /// Integer codes for axis kinds; in this file only the value cast from ExportAxisType is
        /// passed to the CDB curve.
        /// </summary>
        public enum AxisType
        {
            None            = 0,
            Axis            = 1,
            Lane            = 10,
            Secondary       = 11,
            Tendon          = 12,
            ReferenceGeometry = 13,
            SupportLines    = 14,
            Post            = 15,
            Auxiliary       = 19,
        }

        /// <summary>
        /// Passed unchanged to writeCdb, together with the table index and the packed id.
        /// </summary>
        private const int c_axis_kwh = 3;

        /// <summary>
        /// The kind written for every exported axis: Lane, sent to setProperties as the integer 10.
        /// </summary>
        public const AxisType ExportAxisType = AxisType.Lane;

        protected override Result preprocess(ref string message)
        {
            // With no target element there is nothing to export, so this fails without a message.
            if (m_element == null)
            {
                return Result.Failed;
            }

            m_axisData = AxisModeler.readAxisData(m_element);
            if (m_axisData == null)
            {
                message = message + InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA");
                return Result.Failed;
            }
            AxisModeler.setLocation(m_axisData, m_element, AllAxes);

            m_supData = AxisModeler.readSupplementaryAxisData(m_element);

            // The save dialog starts in the project's folder; an unsaved document has no path, so
            // the process working directory is used instead.
            string projectFolder = string.IsNullOrEmpty(m_revitDocument.PathName) ?
                Directory.GetCurrentDirectory() : Path.GetDirectoryName(m_revitDocument.PathName);
            string filePath;
            if (!SelectCdbWindow.saveFileDialog(string.Empty, projectFolder, out filePath))
            {
                return Result.Cancelled;
            }
            // An empty path from a confirmed dialog is also treated as a cancel.
            if (string.IsNullOrEmpty(filePath))
                return Result.Cancelled;

            // A path without write access fails here without a message.
            if (!FileSystem.Utils.hasWriteAccess(filePath))
                return Result.Failed;

            // The extension decides the format; anything other than .json or .cdb fails.
            ImportAxis.SourceType type = this.defineSource(filePath);
            switch (type)
            {
                case ImportAxis.SourceType.BrareRio:
                    return preprocessJson(filePath, ref message);
                case ImportAxis.SourceType.CDB:
                    return preprocessCDB(filePath, ref message);
                default:
                    return Result.Failed;
            }
        }

        /// <summary>
        /// All file output happens in preprocess, so run returns success without further work.
        /// </summary>
        protected override Result run(ref string message)
        {
            return Result.Succeeded;
        }

        #region Reader
        protected ImportAxis.SourceType defineSource(string filename)
        {
            // The extension is lower-cased, so "axis.JSON" counts as BrareRio JSON; a name without
            // an extension gives Invalid.
            switch (Path.GetExtension(filename).ToLower())
            {
                case ".json": return ImportAxis.SourceType.BrareRio;
                case ".cdb": return ImportAxis.SourceType.CDB;
                default: return ImportAxis.SourceType.Invalid;
            }
        }

        private Result preprocessJson(string filePath, ref string message)
        {
            // The axis is converted to meters before serializing, the reverse of the FromMeters
            // step in ImportAxis.preprocessJson.
            string serializedAxis = AxisModeler.serializeToJson(InfraCurveFactory.ToMeters(m_axisData));
            if (string.IsNullOrEmpty(serializedAxis))
            {
                message = message + InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_SERIALIZATION");
                return Result.Failed;
            }

            // StreamWriter replaces any existing file content, and the using block closes the file
            // before success is returned.
            using (StreamWriter sw = new StreamWriter(filePath))
            {
                sw.Write(serializedAxis);
            }

            return Result.Succeeded;
        }

        protected Result preprocessCDB(string filePath, ref string message)
        {
            // Null model values become 0 and doubles are narrowed to float for the CDB calls; for
            // example, a null station is written as 0.0f.
            float val(double? v)
            {
                return (float)(v ?? 0d);
            }

            brarerio.model.bridge.Axis exportAxis = InfraCurveFactory.ToMeters(m_axisData);
            IFCurve3d SOFAxis = InfraCurveFactory.computeSofGeoCurve(exportAxis.geometry) as IFCurve3d;
            // Geometry that does not convert to an IFCurve3d means there is no alignment to
            // export.
            if (SOFAxis == null)
            {
                message = message + InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_ALIGNMENT");
                return Result.Failed;
            }

            // The decoded id names the curve here and is later packed into the key that write2Cdb
            // uses.
            string id = InfraExtension.decodeAxisId(exportAxis.id);
            // The curve gets the Z basis of SofGeoCoordinateSystem as its axis vector.
            Vector3d axisVector = PointConverter.ToVector( InfraCurveFactory.SofGeoCoordinateSystem.BasisZ );
            SOFAxis.setProperties((int)ExportAxisType, id, axisVector);

            // Placement
            Placement_value_vector plc_eo_list = new Placement_value_vector();

            // Placements go out in ascending station order; one without a uid is given a new GUID
            // before its Placement_value is built.
            foreach (brarerio.model.bridge.Placement p in exportAxis.placements.OrderBy(p => p.station))
            {
                if (string.IsNullOrEmpty(p.uid))
                {
                    p.uid = System.Guid.NewGuid().ToString();
                }
                SWIGTYPE_p_tagCDB_AXIS_PLC cdb_plc = IFCurve3d.createPlacement(val(p.station), (int) p.type, val(p.layout_direction), val(p.local_xform.x), val(p.local_xform.y), val(p.local_xform.z), p.id);
                plc_eo_list.Add(new Placement_value(p.uid, cdb_plc));
            }

            SOFAxis.setPlacements(plc_eo_list);
            
            // Variables
            Variable_Vector variables = new Variable_Vector();

            foreach (brarerio.model.bridge.Variable variable in exportAxis.variables)
            {
                // Composed variables are skipped with a warning, so they do not appear in the
                // file.
                if (ComposedVariable.isComposition(variable))
                {
                    BrareRio.Application.Instance.logWarning("Composed variables are not supported: " + variable.name);
                    continue;
                }

                string var_name = InfraExtension.MakeValidVariableName(variable.name);
                // A name that cannot be made valid skips the whole variable, again with a warning.
                if (string.IsNullOrEmpty(var_name))
                {
                    BrareRio.Application.Instance.logWarning("Invalid variable name: " + variable.name);
                    continue;
                }
                // Each progression point becomes one record carrying the variable's name and unit,
                // in station order; a variable with three points therefore yields three records.
                foreach ( brarerio.model.bridge.VariableProgression var_progression in variable.points.OrderBy(p => p.station) )
                {
                    SWIGTYPE_p_tagCDB_AXIS_PRP cdb_variable = IFCurve3d.createVariableProgresion(val(var_progression.station), (int) var_progression.progression,
                        variable.unit, val(var_progression.value), val(var_progression.inclination), var_name);
                    variables.Add(cdb_variable);
                }
            }

            SOFAxis.setVariables(variables);

            // Write to file
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            bool success = write2Cdb(filePath, SOFAxis, id);
            if (!success)
                return Result.Failed;

            return Result.Succeeded;
        }

        /// <summary>
        /// Returns false on any failure; only an open error shows a message box, and the other
        /// failures return silently. The using block disposes the CDB handle on every path.
        /// </summary>
        private bool write2Cdb(string cdbFile, IFCurve3d axis, string id)
        {
            using (BrareRio.DB.FileCdb cdb = new BrareRio.DB.FileCdb())
            {
                BrareRio.DB.CdbError error = cdb.open(cdbFile);
                if (error != BrareRio.DB.CdbError.Ok)
                {
                    Revit.Common.showErrorMsg(InfraResources.Instance.Provider.GetString("SIX_ERROR_CDB_IMPORT_CANNOT_OPEN_CDB"), "CDB Manager", $"Error = {error}\n{Revit.Common.getCdbErrorMessage(error)}", "");
                    return false;
                }

                int iTable = cdb.getIndex();
                if (iTable < 0) 
                    return false;

                var brarerio = new BrarerioInterface(cdb);
                // If initialization fails, the method stops before anything is written.
                if (!brarerio.Initialize(-3))
                    return false;
                
                // The id string is packed into an integer key, and the curve is written into the
                // table returned by getIndex.
                int pd2   = BrarerioInterface.packId(id);
                axis.writeCdb(iTable, c_axis_kwh, pd2);
            }
            return true;
        }
        #endregion

    }
}
