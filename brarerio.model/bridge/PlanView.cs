/*
 * Bond schema for a plan view holding a list of curves, an origin and a station value; the
 * constructor creates the list and the origin, so neither is null on a new instance.
 */
using System.Collections.Generic;
using Bond;

namespace brarerio.model.bridge
{
    // PlanView
    [Schema]
    [global::System.CodeDom.Compiler.GeneratedCode("gbc", "0.8.0.0")]
    public class PlanView
    {
        [Id(0)]
        public global::System.Collections.Generic.List<global::brarerio.model.bridge.PlanViewCurve> curves { get; set; }

        [Id(1)]
        public global::brarerio.model.bridge.PlanViewOrigin origin { get; set; }

        /// <summary>
        /// A plain double rather than a nullable, so it reads 0 until set.
        /// </summary>
        [Id(2)]
        public double station { get; set; }

        public PlanView() : this("brarerio.model.bridge.PlanView", "PlanView") {}

        protected PlanView(string fullName, string name)
        {
            curves = new global::System.Collections.Generic.List<global::brarerio.model.bridge.PlanViewCurve>();
            origin = new global::brarerio.model.bridge.PlanViewOrigin();
        }
    };
}
