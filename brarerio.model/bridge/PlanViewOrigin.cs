/*
 * Bond schema for a plan view origin, pairing a Point2 point with a Vector2 direction; the
 * constructor creates both, so neither is null on a new instance.
 */
using Bond;

namespace brarerio.model.bridge
{
    using brarerio.model.geometry;
    // PlanViewOrigin
    [Schema]
    [global::System.CodeDom.Compiler.GeneratedCode("gbc", "0.8.0.0")]
    public class PlanViewOrigin
    {
        [Id(0)]
        public global::brarerio.model.geometry.Point2 point { get; set; }

        [Id(1)]
        public global::brarerio.model.geometry.Vector2 direction { get; set; }

        public PlanViewOrigin() : this("brarerio.model.bridge.PlanViewOrigin", "PlanViewOrigin") {}

        protected PlanViewOrigin(string fullName, string name)
        {
            point = new global::brarerio.model.geometry.Point2();
            direction = new global::brarerio.model.geometry.Vector2();
        }
    };
}
