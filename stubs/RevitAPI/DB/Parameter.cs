// Stand-in for the Revit API: a parameter of an element holding one value. A parameter that has
// not been given a value yet takes the storage type of the first value it is set to.
using System;
using System.Globalization;

namespace Autodesk.Revit.DB
{
    public class Parameter
    {
        private object m_value;

        internal Parameter(Element element, Definition definition, StorageType storageType)
        {
            Element = element;
            Definition = definition;
            StorageType = storageType;
        }

        public Element Element { get; }

        public Definition Definition { get; }

        public StorageType StorageType { get; private set; }

        public bool HasValue => m_value != null;

        public bool IsReadOnly { get; internal set; }

        public bool IsShared => Definition is ExternalDefinition;

        public Guid GUID => (Definition as ExternalDefinition)?.GUID ?? Guid.Empty;

        public ElementId Id => Definition.Id;

        public double AsDouble() => m_value is double d ? d : m_value is int i ? i : 0.0;

        public int AsInteger() => m_value is int i ? i : 0;

        public string AsString() => m_value as string;

        public ElementId AsElementId() => m_value as ElementId ?? ElementId.InvalidElementId;

        public string AsValueString()
        {
            switch (m_value)
            {
                case double d: return d.ToString(CultureInfo.InvariantCulture);
                case ElementId id: return Element?.Document?.GetElement(id)?.Name ?? "";
                default: return m_value?.ToString();
            }
        }

        public bool Set(double value) => set(StorageType.Double, value);

        public bool Set(int value) => set(StorageType.Integer, value);

        public bool Set(string value) => set(StorageType.String, value);

        public bool Set(ElementId value) => set(StorageType.ElementId, value);

        internal void setValue(object value) => m_value = value;

        internal object value => m_value;

        /// <summary>False when the parameter is read-only or holds another kind of value.</summary>
        private bool set(StorageType storageType, object value)
        {
            if (IsReadOnly)
                return false;
            if (StorageType == StorageType.None)
                StorageType = storageType;
            else if (StorageType != storageType)
                return false;
            m_value = value;
            return true;
        }
    }
}
