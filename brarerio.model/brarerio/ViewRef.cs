/*
 * Holds a nullable integer id and a uid string on top of GenericReply, with the same layout as
 * MaterialRef.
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
public class ViewRef : GenericReply
{
    [global::Bond.IdAttribute((ushort)0)]
    public int? id { get; set; }

    [global::Bond.IdAttribute((ushort)1)]
    public string uid { get; set; }

    public ViewRef()
        : this("brarerio.model.fea.ViewRef", "ViewRef")
    {
    }

    /// <summary>
    /// With nothing set, id and uid both start null, unlike View, where id starts at -1 and uid
    /// empty.
    /// </summary>
    protected ViewRef(string fullName, string name)
    {
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
