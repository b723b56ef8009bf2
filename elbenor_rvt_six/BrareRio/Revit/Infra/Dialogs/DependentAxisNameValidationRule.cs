/*
 * Checks a dependent axis name typed into a combo box item. The base variable-name rule runs
 * first, then the name is compared against the existing axes of the secondary-axis data. That data
 * is found by walking up the visual tree from the binding target to a ComboBoxItem, whose visual
 * parent holds it as its data context. When any element or data along that path is missing, the
 * value is accepted.
 */
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;


namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Validation Rule class to check for valid entries for a dependent Axis name.
    /// Besides basic checks, it verifies that the value is not the same as another existing entry
    /// </summary>
    public class DependentAxisNameValidationRule : VariableNameValidationRule
    {
    
        public DependentAxisNameValidationRule() : base()
        {
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo, BindingExpressionBase owner)
        {
            // Without a binding expression there is no target to walk up from, so nothing is
            // checked.
            if (owner == null || !(owner is BindingExpression))
            {
                return new ValidationResult(true, "");
            }
            // A failure from the base rule is returned unchanged, before the tree walk.
            ValidationResult result = Validate(value, cultureInfo);
            if (!result.IsValid)
            {
                return result;
            }
            //Getting access to textbox through parenting.
            BindingExpression item = owner as BindingExpression;
            DependencyObject bindingTarget = item.Target;
            ComboBoxItem comboItem = InfraExtension.findParent<ComboBoxItem>(bindingTarget);
            if (comboItem == null)
            {
                return new ValidationResult(true, "");
            }

            FrameworkElement parent = VisualTreeHelper.GetParent(comboItem) as FrameworkElement;
            if (parent == null)
            {
                return new ValidationResult(true, "");
            }

            IxSecondaryAxisData data = parent.DataContext as IxSecondaryAxisData;
            if (data == null)
            {
                return new ValidationResult(true, "");
            }
            string txt = value as string;
            // Comparison uses ordinal string equality, so "u1" and "U1" are different names. A
            // name equal to any listed axis Id is rejected, including an unchanged one.
            if (data.Axes.Any(it => it.Id == txt))
            {
                return new ValidationResult(false, InfraResources.Instance.Provider.GetString("SIX_ERROR_DUPLICATED_VARIABLE_NAME", "The Variable name is already in use."));
            }
            return new ValidationResult(true, "");
        }
    }
}
