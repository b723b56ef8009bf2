/*
 * Extends GenericReply with one integer id, which stays 0 until filled because the constructor
 * sets nothing; Bond keeps base fields apart, so ordinal 0 does not clash.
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
public class AddDesignCaseInfoReply : GenericReply
{
    [global::Bond.IdAttribute((ushort)0)]
    public int id { get; set; }

    public AddDesignCaseInfoReply()
        : this("brarerio.model.fea.AddDesignCaseInfoReply", "AddDesignCaseInfoReply")
    {
    }

    protected AddDesignCaseInfoReply(string fullName, string name)
    {
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
