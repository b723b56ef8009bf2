/*
 * Bond schema of a coordinate system as an origin and x and z vectors, with no y stored; each
 * field starts as a new object.
 */
using Bond;

namespace brarerio.model.geometry
{
    [Schema]
    public class CoordinateSystem
    {
        [Id(0)]
        public Point3d origin { get; set; } = new Point3d();

        [Id(1)]
        public Vector3 x { get; set; } = new Vector3();

        [Id(2)]
        public Vector3 z { get; set; } = new Vector3();

        public CoordinateSystem() : this("brarerio.model.geometry.CoordinateSystem", "CoordinateSystem") {}

        protected CoordinateSystem(string fullName, string name) {}
    };
}
