/*
 * Holds the bindable state of a WPF user control, which is two flags and a mode chosen from a
 * fixed list, and hosts that control. The control makes the data object its DataContext, so XAML
 * bindings read and write the properties. Each setter raises PropertyChanged so those bindings
 * refresh. Assigning the Data property swaps in a new instance and rebinds the control to it.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace BrareRio.Revit.Infra.Dialogs
{
  [Serializable]
  public class AxisFromCurveData : System.ComponentModel.INotifyPropertyChanged
  {
    public static readonly string Sof_Key = "BRARERIO_AXIS_FROM_CURVE_DATA";

    /// <summary>
    /// Both flags start false, and SelectedMode stays at the enum's default value until it is set.
    /// </summary>
    internal AxisFromCurveData()
    {
      m_UpdateExisting = false;
      m_CanUpdate = false;
    }

    /// <summary>
    /// This is the list offered for SelectedMode, and its setter matches against it, so adding
    /// items here widens what the setter accepts.
    /// </summary>
    public ObservableCollection<ParametrizationMode> ParameterizationItems { get; set; } = new ObservableCollection<ParametrizationMode>
    {
    ParametrizationMode.DistanceOnCurve,ParametrizationMode.HorizontalProjection
    };
    
    // some behaviour stuff
    bool m_CanUpdate;
    public bool CanUpdate
    {
      get { return m_CanUpdate; }
      set { m_CanUpdate = value; OnPropertyChanged("CanUpdate"); }
    }

    bool m_UpdateExisting;
    public bool UpdateExisting
    {
      get { return m_UpdateExisting; }
      set { m_UpdateExisting = value; OnPropertyChanged("UpdateExisting"); }
    }

    ParametrizationMode m_SelectedMode;
    public ParametrizationMode SelectedMode
    {
      get { return m_SelectedMode; }
      set
      {
        // A value not in ParameterizationItems makes FirstOrDefault return the enum's default
        // value, so an unlisted mode is replaced rather than stored.
        m_SelectedMode = ParameterizationItems.FirstOrDefault(it => it == value);
        OnPropertyChanged("SelectedMode");
      }
    }

    /// <summary>
    /// The field target keeps the handler list, which holds binding subscribers, out of
    /// serialization of this Serializable class.
    /// </summary>
    [field: NonSerialized]
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }
  }

  /// <summary>
  /// Interaction logic for AxisFromCurveControl.xaml
  /// </summary>
  public partial class AxisFromCurveControl : UserControl 
  {
    AxisFromCurveData m_data;

    public AxisFromCurveData Data
    {
      get { return m_data; }
      set { m_data = value; this.DataContext = m_data; }
    }

    public AxisFromCurveControl()
    {
      InitializeComponent();
      m_data = new AxisFromCurveData();
      this.DataContext = m_data;
    }

    public AxisFromCurveControl(AxisFromCurveData dat)
    {
      InitializeComponent();
      m_data = dat;
      this.DataContext = m_data;
    }
  }
}
