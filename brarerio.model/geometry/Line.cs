/*
 * Bond schema of a straight curve as a kind tag and its from and to points, both starting as new
 * points.
 */
using Bond;

namespace brarerio.model.geometry
{
    [Schema]
    public class Line
    {
        [Id(0)]
        public CurveKind kind { get; set; }

        [Id(1)]
        public Point3d from { get; set; } = new Point3d();

        [Id(2)]
        public Point3d to { get; set; } = new Point3d();

        public Line() : this("brarerio.model.geometry.Line", "Line") {}

        protected Line(string fullName, string name) {}
    };
}
