/*
 * Holds the settings for distributing rebar: item count, spacing, rotation, offset, layout and
 * justification rules, bar type, and whether the first and last bars are included. The isValid
 * check ties each layout rule to the value that rule needs. Key supplies a fixed string that
 * identifies this rule type.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BrareRio.Revit.Reinforcement
{
	[Serializable]
    public class RebarDistributionRule
    {
        private static readonly string c_rebarDistribution_rule_key = "SOF_REBARDISTRIBUTION_RULE";

        public int NumberOfItems { get; set; }

        public double Spacing { get; set; }

        public double Rotation { get; set; }

        public double Offset { get; set; }

        public SpacingRuleLayout LayoutRule { get; set; }

        public SpacingRuleJustification JustificationRule { get; set; }

        /// <summary>
        /// Binary serialization leaves this field out, so a deserialized rule has a null bar type
        /// until BarType is set again.
        /// </summary>
        [NonSerialized]
        RebarBarType m_barType;

        public RebarBarType BarType
        {
            get
            {
                return m_barType;
            }
            set
            {
                m_barType = value;
            }
        }

        public bool IncludeFirst { get; set; }

        public bool IncludeLast { get; set; }

        /// <summary>
        /// With these defaults a new rule is invalid, because layout None makes isValid return
        /// false until a layout and its value are set.
        /// </summary>
        public RebarDistributionRule()
        {
            this.NumberOfItems = 0;
            this.Spacing = 0;
            this.Rotation = 0;
            this.LayoutRule = SpacingRuleLayout.None;
            this.JustificationRule = SpacingRuleJustification.Bounds;
            this.BarType = null;
            this.IncludeFirst = true;
            this.IncludeLast = true;
        }

        public static string Key
        {
            get
            {
                return c_rebarDistribution_rule_key;
            }
        }

        public bool isValid
        {
            get
            {
                switch( this.LayoutRule)
                {
                    case SpacingRuleLayout.None:
                        return false;

                    // A fixed-number layout needs a positive count, so NumberOfItems 0 fails and 4
                    // passes, whatever Spacing holds.
                    case SpacingRuleLayout.FixedNumber:
                        return (this.NumberOfItems > 0);

                    // Layouts driven by spacing need a positive Spacing and ignore NumberOfItems.
                    case SpacingRuleLayout.Fixed:
                    case SpacingRuleLayout.MaximumSpacing:
                    case SpacingRuleLayout.MinimumClearSpacing:
                        return Spacing > 0.0;

                    default:
                        return false;
                }
            }
        }

    }
}
