/*
 * Collects the settings for importing an external model file into the open Revit document and
 * turns them into option and mapping data. The constructor picks a base folder from the source
 * file, or from the Revit document path, and passes one shared options object to the settings,
 * alignment, element-mapping and tendon child controls. Each edit to the source-file text box
 * refreshes three things in order: the material table, then the tendon table built from the new
 * material dictionary, then the placements read from a .cdb file. An accepted close is blocked
 * until the source file passes basic path checks. getData then copies each control's current table
 * into the mapping set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using BrareRio.Revit.Infra.Dialogs;
using static BrareRio.Revit.Common;
using System.IO;
using System.Collections.ObjectModel;
using BrareRio.DB;
using System.ComponentModel;
using System.Windows;

namespace BrareRio.Analysis.Import.Dialogs
{
  /// <summary>
  /// Interaction logic for ImportModelWindow.xaml
  /// </summary>
  public partial class ImportModelWindow : InfraWindowBase
  {
    /// <summary>
    /// Class used as the datacontext for the GUI
    /// </summary>
    public class ImportModelItem
    {
      /// <summary>
      /// Collection of import options
      /// </summary>
      public CabdModel.ImportOptions Options { get; set; }

      /// <summary>
      /// Collection of mappings
      /// </summary>
      public CabdModel.MappingSet MappingCollection { get; set; }

      /// <summary>
      /// Standard constructor
      /// </summary>
      public ImportModelItem()
      {
        // The default constructor starts with empty options and an empty mapping set, so neither
        // property is null.
        Options = new CabdModel.ImportOptions();
        MappingCollection = new CabdModel.MappingSet();
      }

      /// <summary>
      /// Copy constructor
      /// </summary>
      /// <param name="other"></param>
      public ImportModelItem( ImportModelItem other)
      {
        // Builds new instances from the other item's options and mapping set, so this item does
        // not hold the same references; a null argument throws a NullReferenceException here.
        Options = new CabdModel.ImportOptions(other.Options);
        MappingCollection = new CabdModel.MappingSet(other.MappingCollection);
      }
    }

    #region Members

    private UIDocument m_UIDocument;
    private Document m_revitDocument;
    /// <summary>
    /// The Options object inside m_data is the same instance held by DataContext, GeneralSettings,
    /// AligmentOptions and the element-mapping item, so an edit made through any of them is seen by
    /// all.
    /// </summary>
    private ImportModelItem m_data;
    private MaterialSystem m_matSys;
    private TendonManager m_prestresSys;
    private string m_basePath;

    #endregion

    /// <summary>
    /// Standard constructor
    /// </summary>
    /// <param name="uiDoc"></param>
    public ImportModelWindow(UIDocument uiDoc, CabdModel.ImportOptions ops = null)
    {
      m_UIDocument = uiDoc;
      // A null uiDoc throws here, before any control is set up.
      m_revitDocument = uiDoc.Document;
      m_matSys = new MaterialSystem(m_revitDocument, false);
      m_prestresSys = new TendonManager(m_revitDocument, false);

      IsClosed = false;

      // Runs before any named child control is used below, since the rest of the constructor reads
      // and assigns them directly.
      Initialize();

      m_data = new ImportModelItem();
      // A caller-supplied options object is used and edited in place rather than copied; null gets
      // fresh defaults.
      m_data.Options = ops == null ? new CabdModel.ImportOptions() : ops;

      // For example, a SourceFile of C:\data\m.cdb gives C:\data; an empty SourceFile in an
      // unsaved Revit document, whose PathName is empty, gives an empty string.
      string basePath = string.IsNullOrEmpty(m_data.Options.SourceFile)
                      ? string.IsNullOrEmpty(m_revitDocument.PathName)
                        ? string.Empty
                        : Path.GetDirectoryName(m_revitDocument.PathName)
                      : Path.GetDirectoryName(m_data.Options.SourceFile);

      m_basePath = basePath;

      DataContext = m_data.Options;
      GeneralSettings.Options = m_data.Options;
      GeneralSettings.setBasePath(m_basePath);
      // UpdateMapping reads m_data.Options.SourceFile rather than the text box, so the refreshed
      // tables follow whatever value the options hold when the event fires.
      GeneralSettings.CDBFile.TextChanged += UpdateMapping;

      AligmentOptions.Options = m_data.Options;
      // Unlike updateAvailablePlacements, this passes on the null result for a missing, blank or
      // non-.cdb source file without checking it.
      AligmentOptions.setPlacements(getAvailablePlacements());

      // Mapping.Data must be set first, because the tendon table on the next line is built from
      // its material dictionary.
      Mapping.Data = getElementMappingData();
      TendonOptions.Data = getTendonMappingData(MaterialSystem.toDictionary(Mapping.Data.MaterialMappingData));
    }

    /// <summary>
    /// Initialise method.
    /// </summary>
    protected override void DelegateInitializeComponent()
    {
      InitializeComponent();
    }

    #region GUI

    /// <summary>
    /// Window closing event
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnWindowClosing(object sender, CancelEventArgs e)
    {
      // When DialogResult is null or false, the window closes with no checks and IsClosed stays
      // false.
      if (DialogResult != null)
      {
        // Check the dialog result
        if ((bool)DialogResult)
        {
          // Check that a file name is given
          if (string.IsNullOrWhiteSpace(m_data.Options.SourceFile))
          {
            // Cancelling keeps the dialog open without showing any message, so the user only sees
            // that OK did nothing.
            e.Cancel = true;
            return;
          }

          // Try and reject being offline and updates failing.
          if(!Directory.Exists(Path.GetDirectoryName(m_data.Options.SourceFile)) && !m_data.Options.SourceFile.Contains(s_webBridge))
          {
            // A bare file name gives an empty directory, which Directory.Exists rejects, so such a
            // path is kept open too unless it contains the s_webBridge marker (a case-sensitive
            // match).
            e.Cancel = true;
            return;
          }

          // This is the only place IsClosed becomes true, so it marks an accepted and checked
          // close.
          IsClosed = true;
        }
      }
    }

    #endregion

    #region Accossor Methods

    /// <summary>
    /// Collect the mapping data
    /// </summary>
    /// <returns></returns>
    public ImportModelItem getData()
    {
      // Bake categories
      m_data.MappingCollection.ElementCategories = MaterialSystem.toDictionary(Mapping.Data.CategoryMappingData);

      // Bake materials 
      m_data.MappingCollection.Materials = MaterialSystem.toDictionary(Mapping.Data.MaterialMappingData);

      // Bake prestress defintions
      m_data.MappingCollection.PrestresSystems = TendonManager.toDictionary(TendonOptions.Data.PrestressSystemMappingData);

      // Bake the placement definitions 
      m_data.MappingCollection.ImportPlacements = AligmentOptions.getExportPlacements();

      // Returns the window's own m_data, not a copy; each call overwrites the same mapping set
      // with the controls' current tables.
      return m_data;
    }

    #endregion

    #region Mapping Updates

    /// <summary>
    /// Update the mapping tables when input file changes
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void UpdateMapping(object sender, EventArgs e)
    {
      // Update material mapping
      UpdateMaterialMapping();

      // Update prestress system mapping
      UpdateTendonMapping(MaterialSystem.toDictionary(Mapping.Data.MaterialMappingData));

      // Update available
      updateAvailablePlacements();
    }

    /// <summary>
    /// Update Material Mapping Table
    /// </summary>
    private void UpdateMaterialMapping()
    {
      // A null table leaves the previous material mapping in place rather than clearing it.
      MappingTable.MappingTableData updateTable = m_matSys.getMaterialMapping(m_data.Options.SourceFile);

      if (updateTable == null)
      {
        return;
      }

      // Update material mapping
      ElementMapping.ElementMappingItem item = Mapping.Data;

      item.MaterialMappingData = updateTable;

      // The same instance is assigned back so the Data setter runs again; the item itself was
      // already changed in place.
      Mapping.Data = item;
    }

    /// <summary>
    /// Initializes the element mapping structure.
    /// </summary>
    private ElementMapping.ElementMappingItem getElementMappingData()
    {
      ElementMapping.ElementMappingItem item = new ElementMapping.ElementMappingItem();

      // Category rows are rebuilt from the fixed list each time, while the material table is
      // replaced only when the source file yields one.
      item.CategoryMappingData = getCategoryMapping();
      item.Options = m_data.Options;

      MappingTable.MappingTableData materialTable = m_matSys.getMaterialMapping(m_data.Options.SourceFile);

      // Reset the material mappping 
      if (materialTable != null)
        item.MaterialMappingData = materialTable;

      return item;
    }

    /// <summary>
    /// Initializes mapping for element categories.
    /// </summary>
    /// <returns></returns>
    private MappingTable.MappingTableData getCategoryMapping()
    {
      // The two arguments are the column headings for the source side and the target side.
      MappingTable.MappingTableData categoryMapping = new MappingTable.MappingTableData("BrareRio Element Type", "Revit Category");

      // Each row pairs an import element type with the set of Revit categories it may map to and a
      // preselected category. If the preselected value is not in that set, the MappingItem
      // constructor falls back to the first value the HashSet enumerates. For example, the Cable
      // row preselects -2001354, which s_categoriesBeam lists, so it is kept.
      categoryMapping.Items = new ObservableCollection<MappingItem>()
      {
        new MappingItem(new MappingIdentifier((int)Export.ElementType.Beam_NoEcc,        "Centric Beams"),          s_categoriesBeam,   (int)BuiltInCategory.OST_StructuralFraming  ),
        new MappingItem(new MappingIdentifier((int)Export.ElementType.Beam_Ecc,          "Excentric Beams"),        s_categoriesBeam,   (int)BuiltInCategory.OST_StructuralFraming  ),
        new MappingItem(new MappingIdentifier((int)Export.ElementType.Column_NoEcc,      "Centric Columns"),        s_categoriesColumn, (int)BuiltInCategory.OST_StructuralColumns  ),
        new MappingItem(new MappingIdentifier((int)Export.ElementType.Column_Ecc,        "Excentric Columns"),      s_categoriesColumn, (int)BuiltInCategory.OST_StructuralColumns  ),
        new MappingItem(new MappingIdentifier((int)Export.ElementType.Truss,             "Truss Elements"),         s_categoriesBeam,   -2009600                                    ),
        new MappingItem(new MappingIdentifier((int)Export.ElementType.Cable,             "Cable Elements"),         s_categoriesBeam,   -2001354                                    )
      };

      return categoryMapping;
    }

    /// <summary>
    /// Initialize prestress system mapping structure
    /// </summary>
    /// <returns></returns>
    private TendonMapping.TendonMappingItem getTendonMappingData(System.Collections.Generic.Dictionary<int, int> matData = null)
    {
      TendonMapping.TendonMappingItem item = new TendonMapping.TendonMappingItem();

      // Get mapping data from the model.
      MappingTable.MappingTableData sourceData = m_prestresSys.getTendonMapping(m_data.Options.SourceFile, matData);

      // With no source data the item keeps its default, empty tendon table.
      if (sourceData != null)
      {
        item.PrestressSystemMappingData = sourceData;
      }

      return item;
    }

    /// <summary>
    /// Initialize update prestress system mapping structure
    /// </summary>
    /// <returns></returns>
    private void UpdateTendonMapping(System.Collections.Generic.Dictionary<int, int> matData)
    {
      // Get mapping data from the model.
      MappingTable.MappingTableData sourceData = m_prestresSys.getTendonMapping(m_data.Options.SourceFile, matData);

      // Keeps the existing tendon table when the new source yields nothing.
      if (sourceData == null)
      {
        return;
      }

      TendonMapping.TendonMappingItem item = TendonOptions.Data;
      item.PrestressSystemMappingData = sourceData;
      TendonOptions.Data = item;
    }

    #endregion

    #region Placement Updates

    /// <summary>
    /// Update the available placements for this model
    /// </summary>
    private void updateAvailablePlacements()
    {
      ObservableCollection<AlignmentOptions.PlacementItem> placements = getAvailablePlacements();

      // A null result keeps the placements shown before, so switching to an unsupported file does
      // not clear them.
      if (placements == null)
      {
        return;
      }

      AligmentOptions.setPlacements(placements);
    }

    /// <summary>
    /// Get available placements from the model
    /// </summary>
    private ObservableCollection<AlignmentOptions.PlacementItem> getAvailablePlacements()
    {
      string sourceFile = m_data.Options.SourceFile;
      // The extension is lower-cased first, so a path ending in .CDB is accepted; the file must
      // also exist on disk, so a path that is not a local file returns null.
      if (string.IsNullOrWhiteSpace(sourceFile) || System.IO.Path.GetExtension(sourceFile).ToLower() != ".cdb" || !System.IO.File.Exists(sourceFile))
      {
        return null;  // Not supported yet
      }

      // Get the placement information
      Dictionary<string, List<CdbPlacement>> placements = getCdbPlacements(sourceFile);
      if (placements == null || !placements.Any())
      {
        // An open or read failure in getCdbPlacements has already shown an error dialog, so in
        // those cases this warning is logged as well.
        Application.Instance.logWarning($"Cannot get any placement from cdb: {sourceFile}");
        return null;
      }

      // Build the placement collection
      ObservableCollection<AlignmentOptions.PlacementItem> placementItems = new ObservableCollection<AlignmentOptions.PlacementItem>();

      // Flattens the per-axis lists into one collection; each item carries its axis key, so two
      // axes with the same placement ID give two separate rows.
      foreach (KeyValuePair<string, List<CdbPlacement>> axisPlacements in placements)
      {
        foreach (CdbPlacement item in axisPlacements.Value)
        {
          // A blank ID would leave both Name and Uid empty, so such entries are dropped.
          if (string.IsNullOrWhiteSpace(item.Id))
          {
            // Don't export placements without an ID
            continue;
          }
          // Every new placement starts marked for export, and the ID is used as both its display
          // name and its unique key.
          AlignmentOptions.PlacementItem newItem = new AlignmentOptions.PlacementItem()
          {
            Axis = axisPlacements.Key,
            Name = item.Id,
            Uid = item.Id,
            Export = true,
            Station = item.Station,
          };

          placementItems.Add(newItem);
        }
      }

      return placementItems;
    }

    /// <summary>
    /// Get the placements from the cdb file path
    /// </summary>
    /// <param name="cdbFile"></param>
    /// <returns></returns>
    private Dictionary<string, List<CdbPlacement>> getCdbPlacements(string cdbFile)
    {
      // The using block disposes the file handle on every return path, including the early error
      // returns.
      using (FileCdb cdb = new FileCdb())
      {
        CdbError err = ((ICdb)cdb).open(cdbFile);
        if (err != CdbError.Ok)
        {
          BrareRio.Revit.Common.showErrorMsg("Cannot Open cdb file.", "CDB Manager", string.Format("Error = {0}\n{1}", err, getCdbErrorMessage(err)), "");
          return null;
        }
        // The index is read before the system-info check so that the error message below can
        // report it.
        int icd_max = ((ICdb)cdb).getIndex();

        if (!CdbHelper.hasSystemInfoData(cdb))
        {
          showErrorMsg(string.Format("No data found in cdb file. \nicd = {0}", icd_max), "CDB Manager", "", "");
          return null;
        }

        // A file that has system info but a zero or negative index falls through to the null
        // return with no dialog, which the caller then logs as a warning.
        if(icd_max > 0)
        {
          SystemCdb s = new SystemCdb(cdb);
          var ret = s.getPlacements();
          return ret;
        }

      }

      return null;
    }
    #endregion

    /// <summary>
    /// Implementation of checking if window is closed and return data
    /// </summary>
    public bool IsClosed { get; set; }
    
    #region Constants

    /// <summary>
    /// Source paths that contain this marker skip the local-folder check in OnWindowClosing.
    /// </summary>
    private static readonly string s_webBridge = "webbridge.example";

    /// <summary>
    /// These are the allowed target categories for the beam-type rows, including the truss and
    /// cable rows; the numeric entries are kept as they stand.
    /// </summary>
    private static readonly HashSet<int> s_categoriesBeam    = new HashSet<int>() { (int)BuiltInCategory.OST_StructuralFraming,
                                                                           (int)BuiltInCategory.OST_GenericModel,
                                                                           (int)BuiltInCategory.OST_StructuralFoundation,
                                                                           (int)BuiltInCategory.OST_StructuralTruss,
                                                                           -2001354,
                                                                           -2006137,
                                                                           -2006134,
                                                                           -2006133,
                                                                           -2006135,
                                                                           -2006131,
                                                                           -2006136
                                                                         };

    /// <summary>
    /// These are the allowed targets for the column rows; several values also appear in
    /// s_categoriesBeam, so beams and columns can map to the same category.
    /// </summary>
    private static readonly HashSet<int> s_categoriesColumn  = new HashSet<int>() { (int)BuiltInCategory.OST_StructuralColumns,
                                                                           (int)BuiltInCategory.OST_StructuralFraming, 
                                                                           (int)BuiltInCategory.OST_GenericModel,
                                                                           (int)BuiltInCategory.OST_StructuralFoundation,
                                                                           -2006131,
                                                                           -2006130,
                                                                           -2006138,
                                                                           -2006132,
                                                                           -2006136
                                                                         };

    #endregion
  }
}
