/*
 * Holds one stored log record: four integers yyyy, mm, dd and sec, then impact, four integers lc_0
 * through quad_0, and remark. Compared with AddDBLog it drops source and model_version, adds the
 * first four integers, and puts every shared field at a different Bond ordinal.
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
public class DBLog
{
    [global::Bond.IdAttribute((ushort)0)]
    public int yyyy { get; set; }


    [global::Bond.IdAttribute((ushort)1)]
    public int mm { get; set; }


    [global::Bond.IdAttribute((ushort)2)]
    public int dd { get; set; }


    [global::Bond.IdAttribute((ushort)3)]
    public int sec { get; set; }


    [global::Bond.IdAttribute((ushort)4)]
    public string impact { get; set; }


    [global::Bond.IdAttribute((ushort)5)]
    public int lc_0 { get; set; }


    [global::Bond.IdAttribute((ushort)6)]
    public int node_0 { get; set; }


    [global::Bond.IdAttribute((ushort)7)]
    public int beam_0 { get; set; }


    [global::Bond.IdAttribute((ushort)8)]
    public int quad_0 { get; set; }


    [global::Bond.IdAttribute((ushort)9)]
    public string remark { get; set; }

    public DBLog()
        : this("brarerio.model.fea.DBLog", "DBLog")
    {
    }

    /// <summary>
    /// Only impact and remark need setting, to empty strings; all eight integers start at 0.
    /// </summary>
    protected DBLog(string fullName, string name)
    {
        impact = "";
        remark = "";
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
