using System.Windows.Controls;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Interaction logic for IxViewPlanControl.xaml: the settings of the plan view created for an axis.
  /// </summary>
  public partial class IxViewPlanControl : UserControl
  {
    private ViewPlanData m_data;

    /// <summary>
    /// Setting Data also resets the DataContext, so bindings follow the new object.
    /// </summary>
    public ViewPlanData Data
    {
      get { return m_data; }
      set { m_data = value; DataContext = m_data; }
    }

    public IxViewPlanControl()
    {
      InitializeComponent();
      m_data = new ViewPlanData();
      DataContext = m_data;
    }
  }
}
