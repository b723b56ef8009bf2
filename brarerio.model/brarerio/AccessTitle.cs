/*
 * Pairs an integer info_id with a text head as a Bond record; the constructor only makes head
 * empty instead of null, leaving info_id at 0.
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
public class AccessTitle
{
    [global::Bond.IdAttribute((ushort)0)]
    public int info_id { get; set; }


    [global::Bond.IdAttribute((ushort)1)]
    public string head { get; set; }

    public AccessTitle()
        : this("brarerio.model.fea.AccessTitle", "AccessTitle")
    {
    }

    protected AccessTitle(string fullName, string name)
    {
        head = "";
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
