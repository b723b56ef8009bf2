/*
 * Reads a delimited text file of axis points, lets the user map its columns in a dialog, and turns
 * the rows into a bridge axis definition. ParseSource must run first: it loads every file line
 * into Lines and builds a short preview table with the fixed semicolon separator. SetupAlignment
 * hands Lines and the preview to the import dialog, checks the chosen column roles and rebuilds
 * Table from all lines with the user's separator and decimal symbol. CreateAxis then turns Table
 * rows into AxisCoordinate values via DefineAxisPoints, converted to internal units, and when
 * updating carries placements and variables over from ExistingAxis.
 */
using System;
using System.Collections.Generic;


using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DataColumn = System.Data.DataColumn;
using brarerio.model.bridge;

namespace BrareRio.Revit.Infra
{
    public class CsvReader : ExternalAxisReader
    {
        /// <summary>
        /// Preview limit: tables built with this value stop once their row count exceeds it, so at
        /// most 21 rows are kept.
        /// </summary>
        const int c_lines2read = 20;
        const string c_comment = "#";
        const char c_station_separator = '+';

        /// <summary>
        /// Defaults used by the preview table in BuildTable(int?) before the user picks anything;
        /// the dialog later supplies its own separator and decimal symbol.
        /// </summary>
        char Separator { get; set; } = ';';
        string Comment { get; set; } = "#";
        NumberStyles NumberStyle { get; set; } = s_numberStyle;
        CultureInfo CulturalInfo { get; set; } = (CultureInfo)s_culturalInfo.Clone();

        /// <summary>
        /// Filled by ParseSource as a preview, then replaced in SetupAlignment by a table of every
        /// line; DefineAxisPoints reads its rows.
        /// </summary>
        private DataTable Table { get; set; }
        private List<string> Lines { get; set; } = new List<string>();
        /// <summary>
        /// Result of the last CreateAxis call; null when X, Y or Z had no mapped column.
        /// </summary>
        private List<AxisCoordinate> Coordinates { get; set; }


        public CsvReader(string file, Document rvtDoc) : base(file, rvtDoc)
        {
            // Cloned so the culture can be changed without touching the thread's own;
            // SetupAlignment offers its decimal separator as the dialog default.
            CulturalInfo = (CultureInfo)Thread.CurrentThread.CurrentUICulture.Clone();
        }
        public override bool ParseSource(ref string message)
        {
            // Reset first so a failed parse leaves the reader marked invalid.
            m_isValid = false;

            try
            {
                Lines = ReadLines();
                // Reading and the preview build share one try block, since BuildTable(int?) has no
                // handler of its own and a row with more values than header columns throws here.
                Table = BuildTable(c_lines2read);
            }
            catch (Exception e)
            {
                Application.Instance.logError("Cannot load csv file: " + e.Message);
                message += InfraResources.Instance.Provider.GetString("SIX_AXIS_IMPORT_CSV_CANNOT_READ");
                return false;
            }

            // Null comes back only when the file has no lines.
            if (Table == null)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_AXIS_IMPORT_CSV_NOT_VALID");
                return false;
            }

