using System.Collections.Generic;
using System.ComponentModel;
using Autodesk.Revit.DB;
using BrareRio.DB;

namespace BrareRio.Analysis.Import
{
  /// <summary>
  /// The analysis model as the import and the component generation take it into Revit: the
  /// coordinate system its coordinates are given in, what the import reads and maps, and the
  /// options of the parametric model built from it.
  /// </summary>
  public static class CabdModel
  {
    /// <summary>
    /// What the import of an analysis model reads: its source file (an analysis database or a
    /// bridge geometry file). The dialogs bind to it, so a change is notified.
    /// </summary>
    public class ImportOptions : INotifyPropertyChanged
    {
      private string m_sourceFile;

      public ImportOptions()
      {
        m_sourceFile = string.Empty;
      }

      public ImportOptions(ImportOptions other)
      {
        m_sourceFile = other.SourceFile;
      }

      public string SourceFile
      {
        get { return m_sourceFile; }
        set
        {
          m_sourceFile = value;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SourceFile)));
        }
      }

      public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// The mappings an import applies: source element type, material and prestressing system
    /// numbers to the Revit category, material and prestressing system chosen for them, and the
    /// ids of the placements to take over.
    /// </summary>
    public class MappingSet
    {
      public MappingSet()
      {
        ElementCategories = new Dictionary<int, int>();
        Materials = new Dictionary<int, int>();
        PrestresSystems = new Dictionary<int, int>();
        ImportPlacements = new List<string>();
      }

      public MappingSet(MappingSet other)
      {
        ElementCategories = new Dictionary<int, int>(other.ElementCategories);
        Materials = new Dictionary<int, int>(other.Materials);
        PrestresSystems = new Dictionary<int, int>(other.PrestresSystems);
        ImportPlacements = new List<string>(other.ImportPlacements);
      }

      public Dictionary<int, int> ElementCategories { get; set; }

      public Dictionary<int, int> Materials { get; set; }

      public Dictionary<int, int> PrestresSystems { get; set; }

      public List<string> ImportPlacements { get; set; }
    }

    /// <summary>
    /// How a parametric cross section family references its points: by reference points, by model
    /// curves, or by reference points hosted on planes.
    /// </summary>
    public enum ParametricCrossSectionMode
    {
      ReferencePoints,
      ModelCurves,
      ReferencePointPlanes
    }

    /// <summary>
    /// Options of the parametric (adaptive) model built for structural elements: whether the
    /// elements of an axis are combined into one family, whether existing elements are updated
    /// rather than new ones named, how cross sections are referenced and the material given.
    /// </summary>
    public class ParametricModelImportOptions
    {
      public bool CombineElements { get; set; }

      public bool UpdateElements { get; set; }

      public ParametricCrossSectionMode CrossSectionMode { get; set; } = ParametricCrossSectionMode.ReferencePoints;

      public Material Material { get; set; }
    }

    /// <summary>
    /// The system the analysis model's coordinates are taken in: a family works in its own
    /// coordinates, a project in its shared (survey) coordinates.
    /// </summary>
    public static CoordinateSystemType getCoordinateSystem(Document document)
    {
      return document.IsFamilyDocument ? CoordinateSystemType.CST_WORK : CoordinateSystemType.Shared;
    }
  }
}
