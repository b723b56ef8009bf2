/*
 * Describes a camera as a kind plus a Point3d position and a Vector3 direction from the geometry
 * namespace.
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
public class Camera
{
    [global::Bond.IdAttribute((ushort)0)]
    public CameraKind kind { get; set; }


    [global::Bond.IdAttribute((ushort)1)]
    public Point3d position { get; set; }


    [global::Bond.IdAttribute((ushort)2)]
    public Vector3 direction { get; set; }

    public Camera()
        : this("brarerio.model.fea.Camera", "Camera")
    {
    }

    protected Camera(string fullName, string name)
    {
        // The enum's zero value is kIsometric, so this line is what makes a new camera
        // perspective; position and direction are created so neither is null after construction.
        kind = CameraKind.kPerspective;
        position = new global::brarerio.model.geometry.Point3d();
        direction = new global::brarerio.model.geometry.Vector3();
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
