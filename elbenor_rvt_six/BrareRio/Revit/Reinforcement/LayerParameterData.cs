/*
 * Holds reinforcement layer names keyed by relative location, one dictionary for rebar and one for
 * fabric sheets. Each has a matching dictionary of bool flags, and a separate name and flag cover
 * an undefined layer. The constructor creates the four dictionaries and fills them with defaults.
 * isValid reports whether every expected location has a name. The class is marked Serializable, so
 * an instance can be written and read back as a whole.
 */
using System;
using System.Collections.Generic;

namespace BrareRio.Revit.Reinforcement {
  [Serializable]
  public class LayerParameterData {
    /// <summary>
    /// A field initializer runs before the constructor body, so every new instance starts with 2
    /// here.
    /// </summary>
    public int m_version = 2;

    public Dictionary<ReinforcementHelper.RelativeLocation, string> RebarLayers;
    public Dictionary<ReinforcementHelper.RelativeLocation, string> FabricSheetLayers;
    public string UndefinedLayer;

    /// <summary>
    /// Uses the same keys as the name dictionaries, and every default is false.
    /// </summary>
    public Dictionary<ReinforcementHelper.RelativeLocation, bool> RebarLayersCheck;
    public Dictionary<ReinforcementHelper.RelativeLocation, bool> FabricSheetLayersCheck;
    public bool UndefinedLayerCheck;

    public LayerParameterData() {
      RebarLayers = new Dictionary<ReinforcementHelper.RelativeLocation, string>();
      FabricSheetLayers = new Dictionary<ReinforcementHelper.RelativeLocation, string>();
      RebarLayersCheck = new Dictionary<ReinforcementHelper.RelativeLocation, bool>();
      FabricSheetLayersCheck = new Dictionary<ReinforcementHelper.RelativeLocation, bool>();

      // The dictionaries must exist before initializeDefaultLayers writes to them, or the indexer
      // would throw NullReferenceException.
      initializeDefaultLayers();
    }

    private void initializeDefaultLayers() {
      RebarLayers[ReinforcementHelper.RelativeLocation.T1] = "T1";
      RebarLayers[ReinforcementHelper.RelativeLocation.T2] = "T2";
      RebarLayers[ReinforcementHelper.RelativeLocation.B1] = "B1";
      RebarLayers[ReinforcementHelper.RelativeLocation.B2] = "B2";
      // The interior and exterior rebar names use other letters than their enum members: I1 gets
      // "N1" and E1 gets "F1".
      RebarLayers[ReinforcementHelper.RelativeLocation.I1] = "N1";
      RebarLayers[ReinforcementHelper.RelativeLocation.I2] = "N2";
      RebarLayers[ReinforcementHelper.RelativeLocation.E1] = "F1";
      RebarLayers[ReinforcementHelper.RelativeLocation.E2] = "F2";

      // Fabric sheets get one unnumbered name per side, for example Top gets "T".
      FabricSheetLayers[ReinforcementHelper.RelativeLocation.Top] = "T";
      FabricSheetLayers[ReinforcementHelper.RelativeLocation.Bottom] = "B";
      FabricSheetLayers[ReinforcementHelper.RelativeLocation.Interior] = "N";
      FabricSheetLayers[ReinforcementHelper.RelativeLocation.Exterior] = "F";


      RebarLayersCheck[ReinforcementHelper.RelativeLocation.T1] = false;
      RebarLayersCheck[ReinforcementHelper.RelativeLocation.T2] = false;
      RebarLayersCheck[ReinforcementHelper.RelativeLocation.B1] = false;
      RebarLayersCheck[ReinforcementHelper.RelativeLocation.B2] = false;
      RebarLayersCheck[ReinforcementHelper.RelativeLocation.I1] = false;
      RebarLayersCheck[ReinforcementHelper.RelativeLocation.I2] = false;
      RebarLayersCheck[ReinforcementHelper.RelativeLocation.E1] = false;
      RebarLayersCheck[ReinforcementHelper.RelativeLocation.E2] = false;

      FabricSheetLayersCheck[ReinforcementHelper.RelativeLocation.Top] = false;
      FabricSheetLayersCheck[ReinforcementHelper.RelativeLocation.Bottom] = false;
      FabricSheetLayersCheck[ReinforcementHelper.RelativeLocation.Interior] = false;
      FabricSheetLayersCheck[ReinforcementHelper.RelativeLocation.Exterior] = false;

      UndefinedLayer = String.Empty;

      UndefinedLayerCheck = false;
    }

    /// <summary>
    /// Returns true only when RebarLayers holds all eight rebar keys and FabricSheetLayers holds
    /// all four sides. Values, the flag dictionaries and UndefinedLayer are not checked, so an
    /// empty name still passes. A new instance passes, a replaced dictionary missing a key fails,
    /// and a null dictionary throws.
    /// </summary>
    public bool isValid() {
      return RebarLayers.ContainsKey(ReinforcementHelper.RelativeLocation.T1) &&
             RebarLayers.ContainsKey(ReinforcementHelper.RelativeLocation.T2) &&
             RebarLayers.ContainsKey(ReinforcementHelper.RelativeLocation.B1) &&
             RebarLayers.ContainsKey(ReinforcementHelper.RelativeLocation.B2) &&
             RebarLayers.ContainsKey(ReinforcementHelper.RelativeLocation.I1) &&
             RebarLayers.ContainsKey(ReinforcementHelper.RelativeLocation.I2) &&
             RebarLayers.ContainsKey(ReinforcementHelper.RelativeLocation.E1) &&
             RebarLayers.ContainsKey(ReinforcementHelper.RelativeLocation.E2) &&
             FabricSheetLayers.ContainsKey(ReinforcementHelper.RelativeLocation.Top) &&
             FabricSheetLayers.ContainsKey(ReinforcementHelper.RelativeLocation.Bottom) &&
             FabricSheetLayers.ContainsKey(ReinforcementHelper.RelativeLocation.Interior) &&
             FabricSheetLayers.ContainsKey(ReinforcementHelper.RelativeLocation.Exterior);
    }
  }
}
