/*
 * Binds a CsvImportData to the csv import settings view and fills its combo boxes with the
 * separators, decimal marks, column mappings, positions and length units to choose from; setting
 * Data swaps the bound object.
 */
using System.Windows.Controls;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Interaction logic for CsvImportControl.xaml: the settings of the csv axis import, the
  /// preview and the mapping of its columns.
  /// </summary>
  public partial class CsvImportControl : UserControl
  {
    private CsvImportData m_data;

    public CsvImportData Data
    {
      get { return m_data; }
      set { m_data = value; DataContext = m_data; }
    }

    public CsvImportControl()
    {
      InitializeComponent();
      SeparatorBox.ItemsSource = EnumNames.items<CsvReader.ValueSeparator>(CsvReader.GetSeparatorName);
      DecimalBox.ItemsSource = EnumNames.items<CsvReader.DecimalSeparator>(CsvReader.GetDecimalSeparatorName);
      // Kept as a resource under the key ColumnMaps rather than set on a single box.
      Resources["ColumnMaps"] = EnumNames.items<CsvReader.ColumnMap>(CsvReader.GetColumnMapName);
      PositionBox.ItemsSource = EnumNames.items<AlignmentPosition>();
      // Both unit boxes share one array, so horizontal and elevation units offer the same five
      // choices.
      UnitBox.ItemsSource = ElevationUnitBox.ItemsSource = new[] { DisplayUnitType.DUT_METERS, DisplayUnitType.DUT_CENTIMETERS,
        DisplayUnitType.DUT_MILLIMETERS, DisplayUnitType.DUT_DECIMAL_FEET, DisplayUnitType.DUT_DECIMAL_INCHES };
      // Until Data is set, the bindings read the defaults of a new data object.
      m_data = new CsvImportData();
      DataContext = m_data;
    }
  }
}
