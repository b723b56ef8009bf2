/*
 * Wraps a list of ExtrusionData records in one Bond struct; the list starts empty, not null, so an
 * unfilled wrapper serializes as zero entries.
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
public class ExtrusionDataList
{
    [global::Bond.IdAttribute((ushort)0)]
    public List<ExtrusionData> datalist { get; set; }

    public ExtrusionDataList()
        : this("brarerio.model.fea.ExtrusionDataList", "ExtrusionDataList")
    {
    }

    protected ExtrusionDataList(string fullName, string name)
    {
        datalist = new List<ExtrusionData>();
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
