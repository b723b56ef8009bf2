/*
 * Carries two strings, name and creator, as a Bond request; both start empty.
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
public class AddDesignCaseInfoRequest
{
    [global::Bond.IdAttribute((ushort)0)]
    public string name { get; set; }


    [global::Bond.IdAttribute((ushort)1)]
    public string creator { get; set; }

    public AddDesignCaseInfoRequest()
        : this("brarerio.model.fea.AddDesignCaseInfoRequest", "AddDesignCaseInfoRequest")
    {
    }

    protected AddDesignCaseInfoRequest(string fullName, string name)
    {
        // The parameter called name hides the property, so this.name is required here; a bare name
        // would assign the unused argument instead.
        this.name = "";
        creator = "";
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
