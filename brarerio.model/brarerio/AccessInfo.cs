/*
 * Describes one record of five integers and a string as a Bond schema, where each IdAttribute
 * number is that field's ordinal when serialized.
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
public class AccessInfo
{
    [global::Bond.IdAttribute((ushort)0)]
    public int acce { get; set; }


    [global::Bond.IdAttribute((ushort)1)]
    public int vers { get; set; }


    [global::Bond.IdAttribute((ushort)2)]
    public int nerr { get; set; }


    [global::Bond.IdAttribute((ushort)3)]
    public int nwarn { get; set; }


    [global::Bond.IdAttribute((ushort)4)]
    public string prg { get; set; }


    [global::Bond.IdAttribute((ushort)5)]
    public int relvers { get; set; }

    public AccessInfo()
        : this("brarerio.model.fea.AccessInfo", "AccessInfo")
    {
    }

    /// <summary>
    /// Both arguments go unused; only prg is set, to an empty string rather than null, while the
    /// int fields keep 0.
    /// </summary>
    protected AccessInfo(string fullName, string name)
    {
        prg = "";
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
