using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// The add-in's dictionary on an element: serializable values under a key, kept in an
    /// extensible-storage entity of the element. Changing it needs a started transaction.
    /// </summary>
    public class ElementDictionaryAccess
    {
        private static readonly Guid s_schemaGuid = new Guid("9b2d5e71-4c3a-4f8e-b6d1-2a7c9e0f3b14");
        private const string c_field = "Dictionary";

        private readonly Element m_element;
        private readonly Guid m_schemaGuid = s_schemaGuid;
        private readonly string m_schemaName = "BrareRioElementDictionary";

        public ElementDictionaryAccess(Element element)
        {
            m_element = element;
        }

        protected ElementDictionaryAccess(Element element, Guid schemaGuid, string schemaName)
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
            {
                entity = new Entity(schema);
            }
            var map = entity.Get<IDictionary<string, string>>(c_field) ?? new Dictionary<string, string>();
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, value);
                map[key] = Convert.ToBase64String(stream.ToArray());
            }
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
            var entity = m_element.GetEntity(getSchema());
            var map = entity.IsValid() ? entity.Get<IDictionary<string, string>>(c_field) : null;
            if (map == null || !map.TryGetValue(key, out var text))
            {
                return false;
            }
            using (var stream = new MemoryStream(Convert.FromBase64String(text)))
            {
                if (!(new BinaryFormatter().Deserialize(stream) is T stored))
                {
                    return false;
                }
                value = stored;
                return true;
            }
        }

        private Schema getSchema()
        {
            var schema = Schema.Lookup(m_schemaGuid);
            if (schema != null)
            {
                return schema;
            }
            var builder = new SchemaBuilder(m_schemaGuid);
            builder.SetSchemaName(m_schemaName);
            builder.AddMapField(c_field, typeof(string), typeof(string));
            return builder.Finish();
        }
    }
}
