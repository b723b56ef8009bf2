using System;
using System.Collections.Generic;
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

        /// <summary>
        /// Each value of the enum once with its name, the declared one when no name is given: the
        /// choices of a list that shows the names and sets the values.
        /// </summary>
        public static Dictionary<T, string> items<T>(Func<T, string> name = null) where T : struct, Enum
        {
            return Enum.GetValues(typeof(T)).Cast<T>().Distinct().ToDictionary(v => v, v => name != null ? name(v) : declaredName(v));
        }
    }
}
