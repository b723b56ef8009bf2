using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Analysis.Import.Dialogs;
using BrareRio.DB;
using BrareRio.DBUtils;
using BrareRio.Revit;

namespace BrareRio.Analysis.Import
{
  /// <summary>
  /// The materials of a document as the analysis model uses them: the structural ones, the one
  /// matching a material of another document, and the mapping of the materials of an analysis
  /// database to them.
  /// </summary>
  public class MaterialSystem
  {
    /// <summary>
    /// Materials are kept in the analysis database under this high key, the material number as
    /// low key: the name, then the definition of the material (strings, UTF-8).
    /// </summary>
    public const int c_materialKwh = 1;

    private readonly Document m_document;
    private readonly bool m_transactionRequired;

    /// <summary>
    /// With transactionRequired a material is created in a transaction of its own.
    /// </summary>
    public MaterialSystem(Document document, bool transactionRequired)
    {
      m_document = document;
      m_transactionRequired = transactionRequired;
    }

    /// <summary>
    /// The materials of the document that have structural properties, by name.
    /// </summary>
    public List<Material> getStructuralMaterials()
    {
      return m_document.collectElements<Material>()
        .Where(m => MaterialHelper.getMaterialProperties(m, out MaterialProperties properties))
        .OrderBy(m => m.Name).ToList();
    }

    /// <summary>
    /// The material of the document named as the source; a material of that name and colour is
    /// created when there is none.
    /// </summary>
    public ElementId getMatchingMaterial(Material source)
    {
      var match = Common.getElement<Material>(m_document, source.Name);
      if (match != null)
        return match.Id;

      Transaction transaction = null;
      if (m_transactionRequired)
      {
        transaction = new Transaction(m_document, "Create Material");
        transaction.Start();
      }
      var id = Material.Create(m_document, source.Name);
      m_document.getElement<Material>(id).Color = source.Color;
      if (transaction != null)
      {
        transaction.Commit();
        transaction.Dispose();
      }
      return id;
    }

    /// <summary>
    /// One row for each material of the analysis database at sourceFile, offering the structural
    /// materials of the document and preselecting the one of the same name. Null when the file is
    /// not an existing analysis database or cannot be opened.
    /// </summary>
    public MappingTable.MappingTableData getMaterialMapping(string sourceFile)
    {
      var materials = getStructuralMaterials();
      return readMappingTable(sourceFile, c_materialKwh, "BrareRio Material", materials, reader =>
      {
        var name = reader.ReadString();
        return (name, materials.FirstOrDefault(m => m.Name == name)?.Id.IntegerValue);
      });
    }

    /// <summary>
    /// One row for each record under kwh of the analysis database at sourceFile, in the order of
    /// the record numbers, offering the targets; readRow reads a record's name and the target it
    /// preselects. Null when the file is not an existing analysis database or cannot be opened.
    /// </summary>
    internal static MappingTable.MappingTableData readMappingTable(string sourceFile, int kwh, string sourceTitle,
      List<Material> targetMaterials, System.Func<BinaryReader, (string name, int? selected)> readRow)
    {
      if (string.IsNullOrWhiteSpace(sourceFile) || Path.GetExtension(sourceFile).ToLower() != ".cdb" || !File.Exists(sourceFile))
        return null;

      var targets = new HashSet<int>(targetMaterials.Select(m => m.Id.IntegerValue));
      var table = new MappingTable.MappingTableData(sourceTitle, "Revit Material");
      using (var cdb = new FileCdb())
      {
        if (cdb.open(sourceFile) != CdbError.NONE)
          return null;

        CdbRawDataHelper.readRecords(cdb, kwh, (number, reader) =>
        {
          (string name, int? selected) row = readRow(reader);
          table.Items.Add(new MappingItem(new MappingIdentifier(number, row.name), new HashSet<int>(targets), row.selected));
        });
      }
      return table;
    }

    /// <summary>
    /// The source number of each row to its selected target.
    /// </summary>
    public static Dictionary<int, int> toDictionary(MappingTable.MappingTableData data)
    {
      return data.Items.ToDictionary(item => item.Source.Id, item => item.Target);
    }
  }
}
