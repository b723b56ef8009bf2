using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Reads and writes the values of element parameters, found by shared parameter, name or
    /// built-in parameter. Writing needs a started transaction.
    /// </summary>
    public static class Parameters
    {
        public static bool readParameter<T>(this Element elem, SharedParameter.Parameter sharedParam, out T value)
        {
            return readParameter(elem?.get_Parameter(SharedParameter.getParameterGUID(sharedParam)), out value);
        }

        public static bool readParameter<T>(this Element elem, string name, out T value)
        {
            return readParameter(elem?.LookupParameter(name), out value);
        }

        public static bool readParameter<T>(this Element elem, BuiltInParameter paramId, out T value)
        {
            return readParameter(elem?.get_Parameter(paramId), out value);
        }

        /// <summary>
        /// False, with the default value, when the element lacks the parameter. A parameter without
        /// a value, or whose value is not a T, gives the default value.
        /// </summary>
        private static bool readParameter<T>(Parameter param, out T value)
        {
            value = default(T);
            if (param == null)
            {
                return false;
            }
            var stored = param.HasValue ? getParameterValue(param) : null;
            if (stored is T)
            {
                value = (T)stored;
            }
            else if (stored is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)))
            {
                value = (T)Convert.ChangeType(stored, typeof(T));
            }
            return true;
        }

        public static bool setParameter(Element elem, SharedParameter.Parameter sharedParam, object value)
        {
            return setParameterValue(elem?.get_Parameter(SharedParameter.getParameterGUID(sharedParam)), value);
        }

        public static bool setParameter(Element elem, BuiltInParameter paramId, object value)
        {
            return setParameterValue(elem?.get_Parameter(paramId), value);
        }

        /// <summary>
        /// The value as its storage type holds it: an int, a double, a string or an element id;
        /// null for a parameter without storage.
        /// </summary>
        public static object getParameterValue(Parameter param)
        {
            switch (param.StorageType)
            {
                case StorageType.Integer:
                    return param.AsInteger();
                case StorageType.Double:
                    return param.AsDouble();
                case StorageType.String:
                    return param.AsString();
                case StorageType.ElementId:
                    return param.AsElementId();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Overrides the parameter of the container's items with the value, as its storage type
        /// holds it.
        /// </summary>
        public static void setParameterValueOnContainer(RebarContainerParameterManager mgr, StorageType storageType, ElementId paramId, object value)
        {
            switch (storageType)
            {
                case StorageType.Integer:
                    mgr.SetOverride(paramId, Convert.ToInt32(value));
                    break;
                case StorageType.Double:
                    mgr.SetOverride(paramId, Convert.ToDouble(value));
                    break;
                case StorageType.String:
                    mgr.SetOverride(paramId, value?.ToString());
                    break;
                case StorageType.ElementId:
                    mgr.SetOverride(paramId, (ElementId)value);
                    break;
            }
        }

        /// <summary>
        /// False when there is no parameter, it is read-only or the value does not fit its storage
        /// type.
        /// </summary>
        private static bool setParameterValue(Parameter param, object value)
        {
            if (param == null || param.IsReadOnly || value == null)
            {
                return false;
            }
            switch (param.StorageType)
            {
                case StorageType.Integer:
                    return param.Set(Convert.ToInt32(value));
                case StorageType.Double:
                    return param.Set(Convert.ToDouble(value));
                case StorageType.String:
                    return param.Set(value.ToString());
                case StorageType.ElementId:
                    return value is ElementId && param.Set((ElementId)value);
                default:
                    return false;
            }
        }
    }
}
