/*
 * Pairs a LogLevel with a text string as one Bond record.
 */
using bond = Bond;

namespace brarerio
{
namespace model
{
namespace fea
{


[global::Bond.SchemaAttribute]
[global::System.CodeDom.Compiler.GeneratedCode("gbc", "0.8.0.0")]
public class LogEntry
{
    [global::Bond.IdAttribute((ushort)0)]
    public LogLevel level { get; set; }


    [global::Bond.IdAttribute((ushort)1)]
    public string text { get; set; }

    public LogEntry()
        : this("brarerio.model.fea.LogEntry", "LogEntry")
    {
    }

    protected LogEntry(string fullName, string name)
    {
        // L_INFO is the enum's zero value, so setting it only restates the default; text starts
        // empty rather than null.
        level = LogLevel.L_INFO;
        text = "";
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
