using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace BrareRio.Analysis.Import.Dialogs
{
  /// <summary>
  /// Table that maps each source item to one of the targets offered for it.
  /// </summary>
  public partial class MappingTable : UserControl
  {
    /// <summary>
    /// The rows of a mapping table with the titles of its source and target columns.
    /// </summary>
    public class MappingTableData
    {
      public MappingTableData(string sourceTitle, string targetTitle)
      {
        SourceTitle = sourceTitle;
        TargetTitle = targetTitle;
        Items = new ObservableCollection<MappingItem>();
      }

      public string SourceTitle { get; }

      public string TargetTitle { get; }

      public ObservableCollection<MappingItem> Items { get; set; }
    }

    public MappingTable()
    {
      InitializeComponent();
    }

    /// <summary>
    /// The table shows the rows of the data it is given, and edits land in them.
    /// </summary>
    public MappingTableData Data
    {
      get { return DataContext as MappingTableData; }
      set
      {
        DataContext = value;
        sourceColumn.Header = value?.SourceTitle;
        targetColumn.Header = value?.TargetTitle;
      }
    }
  }
}
