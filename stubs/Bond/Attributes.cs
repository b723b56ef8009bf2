// Replacement for Bond: the schema attributes that the generated model classes carry.
using System;

namespace Bond
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public sealed class SchemaAttribute : System.Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class IdAttribute : System.Attribute
    {
        public IdAttribute(ushort id) { Value = id; }

        public ushort Value { get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class, AllowMultiple = true)]
    public sealed class AttributeAttribute : System.Attribute
    {
        public AttributeAttribute(string name, string value) { Name = name; Value = value; }

        public string Name { get; }
        public string Value { get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class TypeAttribute : System.Attribute
    {
        public TypeAttribute(Type type) { Value = type; }

        public Type Value { get; }
    }
}
