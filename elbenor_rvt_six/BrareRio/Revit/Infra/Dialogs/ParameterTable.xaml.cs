/*
 * Shows parameter rows in a list view with equal-width columns, and raises OnParameterChanged with
 * a row's name and value when that row's text box changes. Each constructor, and the Data setter,
 * binds both the control's DataContext and the list view to one ParameterTableData and shows that
 * object's Items collection.
 */
namespace BrareRio.Revit.Infra.Dialogs
{
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;

  /// <summary>
  /// Interaktionslogik für ParameterTable.xaml
  /// </summary>
  public partial class ParameterTable : UserControl
  {
    private ParameterTableData m_data;

    public delegate void ParameterUpdate(string parameter, double value);

    public event ParameterUpdate OnParameterChanged;


    public class ParameterTableData
    {
      public ObservableCollection<ParameterItem> Items { get; set; }
      public string HeaderFrom { get; set; }
      public string HeaderTo { get; set; }

      /// <summary>
      /// Items stays null here, so a table built with this constructor has a list view with no item
      /// source.
      /// </summary>
      public ParameterTableData(string header0 = "Parameter", string header1 = "Value")
      {
        HeaderFrom = header0;
        HeaderTo = header1;
      }

      /// <summary>
      /// The copy shares the same Items collection with the original, so a row added through either
      /// one appears in both.
      /// </summary>
      public ParameterTableData(ParameterTableData other)
      {
        HeaderFrom = other.HeaderFrom;
        HeaderTo = other.HeaderTo;
        Items = other.Items;

      }
    }

    public ParameterTableData Data
    {
      get
      {
        return m_data;
      }
      // The value must be non-null, because the setter reads its Items.
      set
      {
        m_data = value;
        DataContext = m_data;
        listView_mapping.DataContext = m_data;
        listView_mapping.ItemsSource = m_data.Items;
      }
    }

    public ParameterTable()
    {
      InitializeComponent();
      m_data = new ParameterTableData();
      DataContext = m_data;
      listView_mapping.DataContext = m_data;
      listView_mapping.ItemsSource = m_data.Items;
    }

    public ParameterTable(ParameterTableData data)
    {
      InitializeComponent();
      m_data = data;
      DataContext = m_data;
      listView_mapping.DataContext = m_data;
      listView_mapping.ItemsSource = m_data.Items;
    }

    /// <summary>
    /// Splits the space left after the vertical scrollbar evenly between the columns. For example,
    /// a width of 417 with a 17-wide scrollbar and two columns gives each column 200.
    /// </summary>
    private void ListView_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      var view = sender as ListView;
      var gridView = view.View as GridView;

      var width = view.ActualWidth - SystemParameters.VerticalScrollBarWidth;
      var column = width / gridView.Columns.Count;

      for (int i = 0; i < gridView.Columns.Count; i++)
        gridView.Columns[i].Width = column;
    }

    /// <summary>
    /// Text changes whose sender is not a TextBox, or whose row context is not a ParameterItem, are
    /// ignored. With no subscribers, nothing is raised.
    /// </summary>
    private void OnTextChanged(object sender, RoutedEventArgs e)
    {
      var src = sender as TextBox;
      if (src == null)
        return;

      var item = src.DataContext as ParameterItem;
      if (item == null)
        return;

      OnParameterChanged?.Invoke(item.ParamName, item.ParamValue);
    }
  }
}
