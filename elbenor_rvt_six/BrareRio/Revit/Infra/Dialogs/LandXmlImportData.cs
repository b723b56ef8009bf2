using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Settings of the LandXML axis import: the alignment chosen and the station range taken from it.
  /// Stations are held in internal units and shown in the length unit of the file.
  /// </summary>
  public class LandXmlImportData : ExternalAxisImportData
  {
    ObservableCollection<LandXmlAlignmentNode> m_alignments = new ObservableCollection<LandXmlAlignmentNode>();
    LandXmlAlignmentNode m_selectedAlignment;
    Func<XmlNode, Interval> m_getAlingmentRange;
    double m_stationStartValue;
    double m_stationEndValue;
    bool m_entireEntities;

    /// <summary>
    /// Length unit of the file.
    /// </summary>
    public DisplayUnitType Units { get; set; }

    /// <summary>
    /// Assigning a new list selects its first entry, or null when the list is null or empty.
    /// </summary>
    public ObservableCollection<LandXmlAlignmentNode> Alignments
    {
      get { return m_alignments; }
      set
      {
        m_alignments = value;
        SelectedAlignment = m_alignments?.FirstOrDefault();
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Selecting an alignment sets the station range to its whole domain, when the domain can be
    /// had.
    /// </summary>
    public LandXmlAlignmentNode SelectedAlignment
    {
      get { return m_selectedAlignment; }
      set
      {
        m_selectedAlignment = value;
        OnPropertyChanged();
        updateRange();
      }
    }

    /// <summary>
    /// Gives the station domain of an alignment node.
    /// </summary>
    public Func<XmlNode, Interval> GetAlingmentRange
    {
      get { return m_getAlingmentRange; }
      set { m_getAlingmentRange = value; updateRange(); }
    }

    public double StationStartValue
    {
      get { return m_stationStartValue; }
      set { m_stationStartValue = value; OnPropertyChanged(); OnPropertyChanged(nameof(StationStart)); }
    }

    public double StationEndValue
    {
      get { return m_stationEndValue; }
      set { m_stationEndValue = value; OnPropertyChanged(); OnPropertyChanged(nameof(StationEnd)); }
    }

    /// <summary>
    /// The start station as text in the unit of the file; text that is no number is ignored.
    /// </summary>
    public string StationStart
    {
      get { return toText(m_stationStartValue); }
      set { if (fromText(value, out double station)) StationStartValue = station; }
    }

    public string StationEnd
    {
      get { return toText(m_stationEndValue); }
      set { if (fromText(value, out double station)) StationEndValue = station; }
    }

    /// <summary>
    /// True keeps the whole curves that the station range touches instead of cutting them.
    /// </summary>
    public bool EntireEntities
    {
      get { return m_entireEntities; }
      set { m_entireEntities = value; OnPropertyChanged(); }
    }

    private void updateRange()
    {
      var node = m_selectedAlignment?.Node;
      if (node == null || m_getAlingmentRange == null)
        return;
      var range = m_getAlingmentRange(node);
      if (range == null)
        return;
      StationStartValue = range.I0;
      StationEndValue = range.I1;
    }

    private string toText(double station)
    {
      return UnitUtils.ConvertFromInternalUnits(station, Units).ToString(CultureInfo.CurrentCulture);
    }

    private bool fromText(string text, out double station)
    {
      station = 0.0;
      if (!double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out double value))
        return false;
      station = UnitUtils.ConvertToInternalUnits(value, Units);
      return true;
    }
  }
}
