/*
 * Carries a flag with_extprops and a where_clause string as a Bond request.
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
public class GetCrossSectionRequest
{
    [global::Bond.IdAttribute((ushort)0)]
    public bool with_extprops { get; set; }


    [global::Bond.IdAttribute((ushort)1)]
    public string where_clause { get; set; }

    public GetCrossSectionRequest()
        : this("brarerio.model.fea.GetCrossSectionRequest", "GetCrossSectionRequest")
    {
    }

    protected GetCrossSectionRequest(string fullName, string name)
    {
        // Defaults are false and empty; false already matches C#'s own default, so only
        // where_clause differs from an uninitialized field.
        with_extprops = false;
        where_clause = "";
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
