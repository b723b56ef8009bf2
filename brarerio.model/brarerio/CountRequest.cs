/*
 * Carries two strings, table and where_clause, as a Bond request.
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
public class CountRequest
{
    [global::Bond.IdAttribute((ushort)0)]
    public string table { get; set; }


    [global::Bond.IdAttribute((ushort)1)]
    public string where_clause { get; set; }

    public CountRequest()
        : this("brarerio.model.fea.CountRequest", "CountRequest")
    {
    }

    /// <summary>
    /// Both start as empty strings rather than null, so serializing an untouched request sends two
    /// empty strings.
    /// </summary>
    protected CountRequest(string fullName, string name)
    {
        table = "";
        where_clause = "";
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
