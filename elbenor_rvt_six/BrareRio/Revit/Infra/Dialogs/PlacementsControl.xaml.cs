using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Interaction logic for PlacementsControl.xaml: the placements of an axis and their mode.
  /// </summary>
  public partial class PlacementsControl : UserControl
  {
    private PlacementsInAxisData m_data;

    /// <summary>
    /// Raised when a setting of the placements changes, such as their orientation mode.
    /// </summary>
    public event Action OnModeChanged;

    /// <summary>
    /// The value must not be null; the table gets its rows.
    /// </summary>
    public PlacementsInAxisData Data
    {
      get { return m_data; }
      set
      {
        if (m_data != null)
          m_data.PropertyChanged -= onDataPropertyChanged;
        m_data = value;
        DataContext = m_data;
        paramTable.Data = m_data.Parameters;
        m_data.PropertyChanged += onDataPropertyChanged;
      }
    }

    public PlacementsControl()
    {
      InitializeComponent();
    }

    private void onDataPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      OnModeChanged?.Invoke();
    }
  }
}
