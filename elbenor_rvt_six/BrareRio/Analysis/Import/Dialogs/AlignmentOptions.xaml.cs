using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;

namespace BrareRio.Analysis.Import.Dialogs
{
  /// <summary>
  /// Lists the placements of the axes of a model and lets the user choose the ones to take over.
  /// </summary>
  public partial class AlignmentOptions : UserControl
  {
    /// <summary>
    /// A placement on an axis, named by its axis, its name and its unique id. Export tells whether
    /// it is taken over; a supplementary placement is one added to the axis's own placements.
    /// </summary>
    [System.Serializable]
    public class PlacementItem
    {
      public string Axis { get; set; }

      public string Name { get; set; }

      public string Uid { get; set; }

      public double Station { get; set; }

      public bool Export { get; set; }

      public bool IsSuplementary { get; set; }
    }

    private ObservableCollection<PlacementItem> m_placements = new ObservableCollection<PlacementItem>();

    public AlignmentOptions()
    {
      InitializeComponent();
      placementTable.ItemsSource = m_placements;
    }

    /// <summary>
    /// The import options the placements are chosen for.
    /// </summary>
    public CabdModel.ImportOptions Options { get; set; }

    /// <summary>
    /// Shows the given placements in place of the earlier ones.
    /// </summary>
    public void setPlacements(ObservableCollection<PlacementItem> placements)
    {
      m_placements = placements ?? new ObservableCollection<PlacementItem>();
      placementTable.ItemsSource = m_placements;
    }

    /// <summary>
    /// The ids of the placements marked for export, in the order shown.
    /// </summary>
    public List<string> getExportPlacements()
    {
      return m_placements.Where(pl => pl.Export).Select(pl => pl.Uid).ToList();
    }
  }
}
