/*
 * Groups a list of SectionAtS entries with an integer id, an ElementType and a MaterialRef as one
 * Bond record.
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
public class ExtrusionData
{
    [global::Bond.IdAttribute((ushort)0)]
    public List<SectionAtS> sections { get; set; }


    [global::Bond.IdAttribute((ushort)1)]
    public int id { get; set; }


    [global::Bond.IdAttribute((ushort)2)]
    public ElementType type { get; set; }


    [global::Bond.IdAttribute((ushort)3)]
    public MaterialRef material_id { get; set; }

    public ExtrusionData()
        : this("brarerio.model.fea.ExtrusionData", "ExtrusionData")
    {
    }

    protected ExtrusionData(string fullName, string name)
    {
        // Defaults are an empty list, type beam (256) instead of the enum's zero value centric,
        // and a MaterialRef whose nullable id is null and whose uid is unset.
        sections = new List<SectionAtS>();
        type = ElementType.beam;
        material_id = new MaterialRef();
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
