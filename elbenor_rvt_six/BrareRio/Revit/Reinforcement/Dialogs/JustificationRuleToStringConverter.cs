/*
 * Turns a Revit SpacingRuleJustification value into display text for WPF bindings by looking up a
 * localized string under a resource key for each known justification. Conversion runs one way
 * only, since ConvertBack hands the value back unchanged.
 */
using Autodesk.Revit.DB;
using System;
using System.Text;
using System.Windows.Data;

namespace BrareRio.Revit.Reinforcement.Dialogs
{
    public class JustificationRuleToStringConverter : IValueConverter
    {
        ResourceProvider m_rm;
        public JustificationRuleToStringConverter()
        {
            // Resources are read from the assembly that holds the dialog classes.
            m_rm = ResourceProvider.create("BrareRio.Properties.Resources", typeof(RebarLayoutProperties).Assembly, ResourceProvider.RevitAddin.ZenvaNor);
        }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-justification value, such as an unset binding, shows as an empty
            // string instead of failing.
            if (value == null || !(value is SpacingRuleJustification))
                return string.Empty;

            SpacingRuleJustification justificationRule = (SpacingRuleJustification)value;

            string id;
            switch (justificationRule)
            {
                case SpacingRuleJustification.Beginning:
                    id = "XPOLATE_LAYOUT_JUST_BEG";
                    break;
                case SpacingRuleJustification.Center:
                    id = "XPOLATE_LAYOUT_JUST_CENTER";
                    break;
                case SpacingRuleJustification.End:
                    id = "XPOLATE_LAYOUT_JUST_END";
                    break;
                default:
                    // A justification without a key here is shown by its enum name and is not
                    // localized.
                    return justificationRule.ToString();
            }

            // The enum name is passed to GetString as its second argument.
            return m_rm.GetString(id, justificationRule.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
