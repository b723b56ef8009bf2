/*
 * Hosts the parapet settings editor and binds its DataContext to a ParapetData, either a new one
 * or one passed in.
 */
using System.Windows.Controls;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Interaktionslogik für ucParapetControl.xaml
  /// </summary>
  public partial class ParapetControl : UserControl
  {
    private ParapetData m_data;

    public ParapetData Data
    {
      get
      {
        return m_data;
      }
      set
      {
        m_data = value;
        DataContext = m_data;
        // Only this setter passes the data on to the child Fammily control; the constructors set
        // just the DataContext.
        Fammily.Data = m_data;
      }
    }

    public ParapetControl()
    {
      InitializeComponent();
      m_data = new ParapetData();
      DataContext = m_data;
    }

    public ParapetControl(ParapetData dat)
    {
      InitializeComponent();
      m_data = dat;
      DataContext = m_data;

    }
  }
}
