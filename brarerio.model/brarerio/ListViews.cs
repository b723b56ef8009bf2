using bond = Bond;

namespace brarerio
{
namespace model
{
namespace fea
{


/// <summary>
/// Empty request message; the type alone carries the meaning.
/// </summary>
[global::Bond.SchemaAttribute]
[global::System.CodeDom.Compiler.GeneratedCode("gbc", "0.8.0.0")]
public class ListViews
{
    public ListViews()
    {
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
