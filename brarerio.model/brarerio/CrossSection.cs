/*
 * Describes one cross-section record: an integer number, three strings, seven doubles and an
 * extprops DDataCluster. The seven doubles are fixed Bond fields, while extprops carries any
 * further doubles keyed by string, so adding a value there needs no new ordinal.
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
public class CrossSection
{
    [global::Bond.IdAttribute((ushort)0)]
    public int number { get; set; }


    [global::Bond.IdAttribute((ushort)1)]
    public string guid { get; set; }


    [global::Bond.IdAttribute((ushort)2)]
    public string name { get; set; }


    [global::Bond.IdAttribute((ushort)3)]
    public string type { get; set; }


    [global::Bond.IdAttribute((ushort)4)]
    public double area { get; set; }


    [global::Bond.IdAttribute((ushort)5)]
    public double zs { get; set; }


    [global::Bond.IdAttribute((ushort)6)]
    public double ys { get; set; }


    [global::Bond.IdAttribute((ushort)7)]
    public double iy { get; set; }


    [global::Bond.IdAttribute((ushort)8)]
    public double iz { get; set; }


    [global::Bond.IdAttribute((ushort)9)]
    public double iyz { get; set; }


    [global::Bond.IdAttribute((ushort)10)]
    public double it { get; set; }


    [global::Bond.IdAttribute((ushort)11)]
    public DDataCluster extprops { get; set; }

    public CrossSection()
        : this("brarerio.model.fea.CrossSection", "CrossSection")
    {
    }

    protected CrossSection(string fullName, string name)
    {
        // Strings start empty and extprops gets its own empty dictionary; this.name is needed
        // because the name parameter hides the property. The doubles and number stay 0.
        guid = "";
        this.name = "";
        type = "";
        extprops = new DDataCluster();
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
