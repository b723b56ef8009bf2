/*
 * Bond schema of a 3D vector as x, y and z doubles, each defaulting to zero.
 */
using Bond;

namespace brarerio.model.geometry
{
    [Schema]
    public class Vector3
    {
        [Id(0)]
        public double x { get; set; }

        [Id(1)]
        public double y { get; set; }

        [Id(2)]
        public double z { get; set; }

        public Vector3() : this("brarerio.model.geometry.Vector3", "Vector3") {}

        protected Vector3(string fullName, string name) {}
    };
}
