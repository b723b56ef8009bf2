/*
 * Describes one material record: an id, name and MatFamily, integers matcl and matno, several
 * doubles, an extprops DDataCluster and a uid string. Ordinals run 0 to 12 and then 14, and mue
 * alone is a nullable double, so it can be absent while the other doubles always hold a number.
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
public class Material
{
    [global::Bond.IdAttribute((ushort)0)]
    public int id { get; set; }


    [global::Bond.IdAttribute((ushort)1)]
    public string name { get; set; }


    [global::Bond.IdAttribute((ushort)2)]
    public MatFamily fam { get; set; }


    [global::Bond.IdAttribute((ushort)3)]
    public int matcl { get; set; }


    [global::Bond.IdAttribute((ushort)4)]
    public int matno { get; set; }


    [global::Bond.IdAttribute((ushort)5)]
    public double emod { get; set; }


    [global::Bond.IdAttribute((ushort)6)]
    public double gmod { get; set; }


    [global::Bond.IdAttribute((ushort)7)]
    public double kmod { get; set; }


    [global::Bond.IdAttribute((ushort)8)]
    public double? mue { get; set; }


    [global::Bond.IdAttribute((ushort)9)]
    public double gamma { get; set; }


    [global::Bond.IdAttribute((ushort)10)]
    public double rho { get; set; }


    [global::Bond.IdAttribute((ushort)11)]
    public double alpha { get; set; }


    [global::Bond.IdAttribute((ushort)12)]
    public DDataCluster extprops { get; set; }


    [global::Bond.IdAttribute((ushort)14)]
    public string uid { get; set; }

    public Material()
        : this("brarerio.model.fea.Material", "Material")
    {
    }

    protected Material(string fullName, string name)
    {
        // id starts at -1 rather than 0 and fam at kIndefinite, while the strings and extprops
        // start non-null; this.name is needed since the name parameter hides the property. The
        // other doubles start at 0 and mue at null.
        id = -1;
        this.name = "";
        fam = MatFamily.kIndefinite;
        extprops = new DDataCluster();
        uid = "";
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
