/*
 * Wraps a native pointer _ptr and hands it to Module1.uj when Dispose runs with either flag.
 * Dispose() takes the disposing branch and then suppresses finalization; the false branch goes
 * through OnFinalize, which makes the same call.
 */
namespace msclr.interop
{
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    internal class NativeHandle : context_node_base, IDisposable
    {
        public unsafe void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both branches pass _ptr to the same native call, so the flag does not change what is
        /// released.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                Module1.uj((void*) this._ptr);
            }
            else
            {
                this.OnFinalize();
            }
        }

        private unsafe void OnDispose()
        {
            Module1.uj((void*) this._ptr);
        }

        private unsafe void OnFinalize()
        {
            Module1.uj((void*) this._ptr);
        }

        private unsafe sbyte* _ptr;
    }
}
