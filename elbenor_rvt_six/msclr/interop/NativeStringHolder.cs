/*
 * Copies a managed string into unmanaged memory as UTF-16 and writes the buffer address into the
 * caller's char pointer slot. Disposing frees that buffer with FreeHGlobal. The holder owns the
 * buffer, so the pointer it gives out is valid only until Dispose runs.
 */
namespace msclr.interop
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    internal class NativeStringHolder : context_node_base, IDisposable
    {
        /// <summary>
        /// For a null string StringToHGlobalUni returns IntPtr.Zero, which is written out as a null
        /// pointer and then skipped by FreeString.
        /// </summary>
        public unsafe NativeStringHolder(char** _to_object, string _from_object)
        {
            IntPtr hglobal = Marshal.StringToHGlobalUni(_from_object);
            this._ip = hglobal;
            *_to_object = (char*)this._ip.ToPointer();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.FreeString();
            }
            else
            {
                this.FreeString();
            }
        }

        private void FreeString()
        {
            // A zero handle is never passed to FreeHGlobal.
            if (this._ip != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(this._ip);
            }
        }

        private void OnDispose()
        {
            this.FreeString();
        }

        private IntPtr _ip;
    }
}
