/*
 * Carries one integer id as a Bond request; the constructor sets nothing, so a request sent
 * without assigning id carries 0.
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
public class GetDesignCaseInfoRequest
{
    [global::Bond.IdAttribute((ushort)0)]
    public int id { get; set; }

    public GetDesignCaseInfoRequest()
        : this("brarerio.model.fea.GetDesignCaseInfoRequest", "GetDesignCaseInfoRequest")
    {
    }

    protected GetDesignCaseInfoRequest(string fullName, string name)
    {
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
