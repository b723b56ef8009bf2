/*
 * Ties an integer number to a Polygon boundary from the geometry namespace as one Bond record.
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
public class CrossSectionGeometry
{
    [global::Bond.IdAttribute((ushort)0)]
    public int number { get; set; }


    [global::Bond.IdAttribute((ushort)1)]
    public Polygon boundary { get; set; }

    public CrossSectionGeometry()
        : this("brarerio.model.fea.CrossSectionGeometry", "CrossSectionGeometry")
    {
    }

    protected CrossSectionGeometry(string fullName, string name)
    {
        // The boundary is created here so a new record holds no null Polygon; number stays 0.
        boundary = new global::brarerio.model.geometry.Polygon();
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
