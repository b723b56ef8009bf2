using System.Collections.Generic;
using System.Data;
using System.Linq;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Settings of the csv axis import: the lines read, the preview table, how values are separated
  /// and which column holds which coordinate.
  /// </summary>
  public class CsvImportData : ExternalAxisImportData
  {
    DataTable m_content;
    string m_fileName;
    DisplayUnitType m_selectedUnit = DisplayUnitType.DUT_METERS;
    DisplayUnitType m_elevationUnit = DisplayUnitType.DUT_METERS;
    CsvReader.ValueSeparator m_selectedSeparator = CsvReader.ValueSeparator.Semicolon;
    string m_separatorSymbol = CsvReader.GetSeparatorSymbol(CsvReader.ValueSeparator.Semicolon);
    CsvReader.DecimalSeparator m_selectedDecimalSeparator = CsvReader.DecimalSeparator.Period;
    string m_decimalSymbol = CsvReader.GetDecimalSymbol(CsvReader.DecimalSeparator.Period);
    // Kept as a flag, so that the data holds no WPF value; WarningLines shows it as a visibility.
    bool m_warningLines;

    /// <summary>
    /// All lines of the file, comments included.
    /// </summary>
    public List<string> Lines { get; set; } = new List<string>();

    /// <summary>
    /// The preview table; it gets one mapping row a column, each mapped to nothing.
    /// </summary>
    public DataTable Content
    {
      get { return m_content; }
      set
      {
        m_content = value;
        Columns = (value?.Columns.Cast<DataColumn>() ?? Enumerable.Empty<DataColumn>())
          .Select(column => new CsvColumnItem { Name = column.ColumnName }).ToList();
        OnPropertyChanged();
        OnPropertyChanged(nameof(Columns));
      }
    }

    /// <summary>
    /// The mapping rows, in the order of the table's columns.
    /// </summary>
    public List<CsvColumnItem> Columns { get; private set; } = new List<CsvColumnItem>();

    /// <summary>
    /// One mapping per column of the table, in the order of its columns.
    /// </summary>
    public List<CsvReader.ColumnMap> SelectedColumnItems => Columns.Select(column => column.Map).ToList();

    public string FileName
    {
      get { return m_fileName; }
      set { m_fileName = value; OnPropertyChanged(); }
    }

    /// <summary>
    /// Unit of the X and Y values and of the stations.
    /// </summary>
    public DisplayUnitType SelectedUnit
    {
      get { return m_selectedUnit; }
      set { m_selectedUnit = value; OnPropertyChanged(); }
    }

    /// <summary>
    /// Unit of the Z values.
    /// </summary>
    public DisplayUnitType ElevationUnit
    {
      get { return m_elevationUnit; }
      set { m_elevationUnit = value; OnPropertyChanged(); }
    }

    /// <summary>
    /// Choosing a separator sets its symbol; a user defined separator keeps the symbol given.
    /// </summary>
    public CsvReader.ValueSeparator SelectedSeparator
    {
      get { return m_selectedSeparator; }
      set
      {
        m_selectedSeparator = value;
        if (value != CsvReader.ValueSeparator.UserDefined)
          SeparatorSymbol = CsvReader.GetSeparatorSymbol(value);
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// A new symbol splits the lines anew into the preview and its mapping rows.
    /// </summary>
    public string SeparatorSymbol
    {
      get { return m_separatorSymbol; }
      set { m_separatorSymbol = value; OnPropertyChanged(); updateContent(); }
    }

    /// <summary>
    /// Choosing a decimal separator sets its symbol; a user defined one keeps the symbol given.
    /// </summary>
    public CsvReader.DecimalSeparator SelectedDecimalSeparator
    {
      get { return m_selectedDecimalSeparator; }
      set
      {
        m_selectedDecimalSeparator = value;
        if (value != CsvReader.DecimalSeparator.UserDefined)
          DecimalSymbol = CsvReader.GetDecimalSymbol(value);
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// The header is told from the first line by whether it reads as a number, so a new symbol
    /// splits the lines anew too.
    /// </summary>
    public string DecimalSymbol
    {
      get { return m_decimalSymbol; }
      set { m_decimalSymbol = value; OnPropertyChanged(); updateContent(); }
    }

    /// <summary>
    /// Visible when the preview table holds fewer rows than the file has lines.
    /// </summary>
    public System.Windows.Visibility WarningLines
    {
      get { return m_warningLines ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; }
      set { m_warningLines = value == System.Windows.Visibility.Visible; OnPropertyChanged(); }
    }

    private void updateContent()
    {
      if (Lines != null && Lines.Any())
        Content = CsvReader.BuildTable(this);
    }
  }
}
