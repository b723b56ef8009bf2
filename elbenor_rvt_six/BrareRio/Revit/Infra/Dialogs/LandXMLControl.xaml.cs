/*
 * Provides two WPF binding helpers for the LandXML dialog: a validation rule that accepts only
 * text that parses as a number, and a template selector that picks a layout for each
 * collection-view group from its item count.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BrareRio.Revit.Infra.Dialogs
{
    public class LandXmlStationValidationRule : ValidationRule
    {
        #region Validation
        public LandXmlStationValidationRule()
        { }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var hasError = true;
            if (value is string stringValue)
            {
                // The string is parsed with the current thread culture, not the cultureInfo
                // argument; a null or non-string value stays invalid.
                hasError = !double.TryParse(stringValue, out _);
            }

            return new ValidationResult(!hasError, InfraResources.Instance.Provider.GetString("SIX_ERROR_NO_VALID_INPUT"));
        }
        #endregion
    }

    public class LandXmlAlingmentTemplateSelector : DataTemplateSelector
    {
        #region Properties
        public DataTemplate UniProfile { get; set; }

        public DataTemplate MultiProfile { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            bool onlyOneUniqueAlingment = false;
            if (item is CollectionViewGroup cvg)
            {
                // The flag is true when the group has two or more items, so a group of 3 gets
                // MultiProfile; items that are not groups keep false and get UniProfile.
                onlyOneUniqueAlingment = cvg.ItemCount > 1;
            }  

            if (!onlyOneUniqueAlingment)
            {
                return UniProfile;
            }
            else
            {
                return MultiProfile;
            }
        }

        #endregion
    }
}
