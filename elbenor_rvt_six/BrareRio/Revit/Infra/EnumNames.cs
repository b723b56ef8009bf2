using System;
using System.Linq;
using System.Reflection;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// The model enums hold further names for some of their values, the names the add-in's code
    /// uses. Enum.ToString gives any one of the names of such a value; the labels are kept under
    /// the value's own name, the first one declared for it.
    /// </summary>
    internal static class EnumNames
    {
        /// <summary>
        /// The first declared name of the value; a value without a name gives its number.
        /// </summary>
        public static string declaredName(Enum value)
        {
            var own = value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static)
                .OrderBy(field => field.MetadataToken)
                .FirstOrDefault(field => field.GetValue(null).Equals(value));
            return own?.Name ?? value.ToString();
        }
    }
}
