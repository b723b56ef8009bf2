/*
 * Holds the user settings for generating a cross-beam system, serialized under a fixed key. Each
 * instance gets a new Guid id and starts with no axis or family symbol chosen, rotations applied,
 * and a default spacing layout.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BrareRio.Revit.Geometry;
using BrareRio.Utils;
using Units = BrareRio.Utils.Units;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Holds all user definitions for the generation of a new cross-beam system
    /// </summary>
    [Serializable]
    public class CrossBeamSystemDefinition
    {
        public CrossBeamSystemDefinition()
        {
            Id = Guid.NewGuid().ToString();
            // InvalidId marks the main, start and end axes as not yet assigned.
            AxisId = AxisModeler.InvalidId;
            StartAxisId = AxisModeler.InvalidId;
            EndAxisId = AxisModeler.InvalidId;
            FamilyName = string.Empty;
            SymbolName = string.Empty;
            // -1 stands for no symbol chosen, paired with the empty family and symbol names.
            SymbolId = -1;
            ApplyRotations = true;

            // Distance is given in metres and converted with m2ft, so the default is two items
            // spaced 2.5 m apart, expressed in feet.
            Layout = new DistributionRule
            {
                Distance = Units.m2ft(2.5),
                LayoutRule = SpacingRuleLayout.NumberWithSpacing,
                NumberOfItems = 2
            };

            CrossBeamsIds = new List<int>();
        }

        #region properties
        public string Id;
        public string AxisId;
        
        public string FamilyName;
        public string SymbolName;
        public int SymbolId;

        public string StartAxisId;
        public string EndAxisId;

        public bool ApplyRotations;
        public DistributionRule Layout;
        
        public List<int> CrossBeamsIds;
        #endregion properties
        
        /// <summary>
        /// DisconnectCrossBeam removes the entry under this key from the edited element.
        /// </summary>
        public static readonly string Sof_Key = "BRARERIO_CROSSBEAM_SYSTEM_DATA";
    }
}
