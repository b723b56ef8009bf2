/*
 * Holds Revit spacing-rule settings: layout, justification, item count, distance and border items.
 * It also checks that the value the chosen layout depends on is present.
 */
using System;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.Geometry {
    [Serializable]
    public class DistributionRule {
        public int NumberOfItems {
            get;
            set;
        }
        public double Distance {
            get;
            set;
        }
        public SpacingRuleLayout LayoutRule {
            get;
            set;
        }
        public SpacingRuleJustification JustificationRule {
            get;
            set;
        }
        public bool BorderItems {
            get;
            set;
        }
        /// <summary>
        /// Defaults to a Fixed layout with zero count and distance, which isValid accepts.
        /// </summary>
        public DistributionRule() {
            NumberOfItems = 0;
            Distance = 0.0;
            LayoutRule = SpacingRuleLayout.Fixed;
            JustificationRule = SpacingRuleJustification.Uniform;
            BorderItems = false;
        }
        /// <summary>
        /// FixedNumber needs a positive count, and the three distance-based layouts need a positive
        /// distance, so FixedDistance with Distance 0 is invalid. Any layout not listed is invalid.
        /// </summary>
        public bool isValid {
            get {
                switch (LayoutRule) {
                case SpacingRuleLayout.Fixed:
                    return true;
                case SpacingRuleLayout.FixedNumber:
                    return NumberOfItems > 0;
                case SpacingRuleLayout.FixedDistance:
                case SpacingRuleLayout.MaximumSpacing:
                case SpacingRuleLayout.MinimumSpacing:
                    return Distance > 0;
                default:
                    return false;
                }
            }
        }
    }
}
