/*
 * Bond schema of a NURBS curve as a kind tag, a degree, and lists of control points, knots and
 * weights, each list starting empty.
 */
using Bond;

namespace brarerio.model.geometry
{
    [Schema]
    public class NurbsCurve
    {
        [Id(0)]
        public CurveKind kind { get; set; }

        /// <summary>
        /// The degree is a single byte, so it can only range from 0 to 255.
        /// </summary>
        [Id(1)]
        public byte degree { get; set; }

        [Id(2)]
        public System.Collections.Generic.List<Point3d> control_points { get; set; } = new System.Collections.Generic.List<Point3d>();

        [Id(3)]
        public System.Collections.Generic.List<double> knots { get; set; } = new System.Collections.Generic.List<double>();

        [Id(4)]
        public System.Collections.Generic.List<double> weights { get; set; } = new System.Collections.Generic.List<double>();

        public NurbsCurve() : this("brarerio.model.geometry.NurbsCurve", "NurbsCurve") {}

        protected NurbsCurve(string fullName, string name) {}
    };
}