            m_isValid = true;
            return m_isValid;
        }
        /// <summary>
        /// Converts every table row into an AxisCoordinate using the column roles chosen in the
        /// dialog; entry i of SelectedColumnItems is the role of table column i. Returns null if X,
        /// Y or Z has no column. Rows whose coordinates or station cannot be parsed are logged and
        /// skipped, so the result can be shorter than Table.Rows or empty.
        /// </summary>
        List<AxisCoordinate> DefineAxisPoints(Dialogs.CsvImportData data)
        {
            // A clone keeps the shared base culture untouched while its decimal separator is set
            // to the user's symbol.
            var culturalInfo = (CultureInfo)s_culturalInfo.Clone();
            culturalInfo.NumberFormat.NumberDecimalSeparator = data.DecimalSymbol;

            DisplayUnitType axisUnit = data.SelectedUnit;
            DisplayUnitType elevationUnit = data.ElevationUnit;

            int istation = data.SelectedColumnItems.IndexOf(ColumnMap.Station);
            int ix = data.SelectedColumnItems.IndexOf(ColumnMap.X);
            int iy = data.SelectedColumnItems.IndexOf(ColumnMap.Y);
            int iz = data.SelectedColumnItems.IndexOf(ColumnMap.Z);

            if (ix < 0 || iy < 0 || iz < 0) return null;
            bool hasStation = istation >= 0;

            List<AxisCoordinate> coods = new List<AxisCoordinate>();
            foreach (DataRow row in Table.Rows)
            {
                if (!double.TryParse(row[ix].ToString(), s_numberStyle, culturalInfo, out var x) ||
                    !double.TryParse(row[iy].ToString(), s_numberStyle, culturalInfo, out var y) ||
                    !double.TryParse(row[iz].ToString(), s_numberStyle, culturalInfo, out var z))
                {
                    Application.Instance.logError("Cannot parse Axis Points x=" + row[ix].ToString() + ", y=" + row[iy].ToString() +
                        ", z=" + row[iz].ToString());
                    continue;
                }

                // X and Y use the plan unit, Z the separate elevation unit, all converted to Revit
                // internal units.
                AxisCoordinate crd = new AxisCoordinate
                {
                    Point = new XYZ(UnitUtils.ConvertToInternalUnits(x, axisUnit),
                    UnitUtils.ConvertToInternalUnits(y, axisUnit),
                    UnitUtils.ConvertToInternalUnits(z, elevationUnit))
                };

                if (hasStation)
                {
                    string str = row[istation].ToString();
                    // A plain number is taken as the station itself; otherwise the value must have
                    // the increment+remainder form.
                    if (!double.TryParse(str, s_numberStyle, culturalInfo, out var station))
                    {
                        if (!str.Contains(c_station_separator))
                        {
                            Application.Instance.logError("Cannot parse Axis Station s=" + row[istation].ToString());
                            continue;
                        }
                        // For "2+150.5" the increment is 2 and the station 150.5; with several
                        // separators only the first and last parts are used, so "1+2+3" yields 1
                        // and 3.
                        string[] stationstr = str.Split(c_station_separator);
                        if (!double.TryParse(stationstr.First(), s_numberStyle, culturalInfo, out var increment) ||
                            !double.TryParse(stationstr.Last(), s_numberStyle, culturalInfo, out station))
                        {
                            Application.Instance.logError("Cannot parse Axis Station s=" + row[istation].ToString());
                            continue;
                        }
                        // The increment is scaled by the metric or imperial ratio tied to the axis
                        // unit, read as metres or decimal feet, converted to the axis unit and
                        // added to the remainder.
                        var incrementUnit = InfraExtension.getRelatedIncrementUnit(axisUnit);
                        var unit_ratio = (incrementUnit == InfraExtension.IncrementUnits.metric ? InfraExtension.c_m2km : InfraExtension.c_ft2mi);
                        var incrementInUnit = Autodesk.Revit.DB.UnitUtils.Convert(increment * unit_ratio,
                            (incrementUnit == InfraExtension.IncrementUnits.metric ? DisplayUnitType.DUT_METERS : DisplayUnitType.DUT_DECIMAL_FEET),
                            axisUnit);
                        station += incrementInUnit;
                    }
                    // Stations stay null on every row when no station column is mapped, which
                    // CreateAxis tests through the first coordinate.
                    crd.Station = UnitUtils.ConvertToInternalUnits(station, axisUnit);
                }

                coods.Add(crd);
            }
            return coods;
        }

