// Replacement for Bond: serializes the [Id] fields of schema objects by reflection, handing the
// JSON text on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Bond.Protocols;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Bond
{
    public static class Serialize
    {
        public static void To<T>(SimpleJsonWriter writer, T obj)
        {
            Schema.Serializer.Serialize(writer.Writer, obj, typeof(T));
        }
    }

    public static class Deserialize<T>
    {
        public static T From(SimpleJsonReader reader)
        {
            using (var json = new JsonTextReader(reader.Reader))
            {
                var result = Schema.Serializer.Deserialize<T>(json);
                if (result == null)
                    throw new InvalidOperationException("No " + typeof(T).Name + " in the JSON text.");
                return result;
            }
        }
    }

    // Only the [Id] fields are on the wire; unset nullables are left out, and a field missing from
    // the text keeps what the schema's constructor set.
    internal class Schema : DefaultContractResolver
    {
        internal static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new Schema(),
            NullValueHandling = NullValueHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        });

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            if (objectType.GetCustomAttribute<SchemaAttribute>() == null)
                return base.GetSerializableMembers(objectType);
            return objectType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetCustomAttribute<IdAttribute>() != null)
                .Cast<MemberInfo>().ToList();
        }
    }
}
