using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// A dictionary of serializable values under a key, kept in an extensible-storage entity of
    /// one element under the schema that the derived access names. Changing it needs a started
    /// transaction.
    /// </summary>
    public abstract class DictionaryAccessBase
    {
        private const string c_field = "Dictionary";

        private readonly Element m_element;
        private readonly Guid m_schemaGuid;
        private readonly string m_schemaName;

        protected DictionaryAccessBase(Element element, Guid schemaGuid, string schemaName)
        {
            m_element = element;
            m_schemaGuid = schemaGuid;
            m_schemaName = schemaName;
        }

        /// <summary>
        /// Stores the value under the key, replacing what was there.
        /// </summary>
        public void serializeToDictionary<T>(string key, T value)
        {
            var schema = getSchema();
            var entity = m_element.GetEntity(schema);
            if (!entity.IsValid())
                entity = new Entity(schema);
            var map = entity.Get<IDictionary<string, string>>(c_field) ?? new Dictionary<string, string>();
            map[key] = SerializationHelper.serializeToBase64(value);
            entity.Set(c_field, map);
            m_element.SetEntity(entity);
        }

        /// <summary>
        /// The value stored under the key; false, with the default value, when there is none or it
        /// is not a T.
        /// </summary>
        public bool deserializeFromDictionary<T>(string key, out T value)
        {
            value = default(T);
            var map = readMap();
            if (map == null || !map.TryGetValue(key, out var text))
                return false;
            return SerializationHelper.deserializeFromBase64(text, out value);
        }

        public void removeFromDictionary(string key)
        {
            var entity = m_element.GetEntity(getSchema());
            var map = entity.IsValid() ? entity.Get<IDictionary<string, string>>(c_field) : null;
            if (map == null || !map.Remove(key))
                return;
            entity.Set(c_field, map);
            m_element.SetEntity(entity);
        }

        private IDictionary<string, string> readMap()
        {
            var entity = m_element.GetEntity(getSchema());
            return entity.IsValid() ? entity.Get<IDictionary<string, string>>(c_field) : null;
        }

        private Schema getSchema()
        {
            var schema = Schema.Lookup(m_schemaGuid);
            if (schema != null)
                return schema;
            var builder = new SchemaBuilder(m_schemaGuid);
            builder.SetSchemaName(m_schemaName);
            builder.AddMapField(c_field, typeof(string), typeof(string));
            return builder.Finish();
        }
    }
}