        public override (brarerio.model.bridge.Axis, SupplementaryAxisDefinition) CreateAxis(Dialogs.ExternalAxisImportData data)
        {
            // Any other import data type yields an empty result.
            if (!(data is Dialogs.CsvImportData cdbData)) return (null, null);

            Coordinates = DefineAxisPoints(cdbData);

            if (Coordinates == null || !Coordinates.Any())
                return (null, null);

            // Either every coordinate has a station or none does, so testing the first decides for
            // all.
            bool hasStations = Coordinates.First().Station != null;
            List<double> usedStations = null;

            int beginningStation = 0;
            double residualStation = 0.0;
            if (hasStations)
            {
                var station = Coordinates.First().Station.Value;
                (beginningStation, residualStation) = InfraExtension.defineStationMembers(0, station, Units);
                var st0 = station - residualStation;
                usedStations = Coordinates.Select(it => it.Station.Value - st0).ToList();
            }




            var baseSystem = data.SelectedPosition;
            // For the alignment-location option points are shifted so the first coordinate lies at
            // the origin; other positions convert each point through FromSystemCoordinates.
            var xForm = Transform.CreateTranslation(-Coordinates.First().Point);
            var points3d = (baseSystem != AlignmentPosition.AlignmentLocation)
                ? Coordinates.Select(it => FromSystemCoordinates(it.Point, baseSystem)).ToList()
                : Coordinates.Select(it => xForm.OfPoint(it.Point)).ToList();

            var axi = InfraCurveFactory.ToAxisDefinition(points3d, usedStations, m_revitDocument);
            if (axi == null) return (null, null);

            // Stores the residual part of the first station on the plan view; the beginning part
            // goes to StationingBeginning below.
            axi.geometry.plan_view.station = residualStation;
            // When updating, the new axis takes over uid, id, placements and variables of the
            // existing one; stations outside the new station range are mapped linearly from the
            // old curve domain onto it.
            if (ExistingAxis != null)
            {
                var wksAxi = InfraCurveFactory.computeSofGeoCurve(ExistingAxis.geometry);
                var exIntrvl = Interval.create(wksAxi.domain().minVal(), wksAxi.domain().maxVal());
                // Without file stations the new range is the domain of the new curve itself.
                var intrvl = hasStations
                    ? Interval.create(usedStations.First(), usedStations.Last())
                    : Interval.create(InfraCurveFactory.computeSofGeoCurve(axi.geometry).domain());
                
                axi.placements = ExistingAxis.placements;
                axi.uid = ExistingAxis.uid;
                axi.id = ExistingAxis.id;
                axi.variables = ExistingAxis.variables;
                                
                // Linear map from exIntrvl onto intrvl: with old [0,100] and new [10,60], s = 50
                // gives 10 + 50·50/100 = 35.
                double mapStation(double s) => intrvl.I0 + intrvl.length() * (s - exIntrvl.I0) / exIntrvl.length();

                foreach (var place in axi.placements)
                {
                    // Only placements outside the new range move; ones already inside keep their
                    // station.
                    if (!intrvl.contains(place.station))
                    {
                        place.station = mapStation(place.station);
                    }
                }
                foreach (var varijables in axi.variables)
                {
                    // A variable is remapped as a whole, all its points together, and only when
                    // none of its points lies inside the new range.
                    if (!varijables.points.Any(pt => intrvl.contains(pt.station)))
                    {
                        varijables.points.ForEach(pt => pt.station = mapStation(pt.station));
                    }
                }
            }

            var supDef = new SupplementaryAxisDefinition
            {
                AxisUid = axi.uid,
                CoordinateSystem = toCoordinateSystemType(baseSystem),
                CreatePlacementRepresentation = true,
                StationingBeginning = beginningStation
            };

            return (axi, supDef);
        }

