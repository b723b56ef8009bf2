/*
 * Holds the parapet settings: an offset, an interpolation distance, a construction-point flag and
 * a material choice. The two lengths are stored as doubles and shown as text. The text is
 * formatted and parsed with the Revit Units of the active document; these units are read when the
 * object is built and read again lazily after deserialization. The material index is kept in range
 * when read, so SelectedMaterial can use it directly.
 */
using Autodesk.Revit.DB;
using BrareRio.Utils;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Application = BrareRio.Application;
using Math = System.Math;

namespace BrareRio.Revit.Infra.Dialogs
{
  [Serializable]
  public class ParapetData : FamilyInteractionData
  {
    private double m_offset = 0.0;
    private bool m_useConstructionPoint = false;
    private double m_interDist = 0.0;

    [NonSerialized]
    private Autodesk.Revit.DB.Units m_units;

    /// <summary>
    /// The index is serialized but the material list is not, so after deserialization the index may
    /// point past the list; the MaterialIndex getter covers that case.
    /// </summary>
    public int m_materialIndex = 0;
    [NonSerialized]
    private ObservableCollection<Tuple<int, Material>> m_materials = new ObservableCollection<Tuple<int, Material>>();

    internal ParapetData()
    {
      m_units = Application.Instance.RevitDocument.GetUnits();
      m_offset = BrareRio.Utils.Units.m2ft(1.0);
      m_interDist = BrareRio.Utils.Units.m2ft(0.5);
      m_useConstructionPoint = false;
    }


    #region Properties
    public double OffsetValue { get { return m_offset; } }

    public string Offset
    {
      get { return BrareRio.Revit.UnitFormatHelper.Format(getUnits(), UnitType.UT_Length, m_offset, true, true); }  // Gets the user's preferred Valued formatted under their preferred display units
      set
      {
        // When parsing fails, the stored offset keeps its previous value.
        double offset;
        if (BrareRio.Revit.UnitFormatHelper.TryParse(getUnits(), Autodesk.Revit.DB.UnitType.UT_Length, value, out offset))
          m_offset = offset;
        // The change is announced even when parsing fails, so a bound view reads the formatted
        // previous value again.
        this.OnPropertyChanged("Offset");
      }  // Sets the user's preferred Valued formatted under their preferred display units

    }

    public double InterpolationDistance { get { return m_interDist; } }

    public string InterDist
    {
      get { return BrareRio.Revit.UnitFormatHelper.Format(getUnits(), UnitType.UT_Length,m_interDist, true, true); }  // Gets the user's preferred Valued formatted under their preferred display units

      set
      {
        double interDist;
        // Text that cannot be parsed leaves the stored distance unchanged.
        if (BrareRio.Revit.UnitFormatHelper.TryParse(getUnits(), Autodesk.Revit.DB.UnitType.UT_Length, value, out interDist))
          m_interDist = interDist;
        this.OnPropertyChanged("InterpolationDistance");
      }  // Sets the user's preferred Valued formatted under their preferred display units

    }

    public bool UseConstructionPoint
    {
      get { return m_useConstructionPoint; }
      set
      {
        m_useConstructionPoint = value;
        this.OnPropertyChanged("UseConstructionPoint");
      }
    }

    public ObservableCollection<Tuple<int, Material>> Materials
    {
      get { return m_materials; }
      set
      {
        m_materials = value;
        // A new list always starts at its first material.
        MaterialIndex = 0;
        this.OnPropertyChanged("Materials");
      }
    }

    public int MaterialIndex
    {
      get
      {
        // An index outside the list reads as 0. For example, a stored 5 with three materials
        // returns 0.
        if (m_materialIndex >= 0 && Materials != null && m_materialIndex < Materials.Count)
        {
          return m_materialIndex;
        }
        return 0;
      }
      set
      {
        // Negative input is clamped, so -1 is stored as 0.
        m_materialIndex = Math.Max(value, 0);
        this.OnPropertyChanged("MaterialIndex");
      }
    }

    public Material SelectedMaterial
    {
      get
      {
        // A null or empty list has no selection. Otherwise MaterialIndex is already in range.
        if(Materials==null || !Materials.Any())
        {
          return null;
        }

        return Materials[MaterialIndex].Item2;
      }
    }

    #endregion

    #region Helper
    /// <summary>
    /// Fetches the document units on first use and caches them for later calls.
    /// </summary>
    private Autodesk.Revit.DB.Units getUnits()
    {
      if (m_units == null)
      {
        m_units = Application.Instance.RevitDocument.GetUnits();
      }
      return m_units;
    }
    #endregion




    public static readonly string Sof_Key = "BRARERIO_PARAPET_DATA_SETTINGS";
  }
}
