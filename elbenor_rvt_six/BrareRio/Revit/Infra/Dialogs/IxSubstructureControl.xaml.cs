using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using BrareRio.DBUtils;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Interaction logic for IxSubstructureControl.xaml: the settings of the substructure creator.
  /// </summary>
  public partial class IxSubstructureControl : UserControl
  {
    private SubstructureCreatorData m_data;
    private readonly GenericTableControl<SubstructureTableContent> m_table = new GenericTableControl<SubstructureTableContent>();

    /// <summary>
    /// Setting Data also resets the DataContext, so bindings follow the new object; the
    /// parameter rows are made anew from its family, and again whenever another one is chosen.
    /// </summary>
    public SubstructureCreatorData Data
    {
      get { return m_data; }
      set
      {
        if (m_data != null)
          m_data.PropertyChanged -= onDataPropertyChanged;
        m_data = value;
        DataContext = m_data;
        FamilyBox.Data = m_data;
        PlacementOptions.setPlacements(m_data.Placements);
        m_data.PropertyChanged += onDataPropertyChanged;
        updateParameters();
      }
    }

    public IxSubstructureControl()
    {
      InitializeComponent();
      m_table.TableContent.CanUserAddRows = m_table.TableContent.CanUserDeleteRows = false;
      ParameterTable.Content = m_table;
      m_data = new SubstructureCreatorData();
      DataContext = m_data;
    }

    private void onDataPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(SubstructureCreatorData.SelectedFamily))
        updateParameters();
    }

    /// <summary>
    /// As FamilyControl lists them: the parameters of the chosen type's family that can be
    /// evaluated and have a value in the type, with that value.
    /// </summary>
    private void updateParameters()
    {
      var table = new SimpleTableData<SubstructureTableContent>();
      var symbol = m_data.SelectedFamily;
      var familyDocument = symbol == null ? null : new FamilyDocumentManager().editFamily(symbol.Document, symbol.Family);
      try
      {
        var manager = familyDocument?.FamilyManager;
        var type = manager == null ? null : manager.getFamilyType(symbol) ?? manager.CurrentType;
        foreach (var parameter in type == null ? Enumerable.Empty<Autodesk.Revit.DB.FamilyParameter>() : manager.GetParameters())
        {
          if (!parameter.IsValid4Evaluation() || !type.HasValue(parameter))
            continue;
          var row = new SubstructureTableContent { Parameter = parameter.Definition.Name, UnitType = parameter.Definition.UnitType };
          row.RawData().Value = type.AsDouble(parameter).Value;
          table.Content.Add(row);
        }
      }
      finally
      {
        familyDocument?.Close(false);
      }
      m_data.SubstructureData = table;
      m_table.Data = table;
    }
  }
}
