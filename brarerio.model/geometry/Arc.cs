/*
 * Bond schema of an arc as a kind tag and three points (from, to and a third), each starting as a
 * new Point3d.
 */
using Bond;

namespace brarerio.model.geometry
{
    [Schema]
    public class Arc
    {
        [Id(0)]
        public CurveKind kind { get; set; }

        [Id(1)]
        public Point3d from { get; set; } = new Point3d();

        [Id(2)]
        public Point3d to { get; set; } = new Point3d();

        [Id(3)]
        public Point3d third_point { get; set; } = new Point3d();

        public Arc() : this("brarerio.model.geometry.Arc", "Arc") {}

        protected Arc(string fullName, string name) {}
    };
}
