using System.Windows;
using System.Windows.Controls;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Interaction logic for IxViewPlanWindow.xaml
  /// </summary>
  public partial class IxViewPlanWindow : InfraWindowBase
  {
    /// <summary>
    /// Configuration data for a view plan.
    /// </summary>
    private ViewPlanData m_data;

    public ViewPlanData Data
    {
      get { return m_data; }
      // Keeps the bindings and the embedded panel on the same instance.
      set { m_data = value; DataContext = m_data; ViewPlanItem.Data = m_data; }
    }

    /// <summary>
    /// Default c'tor with access to an optional set of data.
    /// </summary>
    public IxViewPlanWindow(ViewPlanData source = null)
    {
      // A null source gives fresh defaults.
      this.m_data = source ?? new ViewPlanData();

      Initialize();

      // Assigned after Initialize, since the setter writes to ViewPlanItem, an element declared in
      // the XAML.
      Data = m_data;
    }

    protected override void DelegateInitializeComponent()
    {
      InitializeComponent();
    }
  }
}
