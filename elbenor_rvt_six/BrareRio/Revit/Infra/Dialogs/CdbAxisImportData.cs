using System.Linq;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Implementation of the generic data class
  /// </summary>
  public class CdbAxisImportData : ExternalAxisImportData
  {
    internal CdbAxisImportData()
    {
    }

    // some behaviour stuff
    CdbAxisReader.AxisSourceData m_SelectedAlignment;

    ObservableCollection<CdbAxisReader.AxisSourceData> m_alignments = new ObservableCollection<CdbAxisReader.AxisSourceData>();

    /// <summary>
    /// Assigning a new list selects its first entry, or null when the list is null or empty.
    /// </summary>
    public ObservableCollection<CdbAxisReader.AxisSourceData> Alignments
    {
      get { return m_alignments; }
      set
      {
        m_alignments = value;
        // The selection is set before the Alignments change notice is raised.
        SelectedAlignment = m_alignments?.FirstOrDefault();
        OnPropertyChanged("Alignments");
      }
    }

    public CdbAxisReader.AxisSourceData SelectedAlignment
    {
      get { return m_SelectedAlignment; }
      set
      {
        m_SelectedAlignment = value;
        OnPropertyChanged("SelectedAlignment");
      }
    }
  }

  /// <summary>
  /// Interaction logic for CdbAxisImportControl.xaml
  /// </summary>
  public partial class CdbAxisImportControl : UserControl
  {
    CdbAxisImportData m_data;

    /// <summary>
    /// Setting Data also resets the DataContext, so bindings follow the new object.
    /// </summary>
    public CdbAxisImportData Data
    {
      get { return m_data; }
      set { m_data = value; this.DataContext = m_data; }
    }

    public CdbAxisImportControl()
    {
      InitializeComponent();
      m_data = new CdbAxisImportData();
      this.DataContext = m_data;
    }

    public CdbAxisImportControl(CdbAxisImportData dat)
    {
      InitializeComponent();
      m_data = dat;
      this.DataContext = m_data;
    }

    #region Eventhandler

    /// <summary>
    /// Makes the headers of listview dynamic with auto width.
    /// </summary>
    /// <param name="sender">The list view</param>
    /// <param name="e">The size change</param>
    private void ListViewSizeChanged(object sender, SizeChangedEventArgs e)
    {
      var listview = sender as ListView;
      var gridView = listview.View as GridView;
      // The scrollbar width is kept free so the columns fit without a horizontal scrollbar.
      // Example: 400 wide minus 17 leaves 383; with one column that column gets 383.
      var actualWidth = listview.ActualWidth - SystemParameters.VerticalScrollBarWidth;
      var newColWidth = actualWidth / gridView.Columns.Count;
      for (var i = 0; i < gridView.Columns.Count; i++)
      {
        gridView.Columns[i].Width = newColWidth;
      }
    }

    /// <summary>
    /// Sets the window result if doubleclick on item and "ok" is possible.
    /// </summary>
    /// <param name="sender">The clicked item</param>
    /// <param name="e">The mouse event</param>
    private void OnMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      // Ignored when nothing is selected, so the dialog never closes with an empty choice.
      if (m_data == null || m_data.SelectedAlignment == null) return;

      var win = Window.GetWindow(this);
      // Setting DialogResult closes the window, which only works for a window shown as a dialog.
      if (win == null) return;

      win.DialogResult = true;
    }
    #endregion
  }
}
