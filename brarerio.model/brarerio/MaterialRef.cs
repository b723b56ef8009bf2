/*
 * Holds a nullable integer id and a uid string on top of GenericReply.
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
public class MaterialRef : GenericReply
{
    [global::Bond.IdAttribute((ushort)0)]
    public int? id { get; set; }

    [global::Bond.IdAttribute((ushort)1)]
    public string uid { get; set; }

    public MaterialRef()
        : this("brarerio.model.fea.MaterialRef", "MaterialRef")
    {
    }

    /// <summary>
    /// Nothing is set, so id and uid both start null, unlike Material.uid, which starts empty.
    /// </summary>
    protected MaterialRef(string fullName, string name)
    {
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
