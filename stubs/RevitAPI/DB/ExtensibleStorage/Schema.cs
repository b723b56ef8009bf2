// Stand-in for the Revit API: a registered layout of data that elements can carry.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public class Schema
    {
        private static readonly Dictionary<Guid, Schema> s_schemas = new Dictionary<Guid, Schema>();

        internal Schema(Guid guid, string schemaName)
        {
            GUID = guid;
            SchemaName = schemaName;
            s_schemas[guid] = this;
        }

        public Guid GUID { get; }

        public string SchemaName { get; }

        public static Schema Lookup(Guid guid) => s_schemas.TryGetValue(guid, out var schema) ? schema : null;
    }
}
