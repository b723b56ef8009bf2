/*
 * Bond schema carrying a curve as a line, an arc or a NURBS curve; the three fields have no
 * initializer and start null.
 */
using Bond;

namespace brarerio.model.geometry
{
    [Schema]
    public class AnyCurve
    {
        [Id(0)]
        public Line line { get; set; }

        [Id(1)]
        public Arc arc { get; set; }

        [Id(2)]
        public NurbsCurve nurbs { get; set; }

        public AnyCurve() : this("brarerio.model.geometry.AnyCurve", "AnyCurve") {}

        protected AnyCurve(string fullName, string name) {}
    };
}
