// Stand-in for the Revit API: builds and registers a schema.
using System;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public class SchemaBuilder
    {
        private readonly Guid m_guid;
        private string m_name;

        public SchemaBuilder(Guid guid) { m_guid = guid; }

        public SchemaBuilder SetSchemaName(string schemaName)
        {
            m_name = schemaName;
            return this;
        }

        /// <summary>
        /// The field is ignored here, unlike Revit, which adds it to the schema.
        /// </summary>
        public void AddMapField(string fieldName, Type keyType, Type valueType) { }

        public Schema Finish() => new Schema(m_guid, m_name);
    }
}
