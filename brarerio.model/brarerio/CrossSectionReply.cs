/*
 * Extends GenericReply with a list of CrossSection records.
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
public class CrossSectionReply : GenericReply
{
    [global::Bond.IdAttribute((ushort)0)]
    public List<CrossSection> cross_sections { get; set; }

    public CrossSectionReply()
        : this("brarerio.model.fea.CrossSectionReply", "CrossSectionReply")
    {
    }

    protected CrossSectionReply(string fullName, string name)
    {
        // The list starts empty rather than null, so a reply with no entries can be sent as is and
        // readers can iterate without a null check.
        cross_sections = new List<CrossSection>();
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
