using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// The add-in's dictionary of a project: text entries under a key, kept in an extensible-storage
    /// entity on the project information element. Changing it needs a started transaction.
    /// </summary>
    public class ProjectDictionaryAccess
    {
        private static readonly Guid s_schemaGuid = new Guid("3f6c2a1e-8b47-4d5a-9e0c-7a1b2c3d4e51");
        private const string c_field = "Dictionary";

        private readonly Element m_element;

        public ProjectDictionaryAccess(Document document)
        {
            m_element = document.ProjectInformation;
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

        private static Schema getSchema()
        {
            var schema = Schema.Lookup(s_schemaGuid);
            if (schema != null)
                return schema;
            var builder = new SchemaBuilder(s_schemaGuid);
            builder.SetSchemaName("BrareRioProjectDictionary");
            builder.AddMapField(c_field, typeof(string), typeof(string));
            return builder.Finish();
        }
    }
}