        /// <summary>
        /// Shows the import dialog seeded with the preview table, then validates the user's
        /// choices. Returns (null, null) if the dialog is cancelled, X, Y or Z lacks a column, no
        /// model axis is picked for an update, or the full table cannot be built. On success Table
        /// holds every data line parsed with the chosen separator and decimal symbol.
        /// </summary>
        public override (Dialogs.ExternalAxisImportData, Autodesk.Revit.DB.Element) SetupAlignment(UIDocument rvtDoc, ref string message)
        {
            var existingAxis = AxisFactory.CollectAxes(rvtDoc.Document);
            // Updating is only offered when the document already holds an axis.
            var canUpdate = existingAxis.Any();

            // WarningLines is shown when the preview holds fewer rows than the file has lines, as
            // happens with a header, comment lines or the preview limit.
            var data = new Dialogs.CsvImportData
            {
                Content = Table,
                Lines = Lines,
                FileName = Path.GetFileName(m_path),
                SelectedUnit = DisplayUnitType.DUT_METERS,
                ElevationUnit = DisplayUnitType.DUT_METERS,

                SelectedSeparator = ValueSeparator.Semicolon,
                SelectedDecimalSeparator = GetDecimalSeparator(CulturalInfo.NumberFormat.NumberDecimalSeparator),
                DecimalSymbol = CulturalInfo.NumberFormat.NumberDecimalSeparator,

                CanUpdate = canUpdate,
                UpdateExisting = false,
                SelectedPosition = AlignmentPosition.AlignmentLocation,
                WarningLines = Table.Rows.Count < Lines.Count
                ? System.Windows.Visibility.Visible
                : System.Windows.Visibility.Collapsed
            };



            var dlg = new Dialogs.CsvImportWindow(data);
            WindowHandle.setRevitAsOwner(dlg);
            var result = dlg.ShowDialog();

            if (!result.HasValue || !result.Value) return (null, null);

            var cdbData = dlg.getData().CdbData;

            int items = RequiredColumnMapFields.Count;
            // Intersect removes duplicates, so the check passes only when X, Y and Z are each
            // assigned to some column.
            if (cdbData.SelectedColumnItems.Count < items ||
                cdbData.SelectedColumnItems.Intersect(RequiredColumnMapFields).Count() != items)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_ERROR_CSV_IMPORT_MISSING_FIELD");
                return (null, null);
            }

            Element existingElementToUpdate = null;
            if (cdbData.UpdateExisting)
            {
                existingElementToUpdate = AxisModeler.selectModelAxis(rvtDoc);
                if (existingElementToUpdate == null) return (null, null);
                // ExistingAxis is set here and read later by CreateAxis to carry data over.
                ExistingAxis = AxisModeler.readAxisData(existingElementToUpdate);
            }

