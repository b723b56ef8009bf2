/*
 * Defines the curve kinds and a Bond schema for one plan view curve, made up of a kind, a length
 * and optional start and end radii. Attributes on the fields carry a display name, a category and,
 * for the radii, a ReadOnlyIf condition written in terms of kind, so which radius the condition
 * locks depends on the chosen kind.
 */
using System;
using System.ComponentModel;
using Bond;

namespace brarerio.model.bridge
{
    // PlanViewCurveKind
    [global::System.CodeDom.Compiler.GeneratedCode("gbc", "0.8.0.0")]
    public enum PlanViewCurveKind
    {
        /// <summary>
        /// An alias compares equal to the value it names: Straight == Line and Circular == Line are
        /// both true, since each is 0.
        /// </summary>
        Line = 0,
        // Other names the add-in uses for a value stand after it; the first name of a value is its own.
        Straight = Line,
        LINE = Line,
        circular_zero = Line,
        Circular = Line,
        Arc = 1,
        ARC = Arc,
        CURVE = Arc,
        WithRadius = Arc,
        circular_one_sided = Arc,
        transition_end = Arc,
        /// <summary>
        /// Transition is 1 like Arc, so a test of kind == PlanViewCurveKind.Arc also holds for a
        /// Transition.
        /// </summary>
        Transition = Arc,
        /// <summary>
        /// CircularArc maps to 2, not to Arc's 1.
        /// </summary>
        Clothoid = 2,
        CircularArc = Clothoid,
        clothoidial_one_sided = Clothoid,
        Bloss = 3,
        clothoidial_both_sided_m1 = Bloss,
        SinusCurve = 4,
        Sinus = SinusCurve,
        Sinusoid = SinusCurve,
        clothoidial_both_sided_m2 = SinusCurve,
        CosinusCurve = 5
        , Cosinus = CosinusCurve,
        Cosine = CosinusCurve,
        clothoidial_both_sided_m3 = CosinusCurve,
    }
}

namespace brarerio.model.bridge
{
    // PlanViewCurve
    [Schema]
    [global::System.CodeDom.Compiler.GeneratedCode("gbc", "0.8.0.0")]
    public class PlanViewCurve
    {
        [Id(0)]
        [global::Bond.Attribute("DisplayName", "Kind"), global::Bond.Attribute("Category", "General"), global::Bond.Attribute("PropertyWeight", "2")]
        public global::brarerio.model.bridge.PlanViewCurveKind kind { get; set; }

        [Id(1)]
        [global::Bond.Attribute("DisplayName", "Length"), global::Bond.Attribute("Category", "General")]
        public double length { get; set; }

        [Id(2), Type(typeof(Bond.Tag.nullable<global::System.Double>))]
        [global::Bond.Attribute("DisplayName", "Start Radius"), global::Bond.Attribute("Category", "General")]
        [global::Bond.Attribute("ReadOnlyIf", "kind == PlanViewCurveKind.Line")]
        public global::System.Nullable<global::System.Double> start_radius { get; set; }

        /// <summary>
        /// The condition names Line and Arc, so it leaves end radius unlocked only for kinds 2 to
        /// 5.
        /// </summary>
        [Id(3), Type(typeof(Bond.Tag.nullable<global::System.Double>))]
        [global::Bond.Attribute("DisplayName", "End Radius"), global::Bond.Attribute("Category", "General")]
        [global::Bond.Attribute("ReadOnlyIf", "kind == PlanViewCurveKind.Line or kind == PlanViewCurveKind.Arc")]
        public global::System.Nullable<global::System.Double> end_radius { get; set; }

        public PlanViewCurve() : this("brarerio.model.bridge.PlanViewCurve", "PlanViewCurve") {}

        protected PlanViewCurve(string fullName, string name)
        {
            // Line is 0, the same value a new enum field would hold anyway.
            kind = global::brarerio.model.bridge.PlanViewCurveKind.Line;
        }
    };
}
