/*
 * Holds a view record: an id, a uid, a name and a Camera.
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
public class View
{
    [global::Bond.IdAttribute((ushort)0)]
    public int id { get; set; }


    [global::Bond.IdAttribute((ushort)1)]
    public string uid { get; set; }


    [global::Bond.IdAttribute((ushort)2)]
    public string name { get; set; }


    [global::Bond.IdAttribute((ushort)3)]
    public Camera camera { get; set; }

    public View()
        : this("brarerio.model.fea.View", "View")
    {
    }

    protected View(string fullName, string name)
    {
        // id starts at -1 like Material.id, and this.name gets past the name parameter that hides
        // it; the Camera built here defaults to kPerspective with a new position and direction.
        id = -1;
        uid = "";
        this.name = "";
        camera = new global::brarerio.model.fea.Camera();
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
