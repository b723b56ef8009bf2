/*
 * Reads bridge axes from a CDB source and turns a chosen one into a Revit axis definition plus its
 * supplementary settings. ParseSource runs the extractor into a JSON file, reads it back, and
 * keeps in m_axes the entries whose axis curve has alignment or geometric data. SetupAlignment
 * offers those entries in a dialog and, when updating, loads the picked model axis into
 * ExistingAxis. CreateAxis then builds the axis from the selected entry. It only works after
 * ParseSource has set m_isValid, so the calls must run in the order ParseSource, SetupAlignment,
 * CreateAxis.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Analysis.Import;
using BrareRio.DB;
using BrareRio.Geometry;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.Infra.Dialogs;
using BrareRio.Utils;
using brarerio.model.bridge;
using brarerio.model.geometry;

namespace BrareRio.Revit.Infra
{

    public class CdbAxisReader : ExternalAxisReader
    {
        #region Public types

        /// <summary>
        /// One selectable axis entry from the CDB bridge data; CreateAxis converts the objects in
        /// Placements and Variables in place and adds them to the new axis.
        /// </summary>
        public class AxisSourceData
        {
            public string Id;
            public BridgeCurveData Curve;
            public List<Placement> Placements;
            public List<Variable> Variables;
        }

        #endregion

        #region Public constructors

        /// <summary>
        /// m_axes stays empty until ParseSource fills it, so the dialog shows nothing if parsing
        /// was skipped.
        /// </summary>
        public CdbAxisReader(string file, Document rvtDoc)
            : base(file, rvtDoc)
        {
            m_extractor = new CadbExtractor(m_revitDocument, file);
            m_axes = new List<AxisSourceData>();
            m_axisSource = null;
        }

        #endregion

        #region from AxisImportWindow

        /// <summary>
        /// Stops at the first failing step with false and appends a localized reason to message;
        /// m_isValid is reset first so that a failed reparse also blocks CreateAxis.
        /// </summary>
        public override bool ParseSource(ref string message)
        {
            m_isValid = false;
            try
            {
                // The JSON target keeps the source file name with a .json extension inside the
                // document's working directory, e.g. "deck.cdb" becomes "<working dir>/deck.json".
                var jsonFile = Path.Combine(m_revitDocument.getWorkingDirectory(), Path.ChangeExtension(Path.GetFileName(m_extractor.Source), "json"));
                if (!m_extractor.extractCabdData(CadbExtractor.ExtractOption.AxesOnly, jsonFile))
                {
                    Application.Instance.logError("CadbModel: Error extracting CABD data");
                    return false;
                }

                ((ICdb)m_extractor.CdbSystem).close();
            }
            catch (System.Exception e)
            {
                Application.Instance.logError($"Cannot load cdb file: {e.Message}");
                message += $"{InfraResources.Instance.Provider.GetString("SIX_AXIS_IMPORT_CDB_CANNOT_READ")}";
                return false;
            }

            // Existence is checked on the extractor's JsonFile, which is also the file read below.
            if (!File.Exists(m_extractor.JsonFile))
            {
                message += $"{InfraResources.Instance.Provider.GetString("SIX_AXIS_IMPORT_CDB_NOT_VALID")}";
                return false;
            }

            // Must run before CreateAxis, whose origin computation converts coordinates through
            // the system converter.
            setSystemConverter(m_extractor.Converter);
            var bridge = m_extractor.JsonFile.ReadCdbModelFromFile();
            if (bridge is null)
            {
                message += $"{InfraResources.Instance.Provider.GetString("SIX_AXIS_IMPORT_CDB_NOT_VALID")}";
                return false;
            }

            // Entries without alignment data and without geometric points are dropped here, so
            // CreateAxis never sees them through the dialog.
            m_axes = bridge.bridge_data.datalist
                .Where(it => it.axis_curve.geometry.hasAlignmentData() || it.axis_curve.hasGeometricData())
                .Select(it => new AxisSourceData
                {
                    Id = it.uid,
                    Curve = it.axis_curve,
                    Placements = it.placements,
                    Variables = it.variables,
                }).ToList();

            if (!m_axes.Any())
            {
                message += $"{InfraResources.Instance.Provider.GetString("SIX_AXIS_IMPORT_CDB_NO_ALIGNMENT")}";
                return false;
            }

            m_isValid = true;
            return m_isValid;
        }

        /// <summary>
        /// With no converter supplied, one is built from the document's coordinate system with Z as
        /// the up direction.
        /// </summary>
        private void setSystemConverter(ISystemConverter conv = null)
        {
            if (conv is null)
            {
                var dbSystem = CabdModel.getCoordinateSystem(m_revitDocument);
                m_sysConverter = SystemConverter.create(m_revitDocument, XYZ.BasisZ, dbSystem);
            }
            else m_sysConverter = conv;
        }

        /// <summary>
        /// Returns (null, null) when the data is not CDB data, parsing did not succeed, nothing is
        /// selected, or the curve has no usable geometry.
        /// </summary>
        public override (Axis, SupplementaryAxisDefinition) CreateAxis(ExternalAxisImportData data)
        {
            if (!(data is CdbAxisImportData cdbData)) return (null, null);
            var source = cdbData.SelectedAlignment;
            var baseSystem = cdbData.SelectedPosition;
            if (!m_isValid || source is null) return (null, null);
            var hasAlignment = source.Curve.geometry.hasAlignmentData();
            if (!hasAlignment && !source.Curve.hasGeometricData()) return (null, null);
            // Alignment data takes precedence; otherwise the plan points are scaled by c_fk and
            // the elevation stations go through m2ft to build the axis from raw points.
            var axis = hasAlignment
                ? source.Curve.geometry.ToAxisDefinition(PlacementOrientation.by_curve_tangent, m_revitDocument)
                : InfraCurveFactory.ToAxisDefinition(source.Curve.points.Select(pt => (PointConverter.ToXYZ(pt) * c_fk)).ToList(),
                                source.Curve.geometry.elevation_view.points.Select(pt => pt.station.m2ft()).ToList(), m_revitDocument);
            axis.geometry.geometry_type = GeometryType.generating_curves;
            // A null origin from getOrigin falls back to a default PlanViewOrigin instead of
            // failing the import.
            axis.geometry.plan_view.origin = getOrigin(source, baseSystem) ?? new PlanViewOrigin();
            if (ExistingAxis is null)
            {
                axis.id = source.Id.encodeAxisId();
                // Default placements from the axis definition are kept when the source has none;
                // they are replaced only when the source brings its own.
                if (source.Placements.Any())
                    axis.placements.Clear();
                foreach (var pl in source.Placements)
                {
                    pl.station = pl.station.m2ft();
                    // Zero, negative or missing values become null, e.g. 0.0 gives null and 2.5
                    // stays 2.5.
                    pl.layout_direction = positiveOrNull(pl.layout_direction);
                    pl.local_xform.x = positiveOrNull(pl.local_xform.x);
                    pl.local_xform.y = positiveOrNull(pl.local_xform.y);
                    pl.local_xform.z = positiveOrNull(pl.local_xform.z);
                    pl.default_orientation = pl.default_orientation ?? default(PlacementOrientation);
                    // An id that is blank after the encode and decode round trip is replaced by
                    // the placement's list position, e.g. "0" for the first one.
                    pl.id = string.IsNullOrWhiteSpace(pl.id.encodeAxisId().decodeAxisId()) ? $"{source.Placements.IndexOf(pl)}" : pl.id;
                    pl.uid = string.IsNullOrWhiteSpace(pl.uid) ? Guid.NewGuid().ToString() : pl.uid;
                    axis.placements.Add(pl);
                }

                foreach (var variable in source.Variables)
                {
                    // Values are converted to Revit internal units using the unit type derived
                    // from the variable's own unit.
                    var unitType = variable.unit.getInternalCdbUnitType();
                    variable.points.ForEach(
                        pt =>
                        {
                            pt.station = pt.station.m2ft();
                            pt.value = UnitUtils.ConvertToInternalUnits(pt.value, unitType);
                            pt.inclination = positiveOrNull(pt.inclination);
                        });

                    axis.variables.Add(variable);
                }
            }
            else
            {
                // Updating keeps the identity, placements and variables of the existing axis and
                // only takes the new geometry.
                axis.placements = ExistingAxis.placements;
                axis.uid = ExistingAxis.uid;
                axis.id = ExistingAxis.id;
                axis.variables = ExistingAxis.variables;

                // Compute intervals for the existing and query new axes and reparametrize new data for the new axis.
                var station = axis.geometry.plan_view.station;
                var exCurve = ExistingAxis.geometry.computeSofGeoCurve();
                var exIntrvl = Interval.create(exCurve.domain().minVal(), exCurve.domain().maxVal());
                var intrvl = Interval.create(station, station + axis.geometry.plan_view.curves.Sum(cv => cv.length));
                // Linear map from the existing station range onto the new one, e.g. existing [0,
                // 100] and new [50, 250] map station 40 to 50 + 200 * 40 / 100 = 130.
                double reparametrize(double s) => intrvl.I0 + ((intrvl.length() * (s - exIntrvl.I0)) / exIntrvl.length());
                // Placements that already fall inside the new range keep their station; only the
                // ones outside are remapped.
                foreach (var pl in axis.placements)
                    if (!intrvl.contains(pl.station))
                        pl.station = reparametrize(pl.station);

                // A variable is remapped as a whole only when none of its points lie in the new
                // range, so its points keep their relative spacing.
                foreach (var var in axis.variables)
                    if (!var.points.Any(pt => intrvl.contains(pt.station)))
                        var.points.ForEach(pt => pt.station = reparametrize(pt.station));
            }

            // Stationing starts at 0 and the coordinate system follows the position chosen in the
            // dialog.
            var supplementaryAxisDefinition = new SupplementaryAxisDefinition
            {
                AxisUid = axis.uid,
                CoordinateSystem = toCoordinateSystemType(baseSystem),
                CreatePlacementRepresentation = true,
                StationingBeginning = 0
            };

            return (axis, supplementaryAxisDefinition);
        }

        /// <summary>
        /// Returns (null, null) when the dialog is cancelled or when updating is chosen but no
        /// model axis is picked.
        /// </summary>
        public override (ExternalAxisImportData, Element) SetupAlignment(UIDocument rvtDoc, ref string message)
        {
            var existingModels = AxisFactory.CollectAxes(rvtDoc.Document);
            // Updating is offered only when the document already contains axes.
            var qryData = new CdbAxisImportData()
            {
                Alignments = new System.Collections.ObjectModel.ObservableCollection<AxisSourceData>(m_axes),
                CanUpdate = existingModels.Any(), UpdateExisting = false, SelectedPosition = AlignmentPosition.AlignmentLocation,
            };
            var window = new CdbAxisImportWindow(qryData);
            // Setting Revit as owner keeps the modal dialog in front of the Revit window.
            WindowHandle.setRevitAsOwner(window);
            var result = window.ShowDialog();
            if (!result.HasValue || !result.Value) return (null, null);
            var importData = window.getData().CdbData;
            Element existingModel = null;
            if (importData.UpdateExisting)
            {
                existingModel = AxisModeler.selectModelAxis(rvtDoc);
                if (existingModel is null) return (null, null);
                // ExistingAxis set here switches CreateAxis into its update branch.
                ExistingAxis = AxisModeler.readAxisData(existingModel);
            }

            m_axisSource = importData.SelectedAlignment;
            return (importData, existingModel);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Rerieves the axis (point of reference in WCS and direction at stationing start) at the start of the axis.
        /// </summary>
        /// <param name="source">Alignment data retrieved from the selected source.</param>
        /// <param name="baseSystem">The spatial coordinate system used.</param>
        private PlanViewOrigin getOrigin(AxisSourceData source, AlignmentPosition baseSystem)
        {
            // The start frame comes from the curve's derivatives at parameter 0.0; a null
            // converted curve yields no origin.
            var curv = source.Curve.geometry.computeSofGeoCurve();
            var ifcMgr = curv.toGeoCurve(true, c_tol, 0.0005, false);
            if (ifcMgr is null) return null;
            var alSpace = ifcMgr.computeDerivatives(0.0);
            var pt = XYZ.Zero;
            // For AlignmentLocation the point stays at zero and only the start direction is taken
            // from the curve.
            if (baseSystem != AlignmentPosition.AlignmentLocation)
                pt = alSpace.Origin;
            var dir = alSpace.BasisX.Normalize();
            
            // Point and direction are converted from the chosen coordinate system before their X
            // and Y are stored in the 2D origin.
            pt = FromSystemCoordinates(pt, baseSystem);
            dir = FromSystemDirection(dir, baseSystem);

            var origin = new PlanViewOrigin
            {
                point = new Point2 { x = pt.X, y = pt.Y },
                direction = new Vector2 { x = dir.X, y = dir.Y },
            };

            return origin;
        }

        /// <summary>
        /// Missing values and values that Math.isGreater does not treat as above zero come back as
        /// null.
        /// </summary>
        internal static double? positiveOrNull(double? value)
        {
            if (!value.HasValue || !BrareRio.Utils.Math.isGreater(value.Value, 0.0))
                return null;
            return value.Value;
        }

        #endregion

        #region Private fields

        CadbExtractor m_extractor;
        ISystemConverter m_sysConverter;
        List<AxisSourceData> m_axes;
        AxisSourceData m_axisSource;
        /// <summary>
        /// Number of feet in one metre, used to scale the plan points of curves without alignment
        /// data.
        /// </summary>
        private const double c_fk = 3.280839895013123;
        #endregion
    }
}
