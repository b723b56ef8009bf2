/*
 * Empty base class for the interop holders, carrying only a static flag set to true.
 */
namespace msclr.interop
{
    using System.Runtime.ExceptionServices;

    internal class context_node_base
    {
        public context_node_base()
        {
        }

        public static bool _Needs_Context = true;
    }
}
