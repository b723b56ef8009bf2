/*
 * Wraps a SpanDefinition for binding: each setter writes through to it and raises PropertyChanged
 * with its own name. RawData returns that same definition, so edits made through the item are
 * already in it.
 */
using System;
using BrareRio.Revit.Geometry;

namespace BrareRio.Revit.Infra.Dialogs
{
  [Serializable]
  public class SpanItem : DataNotifyPropertyBase
  {
    #region member
    private SpanDefinition m_raw;
    private String m_gsystem;
    #endregion

    public SpanItem() : base()
    {
      m_raw = new SpanDefinition();
    }

    public SpanItem(SpanDefinition data)
      : base()
    {
      m_raw = data;
    }

    /// <summary>
    /// systemLabel overrides only the displayed GirderSystem value; GirderSystemId still reads and
    /// writes the definition.
    /// </summary>
    public SpanItem(SpanDefinition data, string systemLabel = null) : base()
    {
      m_raw = data;
      m_gsystem = systemLabel;
    }

    public DistributionRule Layout
    {
      get
      {
        return m_raw.Layout;
      }
      set
      {
        m_raw.Layout = value;
        OnPropertyChanged("Layout");
      }
    }

    public string AxisId
    {
      get
      {
        return m_raw.AxisId;
      }
      set
      {
        m_raw.AxisId = value;
        OnPropertyChanged("AxisId");
      }
    }

    public string Axis
    {
      get
      {
        return m_raw.AxisLabel;
      }
      set
      {
        m_raw.AxisLabel = value;
        OnPropertyChanged("Axis");
      }
    }

    public string Id
    {
      get
      {
        return m_raw.Id;
      }

      set
      {
        m_raw.Id = value;
        OnPropertyChanged("Id");
      }
    }

    public string Name
    {
      get
      {
        // Read-only label joining the start and end placement ids with a dash; it raises no
        // notification when either placement changes.
        return $"{m_raw.PlacementIdAtStart}-{m_raw.PlacementIdAtEnd}";
      }
    }

    public PlacementId PlacementAtStart
    {
      get
      {
        return m_raw.PlacementIdAtStart;
      }
      set
      {
        m_raw.PlacementIdAtStart = value;
        OnPropertyChanged("PlacementAtStart");
      }
    }

    public PlacementId PlacementAtEnd
    {
      get
      {
        return m_raw.PlacementIdAtEnd;
      }
      set
      {
        m_raw.PlacementIdAtEnd = value;
        OnPropertyChanged("PlacementAtEnd");
      }
    }

    public double StationAtStart
    {
      get
      {
        return m_raw.StationAtStart;
      }
      set
      {
        m_raw.StationAtStart = value;
        OnPropertyChanged("StationAtStart");
      }
    }

    public double StationAtEnd
    {
      get
      {
        return m_raw.StationAtEnd;
      }
      set
      {
        m_raw.StationAtEnd = value;
        OnPropertyChanged("StationAtEnd");
      }
    }

    public string GirderSystem
    {
      get
      {
        // Shows the label given to the constructor or setter when one is set, otherwise the
        // definition's GirderSystemId; setting it leaves the definition unchanged.
        return m_gsystem ?? m_raw.GirderSystemId;
      }
      set
      {
        m_gsystem = value;
        OnPropertyChanged("GirderSystem");
      }
    }

    /// <summary>
    /// the unique identifier for the girder system
    /// </summary>
    public string GirderSystemId
    {
      get
      {
        return m_raw.GirderSystemId;
      }
      set
      {
        m_raw.GirderSystemId = value;
        OnPropertyChanged("GirderSystemId");
      }
    }

    public SpanDefinition RawData()
    {
      return m_raw;
    }
  }
}
