/*
 * Keeps a list of objects created during marshaling and, when the context is disposed, disposes
 * each one that implements IDisposable. Entries without IDisposable are skipped. Dispose with
 * false does nothing, so the list is cleaned only through Dispose().
 */
namespace msclr.interop
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    internal class marshal_context : IDisposable
    {
        public marshal_context()
        {
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.CleanUp();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void CleanUp()
        {
            // Entries are disposed in list order and stay in the list afterwards.
            using (LinkedList<object>.Enumerator enumerator = this._clean_up_list.GetEnumerator())
            {
                if (enumerator.MoveNext())
                {
                    do
                    {
                        IDisposable current = enumerator.Current as IDisposable;
                        if (current != null)
                        {
                            current.Dispose();
                        }
                    }
                    while (enumerator.MoveNext());
                }
            }
        }

        /// <summary>
        /// The field is readonly, but the list's contents can still change; being internal, other
        /// types in the assembly can add entries to it.
        /// </summary>
        internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

        public class Node
        {
            public Node()
            {
            }
        }
    }
}
