/*
 * Groups a double s, a Point3d origin, a Polygon curve and two Vector3 values, tangent and z, as
 * one Bond record; ExtrusionData keeps a list of them.
 */
using bond = Bond;
using brarerio.model.geometry;

namespace brarerio
{
namespace model
{
namespace fea
{


[global::Bond.SchemaAttribute]
[global::System.CodeDom.Compiler.GeneratedCode("gbc", "0.8.0.0")]
public class SectionAtS
{
    [global::Bond.IdAttribute((ushort)0)]
    public double s { get; set; }


    [global::Bond.IdAttribute((ushort)1)]
    public Point3d origin { get; set; }


    [global::Bond.IdAttribute((ushort)2)]
    public Polygon curve { get; set; }


    [global::Bond.IdAttribute((ushort)3)]
    public Vector3 tangent { get; set; }


    [global::Bond.IdAttribute((ushort)4)]
    public Vector3 z { get; set; }

    public SectionAtS()
        : this("brarerio.model.fea.SectionAtS", "SectionAtS")
    {
    }

    protected SectionAtS(string fullName, string name)
    {
        // All four geometry members are created here, so none is null on a new instance; s stays
        // 0.
        origin = new global::brarerio.model.geometry.Point3d();
        curve = new global::brarerio.model.geometry.Polygon();
        tangent = new global::brarerio.model.geometry.Vector3();
        z = new global::brarerio.model.geometry.Vector3();
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
