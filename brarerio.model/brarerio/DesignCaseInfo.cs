/*
 * Holds three strings, name, creator and date, as a Bond record; this type enforces no format on
 * date.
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
public class DesignCaseInfo
{
    [global::Bond.IdAttribute((ushort)0)]
    public string name { get; set; }


    [global::Bond.IdAttribute((ushort)1)]
    public string creator { get; set; }


    [global::Bond.IdAttribute((ushort)2)]
    public string date { get; set; }

    public DesignCaseInfo()
        : this("brarerio.model.fea.DesignCaseInfo", "DesignCaseInfo")
    {
    }

    protected DesignCaseInfo(string fullName, string name)
    {
        // this.name targets the property because the name parameter hides it; all three start
        // empty.
        this.name = "";
        creator = "";
        date = "";
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
