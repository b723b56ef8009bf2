// Replacement for Bond: creates the default value of a schema field of a generic type.
using System;

namespace Bond
{
    public static class GenericFactory
    {
        public static T Create<T>()
        {
            if (typeof(T) == typeof(string))
                return (T)(object)string.Empty;
            if (typeof(T).IsValueType || typeof(T).IsAbstract || typeof(T).GetConstructor(Type.EmptyTypes) == null)
                return default(T);
            return Activator.CreateInstance<T>();
        }
    }
}
