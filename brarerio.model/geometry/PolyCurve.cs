/*
 * Bond schema of a composite curve as a kind tag and an initially empty list of AnyCurve parts,
 * each a line, arc or NURBS.
 */
using Bond;

namespace brarerio.model.geometry
{
    [Schema]
    public class PolyCurve
    {
        [Id(0)]
        public CurveKind kind { get; set; }

        [Id(1)]
        public System.Collections.Generic.List<AnyCurve> curves { get; set; } = new System.Collections.Generic.List<AnyCurve>();

        public PolyCurve() : this("brarerio.model.geometry.PolyCurve", "PolyCurve") {}

        protected PolyCurve(string fullName, string name) {}
    };
}
