/*
 * Extends GenericReply with one integer count, left at 0 by the empty constructor; Bond keeps the
 * base's fields apart from this ordinal 0.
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
public class CountReply : GenericReply
{
    [global::Bond.IdAttribute((ushort)0)]
    public int count { get; set; }

    public CountReply()
        : this("brarerio.model.fea.CountReply", "CountReply")
    {
    }

    protected CountReply(string fullName, string name)
    {
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
