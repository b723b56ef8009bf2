/*
 * Extends GenericReply with one integer id, left at 0 by the empty constructor; it has the same
 * shape as AddDesignCaseInfoReply but is a separate Bond schema type.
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
public class CrossSectionCreated : GenericReply
{
    [global::Bond.IdAttribute((ushort)0)]
    public int id { get; set; }

    public CrossSectionCreated()
        : this("brarerio.model.fea.CrossSectionCreated", "CrossSectionCreated")
    {
    }

    protected CrossSectionCreated(string fullName, string name)
    {
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
