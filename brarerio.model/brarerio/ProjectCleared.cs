using bond = Bond;

namespace brarerio
{
namespace model
{
namespace fea
{


/// <summary>
/// Reply to a clear request, carrying only what GenericReply holds.
/// </summary>
[global::Bond.SchemaAttribute]
[global::System.CodeDom.Compiler.GeneratedCode("gbc", "0.8.0.0")]
public class ProjectCleared : GenericReply
{
    public ProjectCleared()
    {
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
