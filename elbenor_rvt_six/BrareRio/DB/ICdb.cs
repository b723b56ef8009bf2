using kwlen = System.Int32;

using System;
using System.IO;
using System.Collections.Generic;

using Autodesk.Revit.DB;
using BrareRio.Revit.ED;

namespace BrareRio.DB {
    /// <summary>
    /// This is the common interface for all class handling cdb things like
    /// - File-Cdb
    /// - Database-Cdb
    /// - nod
    /// 
    /// </summary>
    public abstract partial class ICdb : IDisposable {
        /// <summary>
        /// Opens the Cdb.
        /// </summary>
        /// <param name="subprogramName">will be written in record kc=0, kwh=200, kwl=5 with an incremented update number.</param>
        /// <returns>Error Code.</returns>
        public abstract CdbError open( string subprogramName );
        /// <summary>
        /// Check if the Cdb is open.
        /// </summary>
        /// <returns></returns>
        public abstract bool isOpen();
        /// <summary>
        /// Closes the Cdb.
        /// </summary>
        /// <returns>Error Code.</returns>
        public abstract CdbError close();

        /// <summary>
        /// Clears the Cdb.
        /// </summary>
        public abstract void flush();
        /// <summary>
        /// Deletes the underlying data file of the Cdb.
        /// </summary>
        public abstract void remove();

        /// <summary>
        /// Returns the next key from the Cdb.
        /// Starting with the next larger to the key passed in the parameter.
        /// </summary>
        /// <returns>Error Code.</returns>
        public abstract CdbError getNextKey( ref int kwh, ref int kwl );
        /// <summary>
        /// Returns all kwls in the Cdb for a kwh, sorted ascending.
        /// </summary>
        /// <returns>Error Code.</returns>
        public abstract CdbError getKeysForKwh( int kwh, HashSet<int> kwls );

        /// <summary>
        /// Returns all kwl in the Cdb for a kwh which are in the given range, sorted ascending.
        /// </summary>
        /// <returns>Error Code.</returns>
        public abstract unsafe CdbError getKeysForKwhAndRange( int kwh, std.KwlBuffer* kwls, int kwlFrom, int kwlTo );

        /// <summary>
        /// Checks the existence of an entry with the given key.
        /// </summary>
        /// <param name="kwh"></param>
        /// <param name="kwl"></param>
        /// <returns></returns>
        public abstract bool exists( int kwh, int kwl );

        /// <summary>
        /// Locks the Cdb, preventing others from reading or writing to the Cdb.
        /// </summary>
        /// <returns>Error Code.</returns>
        public abstract CdbError @lock( int kwh, int kwl );

        /// <summary>
        /// Unlocks the Cdb.
        /// </summary>
        /// <returns>Error Code.</returns>
        public abstract CdbError unlock( int kwh, int kwl );

        /// <summary>
        /// Reads data from the Cdb.
        /// </summary>
        /// <param name="kwh"></param>
        /// <param name="kwl"></param>
        /// <param name="data">Data to read.</param>
        /// <param name="len">Length of data to read.</param>
        /// <param name="readWriteMode">Allow access to locked resources.</param>
        /// <returns>Error Code.</returns>
        public abstract unsafe CdbError read( int kwh, int kwl, void* data, ulong* len, CdbReadWriteMode readWriteMode );

        /// <summary>
        /// Write data into the Cdb.
        /// </summary>
        /// <param name="kwh"></param>
        /// <param name="kwl"></param>
        /// <param name="data">Data to write.</param>
        /// <param name="len">Length of data to write.</param>
        /// <param name="readWriteMode">Allow access to locked resources.</param>
        /// <returns>Error Code.</returns>
        public abstract unsafe CdbError write( int kwh, int kwl, void* data, ulong len, CdbReadWriteMode readWriteMode );
        /// <summary>
        /// Deletes a specific data record.
        /// </summary>
        /// <returns>Error Code.</returns>
        public abstract CdbError del( int kwh, int kwl );
        /// <summary>
        /// Deletes all entries with a specific <paramref name="kwh"/>.
        /// </summary>
        /// <param name="kwh"></param>
        /// <returns>Error Code.</returns>
        public abstract CdbError del( int kwh );
        /// <summary>
        /// Frees the memory space for a specific data record.
        /// </summary>
        public abstract void free( int kwh, int kwl );

        #region -not abstract
        
        /// <summary>
        /// Reached only from Dispose(false). It goes back through the public Dispose, so
        /// Dispose(true) runs and finalization is suppressed.
        /// </summary>
        void finalizeCdb() {
            // An override of Dispose(bool) must not call Dispose(false) from its disposing branch,
            // or this path loops.
            Dispose();
        }

        /// <summary>
        /// Returns the nod index of the cdb.
        /// </summary>
        public virtual int getIndex() { return -1; }

        /// <summary>
        /// Returns the nod index of the cdb.
        /// </summary>
        public virtual int Index { get { return -1; } }


        /// <summary>
        /// Returns the update number.
        /// </summary>
        /// <returns>The update number.</returns>
        public virtual int getUpdateNo( int kwh, int kwl ) { return -1; }

        /// <summary>
        /// Returns the update number.
        /// </summary>
        /// <returns>The update number.</returns>
        public virtual int getUpdateNo() { return -1; }
        #endregion -not abstract

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        protected ICdb() {
        }


        /// <summary>
        /// clean up memory
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose( bool disposing ) {
            //destruct
            if(!disposing) {
                //dispose Unmanaged-Resource
                finalizeCdb();
            } else {
                //dispose Managed-Resource
            }
            
        }

        /// <summary>
        /// clean up memory
        /// </summary>
        public void Dispose() {
            // This call goes to the most-derived override. The base disposing branch is empty, so
            // subclasses must release their own resources there.
            Dispose(true);
            // Called after disposal, so a disposed Cdb is not finalized again.
            GC.SuppressFinalize(this);
        }
    }
}
