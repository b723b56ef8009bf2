/*
 * Maps each SpacingRuleLayout to a localized label for the rebar layout choices, using the same
 * key lookup as the justification converter. ConvertBack passes the value straight through.
 */
using Autodesk.Revit.DB;
using System;
using System.Text;
using System.Windows.Data;

namespace BrareRio.Revit.Reinforcement.Dialogs
{
    public class LayoutRuleToStringConverter : IValueConverter
    {
        ResourceProvider m_rm;
        public LayoutRuleToStringConverter()
        {
            m_rm = ResourceProvider.create("BrareRio.Properties.Resources", typeof(RebarLayoutProperties).Assembly);
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything that isn't a SpacingRuleLayout, including null, yields an empty string.
            if (value == null || !(value is SpacingRuleLayout))
                return string.Empty;

            SpacingRuleLayout layoutRule = (SpacingRuleLayout)value;

            string id;
            switch(layoutRule)
            {
                case SpacingRuleLayout.MaximumSpacing:
                    id = "XPOLATE_RULE_MAX_DIST";
                    break;
                case SpacingRuleLayout.MinimumSpacing:
                    id = "XPOLATE_RULE_MIN_DIST";
                    break;
                case SpacingRuleLayout.FixedDistance:
                    id = "XPOLATE_RULE_FIX_DIST";
                    break;
                case SpacingRuleLayout.FixedNumber:
                    id = "XPOLATE_RULE_FIX_NUMBER";
                    break;
                // None is offered only when RebarLayoutItem is built from a DistributionRule with
                // useSingle set, and it is labelled with the single-rule key.
                case SpacingRuleLayout.None:
                    id = "XPOLATE_RULE_SINGLE";
                    break;
                default:
                    // Rules not listed here fall back to their enum name.
                    return layoutRule.ToString();
            }

            // The enum name goes along as the second argument to GetString.
            return m_rm.GetString(id, layoutRule.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