            // int.MaxValue lifts the preview limit so every data line becomes a row.
            Table = BuildTable(cdbData, int.MaxValue);
            if (Table == null)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_ERROR_CSV_IMPORT_BUILD_TABLE");
                return (null, null);
            }

            return (cdbData, existingElementToUpdate);
        }

        /// <summary>
        /// Builds a table from the dialog's lines with its separator characters and decimal symbol.
        /// Comment lines are skipped; the first other line becomes the header when its first value
        /// is not a number, otherwise columns are named 0, 1, 2 and that line is kept as data. Any
        /// exception, such as a row with more values than columns, is logged and gives null.
        /// </summary>
        public static DataTable BuildTable(Dialogs.CsvImportData data, int maxlines = c_lines2read)
        {
            if (data.Lines == null || !data.Lines.Any()) return null;

            // Each character of the separator string splits on its own.
            char[] separators = data.SeparatorSymbol.ToCharArray();
            var culturalInfo = (CultureInfo)s_culturalInfo.Clone();
            culturalInfo.NumberFormat.NumberDecimalSeparator = data.DecimalSymbol;

            DataTable dtable = new DataTable();
            try
            {
                foreach (var line in data.Lines)
                {
                    if (line.StartsWith(c_comment)) continue;

                    string[] values = line.Split(separators);
                    if (!values.Any()) continue;

                    if (dtable.Columns.Count == 0)
                    {
                        if (!double.TryParse(values.First(), s_numberStyle, culturalInfo, out var _))
                        {
                            var uniqueNames = makeUniqueColumnNames(values.ToList());
                            foreach (var name in uniqueNames) dtable.Columns.Add(name.Trim());
                            continue;
                        }
                        for (int i = 0; i < values.Length; i++) dtable.Columns.Add(i.ToString());
                    }
                    dtable.Rows.Add(values);
                    // Stops once the row count exceeds maxlines, so maxlines + 1 rows are kept.
                    if (dtable.Rows.Count > maxlines) break;
                }
            }
            catch (Exception e)
            {
                Application.Instance.logError("Cannot build table from csv file: " + e.Message);
                return null;
            }
            return dtable;
        }

        /// <summary>
        /// Reads every line of the file, comments and header included, using the system default
        /// encoding.
        /// </summary>
        private List<string> ReadLines()
        {
            List<string> lines = new List<string>();
            FileStream stream = new FileStream(m_path, FileMode.Open, FileAccess.Read);
            using (StreamReader reader = new StreamReader(stream, System.Text.Encoding.Default))
            {
                while (reader.Peek() > -1)
                {
                    lines.Add(reader.ReadLine());
                }
            }
            return lines;
        }

        /// <summary>
        /// Removes slashes from header names and makes repeats unique by numbering them in column
        /// order: X, Y, X, X becomes X, Y, X(1), X(2). Sorting on the original index undoes the
        /// grouping order.
        /// </summary>
        private static List<string> makeUniqueColumnNames(List<string> strArray) =>
            strArray.Select((it, index) => new { t = it.Replace("/", ""), idx = index })
            .GroupBy(it => it.t)
            .Select(it => it.ToList())
            .Select(set =>
            {
                var residual = 0;
                return new List<Tuple<int, string>>
                {
                    Tuple.Create(set.First().idx, set.First().t)
                }.Concat(set.Skip(1).Select(it => Tuple.Create(it.idx, $"{it.t}({++residual})")));
            })
            .SelectMany(it => it)
            .OrderBy(it => it.Item1)
            .Select(it => it.Item2)
            .ToList();

        /// <summary>
        /// Same header rule as the static overload, but with the reader's own Separator, Comment
        /// and base culture and without exception handling; a null maxlines reads all lines.
        /// </summary>
        public DataTable BuildTable(int? maxlines = null)
        {
            if (Lines == null || !Lines.Any()) return null;
            DataTable dtable = new DataTable();

            foreach (var line in Lines)
            {
                if (line.StartsWith(Comment)) continue;

                string[] values = line.Split(Separator);
                if (!values.Any()) continue;

                if (dtable.Columns.Count == 0)
                {
                    if (!double.TryParse(values.First(), s_numberStyle, s_culturalInfo, out var _))
                    {
                        var uniqueNames = makeUniqueColumnNames(values.ToList());
                        foreach (var name in uniqueNames) dtable.Columns.Add(name.Trim());
                        continue;
                    }
                    for (int i = 0; i < values.Length; i++) dtable.Columns.Add(i.ToString());
                }
                dtable.Rows.Add(values);
                if (maxlines != null && dtable.Rows.Count > maxlines) break;
            }
            return dtable;
        }

        private DataTable ReadFile() => ReadFile(m_path, Separator, CulturalInfo, Comment, c_lines2read);
        /// <summary>
        /// Reads the file directly: leading comment lines are skipped, the first remaining line is
        /// header or data by the same number test, and later comment lines are skipped too. A null
        /// format falls back to the base culture.
        /// </summary>
        public static DataTable ReadFile(string path, char separator, IFormatProvider format = null, string comment = "#", int? maxlines = null)
        {
            DataTable dtable = new DataTable();
            FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read);
            using (StreamReader reader = new StreamReader(stream, System.Text.Encoding.Default))
            {
                string line = null;
                do
                {
                    line = reader.ReadLine();
                }
                while (line.StartsWith(comment));

                string[] values = line.Split(separator);
                if (values.Any() && !double.TryParse(values.First(), s_numberStyle, format ?? CsvReader.s_culturalInfo, out var _))
                {
                    // A first line whose first value is not a number is taken as the header.
                    foreach (var col in values) dtable.Columns.Add(col.Trim());
                }
                else
                {
                    for (int i = 0; i < values.Length; i++) dtable.Columns.Add(i.ToString());
                    dtable.Rows.Add(values);
                }
                for (; reader.Peek() > -1;)
                {
                    line = reader.ReadLine();
                    if (line.StartsWith(comment)) continue;

                    values = line.Split(separator);
                    dtable.Rows.Add(values);
                    if (maxlines != null && dtable.Rows.Count > maxlines) break;
                }
            }
            return dtable;
        }

        /// <summary>
        /// Station stays null when no station column is mapped; Point is already in internal units.
        /// </summary>
        class AxisCoordinate
        {
            public double? Station;
            public XYZ Point;
        }
        /// <summary>
        /// Column roles chosen in the dialog; DefineAxisPoints reads only the Station, X, Y and Z
        /// columns, so None columns are not read.
        /// </summary>
        public enum ColumnMap
        {
            None,
            Station,
            X,
            Y,
            Z
        }
        public enum ValueSeparator
        {
            Coma,
            Semicolon,
            Colon,
            EqualSign,
            Blank,
            Tabstop,
            UserDefined
        }
        public enum DecimalSeparator
        {
            Coma,
            Period,
            Apostrophe,
            UserDefined
        }
        /// <summary>
        /// Resource keys are built from the enum name, which is also passed as the second argument.
        /// </summary>
        public static string GetSeparatorName(ValueSeparator item) =>
            InfraResources.Instance.Provider.GetString($"SIX_CSV_SEPARATOR_{item.ToString()}", item.ToString());
        public static string GetDecimalSeparatorName(DecimalSeparator item) =>
            InfraResources.Instance.Provider.GetString($"SIX_CSV_DECIMAL_SEPARATOR_{item.ToString()}", item.ToString());
        public static string GetColumnMapName(ColumnMap item) =>
            InfraResources.Instance.Provider.GetString($"SIX_CSV_COLUMN_MAP_{item.ToString()}", item.ToString());
        /// <summary>
        /// UserDefined and any unlisted value map to an empty string.
        /// </summary>
        public static string GetSeparatorSymbol(ValueSeparator item)
        {
            switch (item)
            {
                case ValueSeparator.Blank: return " ";
                case ValueSeparator.Colon: return ":";
                case ValueSeparator.Coma: return ",";
                case ValueSeparator.EqualSign: return "=";
                case ValueSeparator.Semicolon: return ";";
                case ValueSeparator.Tabstop: return "\t";
                case ValueSeparator.UserDefined:
                default:
                    return string.Empty;
            }
        }
        public static string GetDecimalSymbol(DecimalSeparator item)
        {
            switch (item)
            {
                case DecimalSeparator.Coma: return ",";
                case DecimalSeparator.Period: return ".";
                case DecimalSeparator.Apostrophe: return "'";
                case DecimalSeparator.UserDefined:
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// Inverse of GetDecimalSymbol; any other string, including a multi-character one, maps to
        /// UserDefined.
        /// </summary>
        public static DecimalSeparator GetDecimalSeparator(string item)
        {
            switch (item)
            {
                case ",": return DecimalSeparator.Coma;
                case ".": return DecimalSeparator.Period;
                case "'": return DecimalSeparator.Apostrophe;
                default:
                    break;
            }
            return DecimalSeparator.UserDefined;
        }
        /// <summary>
        /// Columns SetupAlignment requires to be mapped; Station is optional.
        /// </summary>
        static readonly List<ColumnMap> RequiredColumnMapFields = new List<ColumnMap>
        {
            ColumnMap.X, ColumnMap.Y, ColumnMap.Z
        };
    }
}
