/*
 * Bond schema of a 3D point as x, y and z doubles in fields 0 to 2, each defaulting to zero.
 */
using Bond;

namespace brarerio.model.geometry
{
    [Schema]
    public class Point3d
    {
        [Id(0)]
        public double x { get; set; }

        [Id(1)]
        public double y { get; set; }

        [Id(2)]
        public double z { get; set; }

        public Point3d() : this("brarerio.model.geometry.Point3d", "Point3d") {}

        protected Point3d(string fullName, string name) {}
    };
}
