/*
 * Pairs an integer id with one object of any type T, giving one generic Bond record that can carry
 * a value of any schema type.
 */
using bond = Bond;

namespace brarerio
{
namespace model
{
namespace fea
{


[global::Bond.SchemaAttribute]
[global::System.CodeDom.Compiler.GeneratedCode("gbc", "0.8.0.0")]
public class PutObject<T>
{
    [global::Bond.IdAttribute((ushort)0)]
    public int id { get; set; }


    /// <summary>
    /// The classT tag tells Bond that this field's type is the generic parameter T.
    /// </summary>
    [global::Bond.IdAttribute((ushort)1)]
    [global::Bond.TypeAttribute(typeof(global::Bond.Tag.classT))]
    public T obj { get; set; }

    public PutObject()
        : this("brarerio.model.fea.PutObject", "PutObject")
    {
    }

    protected PutObject(string fullName, string name)
    {
        // obj starts as whatever Bond's GenericFactory creates for T, instead of being left at
        // default(T).
        obj = global::Bond.GenericFactory.Create<T>();
    }
}

} // namespace fea
} // namespace model
} // namespace brarerio
