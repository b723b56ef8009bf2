using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Turns a serializable object into Base64 text and back, for the text stores of the add-in
    /// such as the journal data of a command.
    /// </summary>
    public static class SerializationHelper
    {
        public static string serializeToBase64<T>(T data)
        {
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, data);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// False, with the default value, when the text holds no T. Text that is no Base64 or no
        /// serialized object throws.
        /// </summary>
        public static bool deserializeFromBase64<T>(string text, out T data)
        {
            using (var stream = new MemoryStream(Convert.FromBase64String(text)))
            {
                var stored = new BinaryFormatter().Deserialize(stream);
                data = stored is T ? (T)stored : default(T);
                return stored is T;
            }
        }
    }
}
