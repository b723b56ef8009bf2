/*
 * Bond schema of a 2D point as x and y doubles in fields 0 and 1, both defaulting to zero.
 */
using Bond;

namespace brarerio.model.geometry
{
    [Schema]
    public class Point2
    {
        [Id(0)]
        public double x { get; set; }

        [Id(1)]
        public double y { get; set; }

        public Point2() : this("brarerio.model.geometry.Point2", "Point2") {}

        protected Point2(string fullName, string name) {}
    };
}
