/*
 * Maps string keys to double values as one Bond field; CrossSection and Material each hold one as
 * extprops.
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
public class DDataCluster
{
    [global::Bond.IdAttribute((ushort)0)]
    public Dictionary<string, double> values { get; set; }

    public DDataCluster()
        : this("brarerio.model.fea.DDataCluster", "DDataCluster")
    {
    }

    protected DDataCluster(string fullName, string name)
    {
        // Starts empty; Dictionary keys are unique, so Add with an existing key throws while the
        // indexer replaces the value.
        values = new Dictionary<string, double>();
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
