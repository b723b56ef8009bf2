/*
 * Bond schema of a 2D vector as x and y doubles, both defaulting to zero.
 */
using Bond;

namespace brarerio.model.geometry
{
    [Schema]
    public class Vector2
    {
        [Id(0)]
        public double x { get; set; }

        [Id(1)]
        public double y { get; set; }

        public Vector2() : this("brarerio.model.geometry.Vector2", "Vector2") {}

        protected Vector2(string fullName, string name) {}
    };
}
