/*
 * Holds one log entry: four strings and four integers, each tagged with a Bond field ordinal. Its
 * ordinals differ from DBLog's, where impact is 4 rather than 0, so the two types do not match on
 * the wire.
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
public class AddDBLog
{
    [global::Bond.IdAttribute((ushort)0)]
    public string impact { get; set; }


    [global::Bond.IdAttribute((ushort)1)]
    public int lc_0 { get; set; }


    [global::Bond.IdAttribute((ushort)2)]
    public int node_0 { get; set; }


    [global::Bond.IdAttribute((ushort)3)]
    public int beam_0 { get; set; }


    [global::Bond.IdAttribute((ushort)4)]
    public int quad_0 { get; set; }


    [global::Bond.IdAttribute((ushort)5)]
    public string source { get; set; }


    [global::Bond.IdAttribute((ushort)6)]
    public string model_version { get; set; }


    [global::Bond.IdAttribute((ushort)7)]
    public string remark { get; set; }

    public AddDBLog()
        : this("brarerio.model.fea.AddDBLog", "AddDBLog")
    {
    }

    /// <summary>
    /// Every string field starts empty rather than null; lc_0, node_0, beam_0 and quad_0 stay 0.
    /// </summary>
    protected AddDBLog(string fullName, string name)
    {
        impact = "";
        source = "";
        model_version = "";
        remark = "";
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
