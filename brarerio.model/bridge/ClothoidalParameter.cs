/*
 * Bond schema type carrying two optional doubles, a1 and a2; each is tagged as a Bond nullable, so
 * an unset value stays null instead of becoming zero.
 */
using System;
using Bond;

namespace brarerio.model.bridge
{
    // ClothoidalParameter
    [Schema]
    [global::System.CodeDom.Compiler.GeneratedCode("gbc", "0.8.0.0")]
    public class ClothoidalParameter
    {
        [Id(0), Type(typeof(Bond.Tag.nullable<global::System.Double>))]
        public global::System.Nullable<global::System.Double> a1 { get; set; }

        [Id(1), Type(typeof(Bond.Tag.nullable<global::System.Double>))]
        public global::System.Nullable<global::System.Double> a2 { get; set; }

        public ClothoidalParameter() : this("brarerio.model.bridge.ClothoidalParameter", "ClothoidalParameter") {}

        /// <summary>
        /// Receives the schema's full and short names but ignores them, as the body is empty.
        /// </summary>
        protected ClothoidalParameter(string fullName, string name)
        {
        }
    };
}
