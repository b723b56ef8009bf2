/*
 * Wraps one CrossSection as a Bond message; the constructor builds a fresh CrossSection, with its
 * own empty strings and DDataCluster, so cross_section is not null on a new instance.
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
public class CreateCrossSection
{
    [global::Bond.IdAttribute((ushort)0)]
    public CrossSection cross_section { get; set; }

    public CreateCrossSection()
        : this("brarerio.model.fea.CreateCrossSection", "CreateCrossSection")
    {
    }

    protected CreateCrossSection(string fullName, string name)
    {
        cross_section = new CrossSection();
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
