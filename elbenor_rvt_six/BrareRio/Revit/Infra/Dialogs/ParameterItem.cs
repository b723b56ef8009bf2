using Autodesk.Revit.DB;
using BrareRio.Revit;
using BrareRio.Utils;
using System;
using System.ComponentModel;
using Units = Autodesk.Revit.DB.Units;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Holds one family parameter for the table. The value is kept in internal units and is shown and
  /// parsed using the document's units.
  /// </summary>
  public class ParameterItem : INotifyPropertyChanged
  {
    private double m_value;
    private Units m_units;
    private Autodesk.Revit.DB.UnitType m_unitType;

    public string ParamName { get; set; }
    
    public ParameterItem()
    {
      ParamName = string.Empty;
      m_value = 0;
    }

    /// <summary>
    /// The unit type defaults to length when none is given.
    /// </summary>
    public ParameterItem(string source, double val, Autodesk.Revit.DB.UnitType unit = Autodesk.Revit.DB.UnitType.UT_Length)
    {
      ParamName = source;
      m_value = val;
      m_unitType = unit; 
    }

    /// <summary>
    /// Provides parameter value in internal units (read only)
    /// </summary>
    public double ParamValue
    {
        get
        {
            return m_value;
        }
    }

    /// <summary>
    /// Provides formated value of the parameter. If user attempts to change the value String is parsed and internal value updated. 
    /// </summary>
    public string ParamValueString
    {
      get
      {
        return UnitFormatHelper.Format(getUnits(), m_unitType, m_value, true, true);
      }

      set
      {
        // The change is announced whether or not parsing succeeded, so the display refreshes from
        // whatever m_value now holds.
        double parsed;
        if (UnitFormatHelper.TryParse(getUnits(),m_unitType, value, out parsed))
          m_value = parsed;
        this.NotifyPropertyChanged("ParamValueString");
      }
    }

    /// <summary>
    /// Provides document formating options
    /// </summary>
    private Units getUnits()
    {
      // The units are taken once from the Revit document and cached for the life of the item.
      if (m_units == null)
        m_units = Application.Instance.RevitDocument.GetUnits();
      return m_units;
    }
    
    public event PropertyChangedEventHandler PropertyChanged;
            
    void NotifyPropertyChanged(String info)
    {
        if (PropertyChanged != null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(info));
        }
    }

  }
}
