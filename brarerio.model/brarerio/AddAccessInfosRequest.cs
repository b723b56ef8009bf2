/*
 * Bundles a list of AccessInfo records and a list of AccessTitle records into one Bond request.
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
public class AddAccessInfosRequest
{
    [global::Bond.IdAttribute((ushort)0)]
    public List<AccessInfo> access_infos { get; set; }


    [global::Bond.IdAttribute((ushort)1)]
    public List<AccessTitle> access_titles { get; set; }

    public AddAccessInfosRequest()
        : this("brarerio.model.fea.AddAccessInfosRequest", "AddAccessInfosRequest")
    {
    }

    /// <summary>
    /// Both lists start empty rather than null, so a caller can Add to them at once, and an
    /// unfilled request serializes as two empty lists.
    /// </summary>
    protected AddAccessInfosRequest(string fullName, string name)
    {
        access_infos = new List<AccessInfo>();
        access_titles = new List<AccessTitle>();
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
