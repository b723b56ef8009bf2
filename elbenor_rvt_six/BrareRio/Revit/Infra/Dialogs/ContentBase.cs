using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Base of a table row. Each row names, by property, the validation rule and the converter of
    /// its columns; the table control puts them on the column bindings.
    /// </summary>
    public abstract class ContentBase : DataNotifyPropertyBase
    {
        protected internal Dictionary<string, ValidationRule> m_validationRules = new Dictionary<string, ValidationRule>();

        protected internal Dictionary<string, IValueConverter> m_converters = new Dictionary<string, IValueConverter>();
    }
}
