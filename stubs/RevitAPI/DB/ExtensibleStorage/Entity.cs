// Stand-in for the Revit API: the data of one schema on an element, field by field.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public class Entity
    {
        private readonly Dictionary<string, object> m_fields = new Dictionary<string, object>();

        public Entity() { }

        public Entity(Schema schema) { Schema = schema; }

        internal Entity(Entity other) : this(other.Schema) { m_fields = new Dictionary<string, object>(other.m_fields); }

        public Schema Schema { get; }

        public bool IsValid() => Schema != null;

        public T Get<T>(string fieldName) => m_fields.TryGetValue(fieldName, out var value) ? (T)copy(value) : default(T);

        public void Set<T>(string fieldName, T value) => m_fields[fieldName] = copy(value);

        // A map field is held and handed out as a copy, as the host does.
        private static object copy(object value) =>
            value is IDictionary<string, string> map ? new Dictionary<string, string>(map) : value;
    }
}
