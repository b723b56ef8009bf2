/*
 * Extends GenericReply with a list of DBLog records under log_entries; the constructor makes that
 * list empty rather than null, so an untouched reply serializes with zero entries.
 */
using bond = Bond;
using System.Collections.Generic;

namespace brarerio
{
namespace model
{
namespace fea
{


[global::Bond.SchemaAttribute]
[global::System.CodeDom.Compiler.GeneratedCode("gbc", "0.8.0.0")]
public class DBLogReply : GenericReply
{
    [global::Bond.IdAttribute((ushort)0)]
    public List<DBLog> log_entries { get; set; }

    public DBLogReply()
        : this("brarerio.model.fea.DBLogReply", "DBLogReply")
    {
    }

    protected DBLogReply(string fullName, string name)
    {
        log_entries = new List<DBLog>();
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
