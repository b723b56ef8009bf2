using System.Windows.Controls;
using BrareRio.DBUtils;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Interaction logic for CrossSectionPointsControl.xaml: the cross section points of the elevation points creator.
  /// </summary>
  public partial class CrossSectionPointsControl : UserControl
  {
    private ElevationPointsData m_data;
    private readonly GenericTableControl<CrossSectionPointsTableContent> m_table = new GenericTableControl<CrossSectionPointsTableContent>();

    /// <summary>
    /// Setting Data also resets the DataContext, so bindings follow the new object; its points
    /// are made anew from the chosen profile.
    /// </summary>
    public ElevationPointsData Data
    {
      get { return m_data; }
      set { m_data = value; DataContext = m_data; updatePoints(); }
    }

    public CrossSectionPointsControl()
    {
      InitializeComponent();
      m_table.TableContent.CanUserAddRows = m_table.TableContent.CanUserDeleteRows = false;
      PointsTable.Content = m_table;
      m_data = new ElevationPointsData();
      DataContext = m_data;
    }

    /// <summary>
    /// One row a node of the profile's section, numbered as the elevation engine numbers them: the
    /// curves of the profile's family document in the order of their ids. Every point starts
    /// marked, named by its number.
    /// </summary>
    private void updatePoints()
    {
      var table = new SimpleTableData<CrossSectionPointsTableContent>();
      var profile = m_data.SelectedFamily;
      var familyDocument = profile == null ? null : new FamilyDocumentManager().editFamily(profile.Document, profile.Family);
      try
      {
        int count = familyDocument == null ? 0 : InfraExtension.defineSectionFromProfile(familyDocument)?.Curves.Count ?? 0;
        for (int i = 0; i < count; i++)
          table.Content.Add(new CrossSectionPointsTableContent { Id = i, Name = i.ToString(), Active = true });
      }
      finally
      {
        familyDocument?.Close(false);
      }
      m_data.ComponentData = table;
      m_table.Data = table;
    }
  }
}
