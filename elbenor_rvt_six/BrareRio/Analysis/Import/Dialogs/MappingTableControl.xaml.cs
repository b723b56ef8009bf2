using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace BrareRio.Analysis.Import.Dialogs
{
  /// <summary>
  /// Mapping item for GUI table
  /// </summary>
  public class MappingItem : INotifyPropertyChanged
  {
    /// <summary>
    /// Source Identifier
    /// </summary>
    public MappingIdentifier Source { get; set; }

    /// <summary>
    /// Selected target and available targets
    /// </summary>
    private int m_target;
    /// <summary>
    /// Assigning Target does not check the value against TargetItems.
    /// </summary>
    public HashSet<int> TargetItems { get; set; }

    /// <summary>
    /// Default constructor
    /// </summary>
    public MappingItem()
    {
      Source = new MappingIdentifier(0, null);
      m_target = 0;
      TargetItems = new HashSet<int>();
    }

    /// <summary>
    /// Custom constructor for specifying identifier, available targets and selected target
    /// </summary>
    /// <param name="source"></param>
    /// <param name="items"></param>
    /// <param name="selected"></param>
    public MappingItem(MappingIdentifier source, HashSet<int> items, int? selected = null)
    {
      Source = source;
      // The selected value is used only if items contains it. Otherwise the first element the set
      // enumerates is used, or 0 when the set is empty. A null items set throws.
      m_target = (selected.HasValue && items.Contains((int)selected)) ? m_target = (int)selected : System.Linq.Enumerable.FirstOrDefault(items);
      TargetItems = items;
    }

    /// <summary>
    /// Target property getter and setter
    /// </summary>
    public int Target
    {
      get { return m_target; }
      set
      {
        m_target = value;
        // Only Target raises a change notification, so replacing Source or TargetItems does not
        // refresh the UI.
        NotifyPropertyChanged("Target");
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void NotifyPropertyChanged(string info)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
    }

  }
}
