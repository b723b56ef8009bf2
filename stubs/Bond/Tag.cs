// Replacement for Bond: the type tags named in TypeAttribute.
namespace Bond.Tag
{
    public abstract class nullable<T>
    {
    }

    public abstract class classT
    {
    }
}
