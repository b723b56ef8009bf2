/*
 * Extends GenericReply with dc_infos, a list of DesignCaseInfo records.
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
public class DesignCaseInfoReply : GenericReply
{
    [global::Bond.IdAttribute((ushort)0)]
    public List<DesignCaseInfo> dc_infos { get; set; }

    public DesignCaseInfoReply()
        : this("brarerio.model.fea.DesignCaseInfoReply", "DesignCaseInfoReply")
    {
    }

    protected DesignCaseInfoReply(string fullName, string name)
    {
        // Made empty rather than null, so a reply with nothing to report still serializes as an
        // empty list and can be iterated without a null check.
        dc_infos = new List<DesignCaseInfo>();
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
