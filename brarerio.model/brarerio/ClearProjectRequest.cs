/*
 * Gathers five boolean switches into one Bond request.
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
public class ClearProjectRequest
{
    [global::Bond.IdAttribute((ushort)0)]
    public bool reset_schema { get; set; }


    [global::Bond.IdAttribute((ushort)1)]
    public bool clear_structure { get; set; }


    [global::Bond.IdAttribute((ushort)2)]
    public bool clear_finite_elements { get; set; }


    [global::Bond.IdAttribute((ushort)3)]
    public bool clear_results { get; set; }


    [global::Bond.IdAttribute((ushort)4)]
    public bool clear_access_infos { get; set; }

    public ClearProjectRequest()
        : this("brarerio.model.fea.ClearProjectRequest", "ClearProjectRequest")
    {
    }

    protected ClearProjectRequest(string fullName, string name)
    {
        // Only reset_schema departs from C#'s default of false: a new ClearProjectRequest sent
        // unchanged has reset_schema true and all four clear_ flags false, so a caller must set
        // each clear_ flag it wants and turn reset_schema off to avoid the reset.
        reset_schema = true;
        clear_structure = false;
        clear_finite_elements = false;
        clear_results = false;
        clear_access_infos = false;
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
