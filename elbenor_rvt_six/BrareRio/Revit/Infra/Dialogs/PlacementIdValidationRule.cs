/*
 * Validates placement identifiers typed into the placements table. Empty or null text is always
 * rejected. When the binding's target has a PlacementsInAxisTableControl ancestor with data, the
 * text is also rejected if any existing row already has that id.
 */
using System.Linq;
using System.Windows.Controls;

namespace BrareRio.Revit.Infra.Dialogs
{

    public class PlacementIdValidationRule : ValidationRule
    {
        public PlacementIdValidationRule()
        { }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            string txt = value as string;
            if (string.IsNullOrEmpty(txt))
            {
                return new ValidationResult(false, "Invalid Placement name.");
            }

            return new ValidationResult(true, "");
        }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo, System.Windows.Data.BindingExpressionBase owner)
        {
            // Owners that are not single binding expressions, and a null owner, pass without any
            // check, not even the empty-text check.
            if (owner == null || !(owner is System.Windows.Data.BindingExpression)) return new ValidationResult(true, "");
            var res = this.Validate(value, cultureInfo);
            if (res.IsValid == false) return res;

            var target = (owner as System.Windows.Data.BindingExpression).Target;
            var parent = target.findParent<PlacementsInAxisTableControl>();
            if (parent == null) return new ValidationResult(true, "");

            var viewModel = parent.Data;
            if (viewModel == null) return new ValidationResult(true, "");

            string txt = value as string;

            // Compares with ordinal string equality, so "1" and "01" count as different ids.
            if (viewModel.Content.Any(it => it.Id == txt))
            {
                return new ValidationResult(false, InfraResources.Instance.Provider.GetString("SIX_ERROR_INVALID_PLACEMENT_ID"));
            }

            return new ValidationResult(true, "");
        }
    }
}
