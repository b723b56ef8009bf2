/*
 * A cdb kept in a file on disk, known to the native side by the index m_index that each operation
 * passes to Module1. remove closes the store and then deletes its file. Dispose also closes, and
 * calls the base Dispose in a finally block so base cleanup runs even if close throws.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace BrareRio.DB
{
    public sealed partial class FileCdb : ICdb 
    {
        public override void flush()
        {
            Module1.sof_cdb_flush(m_index);
        }

        public override void remove()
        {
            // With no file path set, nothing happens, not even close.
            if(!string.IsNullOrWhiteSpace(m_filePath))
            {
                // The path is copied before close, so the delete uses the path as it was before
                // close ran.
                var removeFilePath = m_filePath;
                close();
                // Any exception from the delete is swallowed; the store is closed either way.
                try
                {
                    File.Delete(removeFilePath);
                }
                catch(Exception)
                { }
            }
        }

        public override void free(int kwh, int kwl)
        {
            // Passes the key pair with the store index to the native free call.
            Module1.sof_cdb_free_ex(m_index, kwh, kwl);
        }

        public override int Index { get { return m_index; } }
        public override int getIndex()
        {
            return m_index;
        }

        public override string getPath()
        {
            return m_filePath;
        }

        public override string Path
        {
            get
            {
                return m_filePath;
            }
        }

        /// <summary>
        /// Both branches close in the same way; the flag is only passed on to the base.
        /// </summary>
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    close();
                }
                finally
                {
                    base.Dispose(true);
                }

                return;
            }
            try
            {
                close();
            }
            finally
            {
                base.Dispose(false);
            }
        }

        private string m_filePath;
        private int m_index;
        private CdbLockMode m_lockMode; 
    }
}
