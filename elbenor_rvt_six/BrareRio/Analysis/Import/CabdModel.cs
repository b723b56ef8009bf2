using System;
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
    /// How the import brings the structural elements in: as direct shapes of their solids, as the
    /// wire frame of their axes and section outlines, or as a parametric model of adaptive
    /// components.
    /// </summary>
    public enum ModelImportMode
    {
      DirectShapes,
      WireFrame,
      ParametricModel
    }

    /// <summary>
    /// What the import of an analysis model reads: its source file (an analysis database or a
    /// bridge geometry file), the mode it builds the elements in and the cross section mode of the
    /// parametric model. The dialogs bind to it, so a change is notified.
    /// </summary>
    public class ImportOptions : INotifyPropertyChanged
    {
      private string m_sourceFile;
      private ModelImportMode m_mode;
      private ParametricCrossSectionMode m_crossSectionMode;

      public ImportOptions()
      {
        m_sourceFile = string.Empty;
      }

      public ImportOptions(ImportOptions other)
      {
        m_sourceFile = other.SourceFile;
        m_mode = other.Mode;
        m_crossSectionMode = other.CrossSectionMode;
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

      public ModelImportMode Mode
      {
        get { return m_mode; }
        set
        {
          m_mode = value;
          // Every mode's radio button follows.
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }
      }

      /// <summary>
      /// The dialog's radio buttons, one for each mode: checking one chooses its mode.
      /// </summary>
      public bool ImportDirectShapes
      {
        get { return m_mode == ModelImportMode.DirectShapes; }
        set { if (value) Mode = ModelImportMode.DirectShapes; }
      }

      public bool ImportWireFrame
      {
        get { return m_mode == ModelImportMode.WireFrame; }
        set { if (value) Mode = ModelImportMode.WireFrame; }
      }

      public bool ImportParametricModel
      {
        get { return m_mode == ModelImportMode.ParametricModel; }
        set { if (value) Mode = ModelImportMode.ParametricModel; }
      }

      public ParametricCrossSectionMode CrossSectionMode
      {
        get { return m_crossSectionMode; }
        set
        {
          m_crossSectionMode = value;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CrossSectionMode)));
        }
      }

      /// <summary>
      /// The cross section modes the dialog offers.
      /// </summary>
      public Array CrossSectionModes => Enum.GetValues(typeof(ParametricCrossSectionMode));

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
