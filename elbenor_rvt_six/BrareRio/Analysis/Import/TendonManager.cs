using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Analysis.Import.Dialogs;

namespace BrareRio.Analysis.Import
{
  /// <summary>
  /// The prestressing systems of an analysis database and the mapping of each to the material of
  /// the document its tendons get.
  /// </summary>
  public class TendonManager
  {
    /// <summary>
    /// Prestressing systems are kept in the analysis database under this high key, the system
    /// number as low key: the name (string, UTF-8), then the number of its material (int).
    /// </summary>
    public const int c_prestressSystemKwh = 4;

    private readonly MaterialSystem m_materials;

    /// <summary>
    /// transactionRequired is handed on to the material system of the document.
    /// </summary>
    public TendonManager(Document document, bool transactionRequired)
    {
      m_materials = new MaterialSystem(document, transactionRequired);
    }

    /// <summary>
    /// One row for each prestressing system of the analysis database at sourceFile, offering the
    /// structural materials of the document and preselecting the one its material is mapped to in
    /// matData (analysis material number to material id). Null when the file is not an existing
    /// analysis database or cannot be opened.
    /// </summary>
    public MappingTable.MappingTableData getTendonMapping(string sourceFile, Dictionary<int, int> matData = null)
    {
      return MaterialSystem.readMappingTable(sourceFile, c_prestressSystemKwh, "BrareRio Prestressing System", m_materials.getStructuralMaterials(), reader =>
      {
        var name = reader.ReadString();
        var material = reader.ReadInt32();
        int? selected = null;
        if (matData != null && matData.TryGetValue(material, out int target))
          selected = target;
        return (name, selected);
      });
    }

    /// <summary>
    /// The system number of each row to its selected material id.
    /// </summary>
    public static Dictionary<int, int> toDictionary(MappingTable.MappingTableData data)
    {
      return MaterialSystem.toDictionary(data);
    }
  }
}
