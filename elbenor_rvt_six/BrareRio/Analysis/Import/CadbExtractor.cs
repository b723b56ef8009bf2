using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Bond;
using Bond.Protocols;
using BrareRio.DB;
using brarerio.model.bridge;
using brarerio.model.geometry;

namespace BrareRio.Analysis.Import
{
  /// <summary>
  /// Reads the model of an analysis database and writes it as a bridge geometry file (JSON of a
  /// BridgeDataList) that the import reads.
  ///
  /// An axis is kept under c_axisKwh, its packed id as low key, as the record IFCurve3d.writeCdb
  /// writes (little-endian; a string is its length as int and its UTF-8 bytes; reals are floats):
  /// type; id; local Z (3); domain (2); the count of curve points, then each point's station, x, y,
  /// z; the count of placements, then each placement's uid, id, station, type (int), layout
  /// direction and 3 rotations; the count of variable points, then each point's variable name,
  /// station, progression (int), unit (int), value and inclination. Lengths are in metres; a value
  /// of 0 stands for none. The axis is handed on as its points, the domain's start as the plan
  /// station and each point's station in the elevation view, so it keeps its stationing.
  /// </summary>
  public class CadbExtractor
  {
    /// <summary>
    /// What the extraction reads: only the axes with their placements and variables.
    /// </summary>
    public enum ExtractOption
    {
      AxesOnly
    }

    public const int c_axisKwh = 3;

    private readonly Document m_document;

    public CadbExtractor(Document document, string source)
    {
      m_document = document;
      Source = source;
      CdbSystem = new FileCdb();
    }

    /// <summary>
    /// The analysis database read.
    /// </summary>
    public string Source { get; }

    /// <summary>
    /// The analysis database, left open after the extraction for the caller to close.
    /// </summary>
    public FileCdb CdbSystem { get; }

    /// <summary>
    /// The bridge geometry file written by the last extraction; null before.
    /// </summary>
    public string JsonFile { get; private set; }

    /// <summary>
    /// The conversion of the model's coordinates into the document; set by the extraction.
    /// </summary>
    public ISystemConverter Converter { get; private set; }

    /// <summary>
    /// Reads the axes of the analysis database and writes them to jsonFile. False when the source
    /// does not exist or cannot be opened; a database without axes gives a file without axes.
    /// </summary>
    public bool extractCabdData(ExtractOption option, string jsonFile)
    {
      if (!File.Exists(Source) || CdbSystem.open(Source) != CdbError.NONE)
        return false;

      var model = new BridgeDataList();
      CdbRawDataHelper.readRecords(CdbSystem, c_axisKwh, (kwl, reader) => model.bridge_data.datalist.Add(readAxis(reader)));

      Converter = SystemConverter.create(m_document, XYZ.BasisZ, CabdModel.getCoordinateSystem(m_document));

      using (var stream = new FileStream(jsonFile, FileMode.Create))
      {
        var writer = new SimpleJsonWriter(stream);
        Serialize.To(writer, model);
        writer.Flush();
      }
      JsonFile = jsonFile;
      return true;
    }

    internal static BridgeExtrusionData readAxis(BinaryReader reader)
    {
      var axis = new BridgeExtrusionData();
      string readString() => Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32()));

      reader.ReadInt32();
      axis.uid = readString();
      reader.ReadBytes(3 * sizeof(float));
      axis.axis_curve.geometry.plan_view.station = reader.ReadSingle();
      reader.ReadSingle();

      // Each point's station is kept with its height as a point of the elevation view.
      for (int count = reader.ReadInt32(); count > 0; count--)
      {
        var station = reader.ReadSingle();
        axis.axis_curve.points.Add(new Point3d { x = reader.ReadSingle(), y = reader.ReadSingle(), z = reader.ReadSingle() });
        axis.axis_curve.geometry.elevation_view.points.Add(new ElevationViewPoint { station = station, height = axis.axis_curve.points.Last().z });
      }

      for (int count = reader.ReadInt32(); count > 0; count--)
      {
        var placement = new brarerio.model.bridge.Placement { uid = readString(), id = readString(), station = reader.ReadSingle() };
        placement.type = (brarerio.model.bridge.Type)reader.ReadInt32();
        placement.layout_direction = reader.ReadSingle();
        placement.local_xform.x = reader.ReadSingle();
        placement.local_xform.y = reader.ReadSingle();
        placement.local_xform.z = reader.ReadSingle();
        axis.placements.Add(placement);
      }

      // Each point of a variable comes on its own; the points are gathered by the variable's name.
      for (int count = reader.ReadInt32(); count > 0; count--)
      {
        string name = readString();
        var point = new VariableProgression { station = reader.ReadSingle(), progression = (Progression)reader.ReadInt32() };
        int unit = reader.ReadInt32();
        point.value = reader.ReadSingle();
        point.inclination = reader.ReadSingle();
        var variable = axis.variables.FirstOrDefault(v => v.name == name);
        if (variable == null)
        {
          variable = new Variable { name = name, unit = unit };
          axis.variables.Add(variable);
        }
        variable.points.Add(point);
      }
      return axis;
    }
  }
}
