// Replacement for Bond: the simple JSON protocol, reading and writing text through Newtonsoft.Json.
using System.IO;
using System.Text;

namespace Bond.Protocols
{
    public class SimpleJsonWriter
    {
        public SimpleJsonWriter(TextWriter writer) { Writer = writer; }

        public SimpleJsonWriter(Stream stream) : this(new StreamWriter(stream, new UTF8Encoding(false))) { }

        internal TextWriter Writer { get; }

        public void Flush() { Writer.Flush(); }
    }

    public class SimpleJsonReader
    {
        public SimpleJsonReader(TextReader reader) { Reader = reader; }

        public SimpleJsonReader(Stream stream) : this(new StreamReader(stream)) { }

        internal TextReader Reader { get; }
    }
}
